/*
 * Fills the given object from JSON with Json.NET and returns that same object.
 */
using Newtonsoft.Json;

namespace XmlManagedMsg {
    public static class JsonDecoder {
        public static object ReadJson(string json, object target) {
            JsonConvert.PopulateObject(json, target);
            return target;
        }
    }
}
