/*
 * Serializes any object to JSON with Json.NET, optionally indented, and optionally leaves out
 * members whose value is null.
 */
using Newtonsoft.Json;

namespace XmlManagedMsg {
    public static class JsonEncoder {
        public static string encode(object obj, bool indent, bool ignoreNulls) {
            return JsonConvert.SerializeObject(obj, indent ? Formatting.Indented : Formatting.None,
                new JsonSerializerSettings { NullValueHandling = ignoreNulls ? NullValueHandling.Ignore : NullValueHandling.Include });
        }
    }
}
