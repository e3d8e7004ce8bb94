/*
 * Reads XML with XmlSerializer. When a target is given, the XML is read as the target's type, and
 * then every instance field of each class up its base chain is copied into the target, which fills
 * it in place. When the target is null, the root element's local name picks the type, the result
 * is cached per name, and the new object is returned.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace XmlManagedMsg {
    public static class XMLDecoder {
        private static readonly ConcurrentDictionary<string, Type> ManagedTypes = new ConcurrentDictionary<string, Type>();

        public static object ReadXml(string xml, object target) {
            Type type = target?.GetType() ?? ManagedTypes.GetOrAdd(XDocument.Parse(xml).Root.Name.LocalName, FindManagedType);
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
            // The name to match is the XmlRoot element name when it is non-empty, otherwise the
            // class name. First throws InvalidOperationException when no ProcessingInfoBase type
            // matches.
            return AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
                .First(t => typeof(ProcessingInfoBase).IsAssignableFrom(t) &&
                            ((t.GetCustomAttribute<XmlRootAttribute>()?.ElementName is string name && name.Length > 0) ? name : t.Name) == rootName);
        }
    }
}
