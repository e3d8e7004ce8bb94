/*
 * Serializes an object to an XML string with XmlSerializer, using the object's runtime type.
 */
using System.IO;
using System.Xml.Serialization;

namespace XmlManagedMsg {
    public static class XMLEncoder {
        public static string encode(object obj) {
            using (StringWriter writer = new StringWriter()) {
                new XmlSerializer(obj.GetType()).Serialize(writer, obj);
                return writer.ToString();
            }
        }
    }
}
