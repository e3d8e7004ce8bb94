/*
 * Converts objects to and from JSON strings with DataContractJsonSerializer.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace GALLANIX.WebServer.Handlers {
    public class JsonHelper {

        public static string Serialize<T>(T obj) {
            // Uses the runtime type rather than T, so a derived instance is written with its own
            // contract. obj must not be null.
            DataContractJsonSerializer ser = new DataContractJsonSerializer(obj.GetType());
            MemoryStream ms = new MemoryStream();
            ser.WriteObject(ms, obj);
            return Encoding.UTF8.GetString(ms.ToArray());
        }
        public static T Deserialize<T>(string json) {
            // The instance is created only to get its type, so T needs a parameterless
            // constructor. The JSON is passed as UTF-16 bytes, whose encoding the serializer's
            // reader detects.
            T obj = Activator.CreateInstance<T>();
            using (MemoryStream ms = new MemoryStream(Encoding.Unicode.GetBytes(json))) {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(obj.GetType());
                obj = (T)serializer.ReadObject(ms);
            }
            return obj;
        }
    }
}
