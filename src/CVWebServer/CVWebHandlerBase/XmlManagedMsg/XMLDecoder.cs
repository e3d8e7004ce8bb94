using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace XmlManagedMsg {
    public static class XMLDecoder {
        public static object ReadXml(string xml, object target) {
            Type type = target?.GetType() ?? FindManagedType(XDocument.Parse(xml).Root.Name.LocalName);
            object read = new XmlSerializer(type).Deserialize(new StringReader(xml));
            if (target == null) {
                return read;
            }
            for (Type t = type; t != null; t = t.BaseType) {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    field.SetValue(target, field.GetValue(read));
                }
            }
            return target;
        }

        private static Type FindManagedType(string rootName) {
            return AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
                .First(t => typeof(ProcessingInfoBase).IsAssignableFrom(t) &&
                            ((t.GetCustomAttribute<XmlRootAttribute>()?.ElementName is string name && name.Length > 0) ? name : t.Name) == rootName);
        }
    }
}
