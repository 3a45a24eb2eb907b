// Stand-in for the maker's metadata serializer (VALRELIO.Runtime.Metadata.Engine.Serialization): one root object per XML file, public properties as elements.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using VALRELIO.Runtime.Metadata.Engine;
using VALRELIO.Runtime.Metadata.Model;

namespace VALRELIO.Runtime.Metadata.Engine.Serialization
{
    /// <summary>
    /// 从存储读出的对象
    /// </summary>
    public class MetadataPair
    {
        public MetadataPair(IRootMetadataObject metadataObject)
        {
            MetadataObject = metadataObject;
        }

        public IRootMetadataObject MetadataObject { get; private set; }
    }

    /// <summary>
    /// 元数据对象与 XML 之间的转换。每个可读写的公共属性写成一个元素（[XmlIgnore] 除外）；
    /// 值的实际类型与声明类型不同时记在 type 属性中，读回时按它创建对象。
    /// </summary>
    public class MetadataSerializer
    {
        private const string TypeAttribute = "type";
        private const int MaxDepth = 64;

        private static readonly MetadataSerializer _instance = new MetadataSerializer();
        private Dictionary<RootObjectType, Type> _rootTypes;

        private MetadataSerializer()
        {
        }

        public static MetadataSerializer Instance
        {
            get { return _instance; }
        }

        public void Serialize(IRootMetadataObject rootObject, Stream stream, IMetadataEngine engine)
        {
            if (rootObject == null)
            {
                throw new ArgumentNullException("rootObject");
            }
            var settings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false), CloseOutput = false };
            using (XmlWriter writer = XmlWriter.Create(stream, settings))
            {
                writer.WriteStartDocument();
                WriteValue(writer, rootObject.ObjectType.ToString(), rootObject, typeof(IRootMetadataObject), 0);
                writer.WriteEndDocument();
            }
        }

        public MetadataPair Deserialize(Stream stream, string fullName, RootObjectType objectType, IMetadataEngine engine)
        {
            XDocument document;
            try
            {
                document = XDocument.Load(stream);
            }
            catch (XmlException e)
            {
                throw new VALRELIOMetadataException(e, "000004$DESERIALIZE_METADATA_FAILURE", fullName, e.Message);
            }
            XElement root = document.Root;
            Type type = ResolveType((string)root.Attribute(TypeAttribute)) ?? GetRootType(objectType);
            if (type == null)
            {
                throw new VALRELIOMetadataException("000005$UNKNOWN_METADATA_TYPE", fullName, objectType);
            }
            var rootObject = (IRootMetadataObject)ReadValue(root, type, null, 0);
            if (string.IsNullOrEmpty(rootObject.Name) && !string.IsNullOrEmpty(fullName))
            {
                int dot = fullName.LastIndexOf('.');
                rootObject.Name = fullName.Substring(dot + 1);
                if (string.IsNullOrEmpty(rootObject.Namespace) && dot > 0)
                {
                    rootObject.Namespace = fullName.Substring(0, dot);
                }
            }
            var aware = rootObject as IMetadataEngineAware;
            if (aware != null)
            {
                aware.Engine = engine;
            }
            return new MetadataPair(rootObject);
        }

        /// <summary>
        /// 写出任一对象（根元素名为其类型名）
        /// </summary>
        public void SerializeObject(object value, Stream stream)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            var settings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false), CloseOutput = false };
            using (XmlWriter writer = XmlWriter.Create(stream, settings))
            {
                writer.WriteStartDocument();
                var root = value as IRootMetadataObject;
                WriteValue(writer, root != null ? root.ObjectType.ToString() : value.GetType().Name, value, typeof(object), 0);
                writer.WriteEndDocument();
            }
        }

        /// <summary>
        /// 读回 SerializeObject 或 Serialize 写出的对象；类型取自根元素的 type 属性
        /// </summary>
        public object DeserializeObject(Stream stream)
        {
            XElement root = XDocument.Load(stream).Root;
            Type type = ResolveType((string)root.Attribute(TypeAttribute));
            if (type == null)
            {
                RootObjectType objectType;
                if (Enum.TryParse(root.Name.LocalName, out objectType))
                {
                    type = GetRootType(objectType);
                }
            }
            if (type == null)
            {
                throw new VALRELIOMetadataException("000005$UNKNOWN_METADATA_TYPE", root.Name.LocalName);
            }
            return ReadValue(root, type, null, 0);
        }

        /// <summary>
        /// 元数据类型对应的模型类：本程序集中的非抽象根对象类
        /// </summary>
        private Type GetRootType(RootObjectType objectType)
        {
            if (_rootTypes == null)
            {
                var map = new Dictionary<RootObjectType, Type>();
                foreach (Type t in typeof(MetadataSerializer).Assembly.GetTypes())
                {
                    if (t.IsAbstract || !typeof(AbstractRootMetadataObject).IsAssignableFrom(t) || t.GetConstructor(Type.EmptyTypes) == null)
                    {
                        continue;
                    }
                    var sample = (IRootMetadataObject)Activator.CreateInstance(t);
                    if (!map.ContainsKey(sample.ObjectType) || t.BaseType == typeof(AbstractRootMetadataObject))
                    {
                        map[sample.ObjectType] = t;
                    }
                }
                _rootTypes = map;
            }
            Type result;
            return _rootTypes.TryGetValue(objectType, out result) ? result : null;
        }

        /// <summary>
        /// 没有 type 属性时，接口或抽象类型取本程序集中的实现类（同名去掉前缀 I 的优先）
        /// </summary>
        private static Type ConcreteType(Type type)
        {
            var candidates = typeof(MetadataSerializer).Assembly.GetTypes()
                .Where(t => !t.IsAbstract && !t.IsInterface && type.IsAssignableFrom(t)
                    && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                .ToList();
            string preferred = type.IsInterface && type.Name.StartsWith("I") ? type.Name.Substring(1) : type.Name;
            return candidates.FirstOrDefault(t => t.Name == preferred) ?? (candidates.Count == 1 ? candidates[0] : null);
        }

        private static bool IsSimple(Type type)
        {
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
                || type == typeof(DateTime) || type == typeof(Guid) || type == typeof(TimeSpan);
        }

        private static Type ResolveType(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            Type type = Type.GetType(name);
            if (type != null)
            {
                return type;
            }
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = assembly.GetType(name);
                if (type != null)
                {
                    return type;
                }
            }
            return null;
        }

        private static string TypeName(Type type)
        {
            return type.Assembly == typeof(MetadataSerializer).Assembly || type.Assembly == typeof(object).Assembly
                ? type.FullName
                : type.AssemblyQualifiedName;
        }

        private static string ToText(object value)
        {
            if (value is DateTime)
            {
                return XmlConvert.ToString((DateTime)value, XmlDateTimeSerializationMode.RoundtripKind);
            }
            if (value is TimeSpan)
            {
                return XmlConvert.ToString((TimeSpan)value);
            }
            if (value is bool)
            {
                return (bool)value ? "true" : "false";
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static object FromText(string text, Type type)
        {
            if (type == typeof(string))
            {
                return text;
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, text);
            }
            if (type == typeof(DateTime))
            {
                return XmlConvert.ToDateTime(text, XmlDateTimeSerializationMode.RoundtripKind);
            }
            if (type == typeof(TimeSpan))
            {
                return XmlConvert.ToTimeSpan(text);
            }
            if (type == typeof(Guid))
            {
                return new Guid(text);
            }
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        private static IEnumerable<PropertyInfo> SerializableProperties(Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetIndexParameters().Length == 0 && p.GetGetMethod() != null
                    && !p.IsDefined(typeof(XmlIgnoreAttribute), true)
                    && !typeof(IMetadataEngine).IsAssignableFrom(p.PropertyType)
                    && !typeof(Delegate).IsAssignableFrom(p.PropertyType))
                .GroupBy(p => p.Name)
                .Select(g => g.First());
        }

        private static Type ElementType(Type collectionType)
        {
            if (collectionType.IsArray)
            {
                return collectionType.GetElementType();
            }
            foreach (Type i in new[] { collectionType }.Concat(collectionType.GetInterfaces()))
            {
                if (i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                {
                    return i.GetGenericArguments()[0];
                }
            }
            return typeof(object);
        }

        private void WriteValue(XmlWriter writer, string elementName, object value, Type declaredType, int depth)
        {
            if (depth > MaxDepth)
            {
                throw new VALRELIOMetadataException("000007$SERIALIZE_METADATA_FAILURE", elementName);
            }
            Type type = value.GetType();
            writer.WriteStartElement(elementName);
            Type declared = Nullable.GetUnderlyingType(declaredType) ?? declaredType;
            if (type != declared)
            {
                writer.WriteAttributeString(TypeAttribute, TypeName(type));
            }
            if (value is IXmlSerializable)
            {
                ((IXmlSerializable)value).WriteXml(writer);
            }
            else if (IsSimple(type))
            {
                writer.WriteString(ToText(value));
            }
            else if (value is byte[])
            {
                writer.WriteString(Convert.ToBase64String((byte[])value));
            }
            else if (value is IDictionary)
            {
                foreach (DictionaryEntry entry in (IDictionary)value)
                {
                    writer.WriteStartElement("Entry");
                    WriteValue(writer, "Key", entry.Key, typeof(object), depth + 1);
                    if (entry.Value != null)
                    {
                        WriteValue(writer, "Value", entry.Value, typeof(object), depth + 1);
                    }
                    writer.WriteEndElement();
                }
            }
            else if (value is IEnumerable)
            {
                Type itemType = ElementType(type);
                foreach (object item in (IEnumerable)value)
                {
                    if (item != null)
                    {
                        WriteValue(writer, "Item", item, itemType, depth + 1);
                    }
                }
            }
            else
            {
                foreach (PropertyInfo property in SerializableProperties(type))
                {
                    object propertyValue = property.GetValue(value, null);
                    if (propertyValue == null)
                    {
                        continue;
                    }
                    bool fillable = propertyValue is IEnumerable && !(propertyValue is string) || propertyValue is IXmlSerializable;
                    if (property.GetSetMethod() == null && !fillable)
                    {
                        continue;
                    }
                    WriteValue(writer, property.Name, propertyValue, property.PropertyType, depth + 1);
                }
            }
            writer.WriteEndElement();
        }

        private object CreateCollection(Type type)
        {
            if (!type.IsInterface && !type.IsAbstract)
            {
                return Activator.CreateInstance(type, true);
            }
            Type itemType = ElementType(type);
            if (type.IsGenericType && type.GetGenericTypeDefinition().Name.StartsWith("IDictionary"))
            {
                return Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(type.GetGenericArguments()));
            }
            if (type == typeof(IDictionary))
            {
                return new Hashtable();
            }
            return Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType));
        }

        private object ReadValue(XElement element, Type declaredType, object existing, int depth)
        {
            if (depth > MaxDepth)
            {
                throw new VALRELIOMetadataException("000004$DESERIALIZE_METADATA_FAILURE", element.Name.LocalName, "too deep");
            }
            Type type = ResolveType((string)element.Attribute(TypeAttribute)) ?? (Nullable.GetUnderlyingType(declaredType) ?? declaredType);
            if ((type.IsInterface || type.IsAbstract) && !typeof(IEnumerable).IsAssignableFrom(type))
            {
                type = ConcreteType(type) ?? type;
            }
            if (typeof(IXmlSerializable).IsAssignableFrom(type))
            {
                object instance = existing != null && type.IsInstanceOfType(existing) ? existing : Activator.CreateInstance(type, true);
                using (XmlReader reader = element.CreateReader())
                {
                    reader.MoveToContent();
                    ((IXmlSerializable)instance).ReadXml(reader);
                }
                return instance;
            }
            if (IsSimple(type))
            {
                return FromText(element.Value, type);
            }
            if (type == typeof(byte[]))
            {
                return Convert.FromBase64String(element.Value);
            }
            if (type.IsArray)
            {
                Type itemType = type.GetElementType();
                var items = element.Elements().Select(e => ReadValue(e, itemType, null, depth + 1)).ToArray();
                Array array = Array.CreateInstance(itemType, items.Length);
                Array.Copy(items, array, items.Length);
                return array;
            }
            if (typeof(IEnumerable).IsAssignableFrom(type) && type != typeof(string))
            {
                object collection = existing != null && type.IsInstanceOfType(existing) ? existing : CreateCollection(type);
                FillCollection(collection, element, depth);
                return collection;
            }
            if (type == typeof(object))
            {
                return element.Value;
            }
            object result = Activator.CreateInstance(type, true);
            Dictionary<string, PropertyInfo> properties = SerializableProperties(type).ToDictionary(p => p.Name);
            foreach (XElement child in element.Elements())
            {
                PropertyInfo property;
                if (!properties.TryGetValue(child.Name.LocalName, out property))
                {
                    continue;
                }
                object current = property.GetValue(result, null);
                object value = ReadValue(child, property.PropertyType, current, depth + 1);
                if (property.GetSetMethod() != null)
                {
                    property.SetValue(result, value, null);
                }
            }
            return result;
        }

        private void FillCollection(object collection, XElement element, int depth)
        {
            var dictionary = collection as IDictionary;
            if (dictionary != null)
            {
                Type[] args = collection.GetType().IsGenericType ? collection.GetType().GetGenericArguments() : new[] { typeof(object), typeof(object) };
                dictionary.Clear();
                foreach (XElement entry in element.Elements())
                {
                    object key = ReadValue(entry.Element("Key"), args[0], null, depth + 1);
                    XElement valueElement = entry.Element("Value");
                    dictionary[key] = valueElement == null ? null : ReadValue(valueElement, args[1], null, depth + 1);
                }
                return;
            }
            Type itemType = ElementType(collection.GetType());
            var list = collection as IList;
            if (list != null)
            {
                list.Clear();
                foreach (XElement item in element.Elements())
                {
                    list.Add(ReadValue(item, itemType, null, depth + 1));
                }
                return;
            }
            Type collectionInterface = typeof(ICollection<>).MakeGenericType(itemType);
            if (collectionInterface.IsInstanceOfType(collection))
            {
                collectionInterface.GetMethod("Clear").Invoke(collection, null);
                MethodInfo add = collectionInterface.GetMethod("Add");
                foreach (XElement item in element.Elements())
                {
                    add.Invoke(collection, new[] { ReadValue(item, itemType, null, depth + 1) });
                }
            }
        }
    }
}

namespace VALRELIO.Runtime.Metadata.Model
{
    /// <summary>
    /// 不反序列化整个对象，只从元数据文件读出根对象的别名或描述
    /// </summary>
    public static class MetadataFileAliasHelper
    {
        public static IMultilingualField ReadAlias(Stream stream, bool closeStream)
        {
            return ReadField(stream, closeStream, "Alias");
        }

        public static IMultilingualField ReadDescription(Stream stream, bool closeStream)
        {
            return ReadField(stream, closeStream, "Description");
        }

        private static IMultilingualField ReadField(Stream stream, bool closeStream, string name)
        {
            try
            {
                using (XmlReader reader = XmlReader.Create(stream, new XmlReaderSettings { CloseInput = closeStream }))
                {
                    if (reader.MoveToContent() != XmlNodeType.Element || reader.IsEmptyElement)
                    {
                        return null;
                    }
                    reader.Read();
                    while (reader.MoveToContent() == XmlNodeType.Element)
                    {
                        if (reader.LocalName == name)
                        {
                            IXmlSerializable field = new MultilingualField();
                            field.ReadXml(reader);
                            return (IMultilingualField)field;
                        }
                        reader.Skip();
                    }
                    return null;
                }
            }
            catch (XmlException)
            {
                return null;
            }
        }
    }
}
