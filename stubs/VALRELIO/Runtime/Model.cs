// Stand-in for the maker's runtime metadata model core (VALRELIO.Runtime.Metadata.Model, .Listener): root objects, types, multilingual fields, change notifications.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using VALRELIO.Runtime.Metadata.Engine;
using VALRELIO.Runtime.Metadata.Engine.Serialization;
using VALRELIO.Runtime.Metadata.Listener;

namespace VALRELIO.Runtime.Metadata.Model
{
    /// <summary>
    /// 元数据对象
    /// </summary>
    public interface IMetadataObject
    {
        string Name { get; set; }

        IMultilingualField Alias { get; set; }

        IMultilingualField Description { get; set; }
    }

    /// <summary>
    /// 根元数据对象：一个元数据文件保存一个根对象
    /// </summary>
    public interface IRootMetadataObject : IMetadataObject
    {
        string Namespace { get; set; }

        string SysVersion { get; set; }

        /// <summary>
        /// 是否为用户自定义的元数据
        /// </summary>
        bool IsUserDefine { get; set; }

        string FullName { get; }

        RootObjectType ObjectType { get; }

        IRootMetadataObject DeepClone();
    }

    /// <summary>
    /// 根元数据对象的类型；同一类型在调用方有多个名称的，以别名给出同一个值
    /// </summary>
    public enum RootObjectType
    {
        Unknown = 0,
        Entity,
        ArchitecturalLayer = Entity,
        DataTable,
        Table = DataTable,
        PersistentTable = DataTable,
        Enum,
        Enumeration = Enum,
        EnumType = Enum,
        Query,
        Service,
        Page,
        PageInfo = Page,
        BizPage = Page,
        AspxPage = Page,
        Poco,
        BinClassFile = Poco,
        NamedSql,
        Resource,
        BizForm,
        BizType = BizForm,
        BizComponent = BizForm,
        BizDimension,
        DataDict,
        Diagram,
        BizDataType,
        BizFormTemplate,
        BizFormDetailTemplate,
        BIDimension,
        BITheme,
        Package,
        PackageDefinition = Package,
        Relation,
        BizPageInfo,
        BizEntityObject,
        BizClass,
        BizXform,
        BizGraphic,
        BizWorkFlow,
        BizAssembly,
        BizEvent,
        BizInterface,
        BizOperation,
        BizFileStorage,
        BizStringStorage,
        UIHandler,
        Command,
        EntityVO,
        EntitySet,
        EntityFlow,
        Class,
        Database,
        DynamicDataModel,
        DynamicServiceModel,
        DynamicServiceFlow,
        DynamicStateMachineModel,
        InputParameters,
        OutputParameters,
        OutputData,
        IntegerEnum,
        StringEnum,
        Message,
        ResourceNamed,
        MetadataModel,
        ValueType,
        Structure,
        Event,
        EventProcedure,
        StateMachine,
        LinkEntityDefinition,
        BusinessRuleDefinition,
        DynamicValidationDefinition,
        ClassDefinition,
        AssemblyDefinition,
        DataTaskDefinition,
        DataRelationDefinition,
        ClassEntityDefinition,
        WorkFlowDefinition,
        Interface,
        Delegate,
        DataStoreReferenece = DataTable
    }

    /// <summary>
    /// 根元数据类型与元数据文件扩展名之间的对应
    /// </summary>
    public static class RootObjectTypeHelper
    {
        private static readonly KeyValuePair<string, RootObjectType>[] _extensions = new[]
        {
            new KeyValuePair<string, RootObjectType>(".entity", RootObjectType.Entity),
            new KeyValuePair<string, RootObjectType>(".table", RootObjectType.DataTable),
            new KeyValuePair<string, RootObjectType>(".enum", RootObjectType.Enum),
            new KeyValuePair<string, RootObjectType>(".query", RootObjectType.Query),
            new KeyValuePair<string, RootObjectType>(".service", RootObjectType.Service),
            new KeyValuePair<string, RootObjectType>(".page", RootObjectType.Page),
            new KeyValuePair<string, RootObjectType>(".poco", RootObjectType.Poco),
            new KeyValuePair<string, RootObjectType>(".namedsql", RootObjectType.NamedSql),
            new KeyValuePair<string, RootObjectType>(".resource", RootObjectType.Resource),
            new KeyValuePair<string, RootObjectType>(".bizform", RootObjectType.BizForm),
            new KeyValuePair<string, RootObjectType>(".bizdim", RootObjectType.BizDimension),
            new KeyValuePair<string, RootObjectType>(".datadict", RootObjectType.DataDict),
            new KeyValuePair<string, RootObjectType>(".diagram", RootObjectType.Diagram),
            new KeyValuePair<string, RootObjectType>(".bizdatatype", RootObjectType.BizDataType),
            new KeyValuePair<string, RootObjectType>(".bizformtemplate", RootObjectType.BizFormTemplate),
            new KeyValuePair<string, RootObjectType>(".bizformdetailtemplate", RootObjectType.BizFormDetailTemplate),
            new KeyValuePair<string, RootObjectType>(".bidim", RootObjectType.BIDimension),
            new KeyValuePair<string, RootObjectType>(".bitheme", RootObjectType.BITheme),
            new KeyValuePair<string, RootObjectType>(".Packages", RootObjectType.Package)
        };

        /// <summary>
        /// 元数据类型对应的文件扩展名（带点）；没有文件的类型返回空串
        /// </summary>
        public static string GetExtension(this RootObjectType objectType)
        {
            foreach (var pair in _extensions)
            {
                if (pair.Value == objectType)
                {
                    return pair.Key;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// 由文件名（或路径）的扩展名得到元数据类型；不是元数据文件返回 Unknown
        /// </summary>
        public static RootObjectType GetRootObjectType(this string fileName)
        {
            string extension = Path.GetExtension(fileName ?? string.Empty);
            foreach (var pair in _extensions)
            {
                if (string.Equals(pair.Key, extension, StringComparison.OrdinalIgnoreCase))
                {
                    return pair.Value;
                }
            }
            return RootObjectType.Unknown;
        }

        public static bool IsMetadataFile(this string fileName)
        {
            return GetRootObjectType(fileName) != RootObjectType.Unknown;
        }
    }

    /// <summary>
    /// 多语言文本
    /// </summary>
    [System.ComponentModel.TypeConverter(typeof(MultilingualFieldConverter))]
    public interface IMultilingualField
    {
        string GetValue(CultureInfo culture);

        void SetValue(CultureInfo culture, string value);

        /// <summary>
        /// 各语言的文本
        /// </summary>
        IEnumerable<KeyValuePair<CultureInfo, string>> Values { get; }

        event MapChangedEventHandler MapChanged;
    }

    /// <summary>
    /// 按语言保存的文本；取不到指定语言时依次退到父语言、任一语言
    /// </summary>
    public class MultilingualField : IMultilingualField, IXmlSerializable
    {
        private static CultureInfo _currentCulture;
        private readonly SortedDictionary<string, string> _values = new SortedDictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// 设计器当前使用的语言；未设置时为线程的界面语言
        /// </summary>
        public static CultureInfo CurrentCulture
        {
            get { return _currentCulture ?? CultureInfo.CurrentUICulture; }
            set { _currentCulture = value; }
        }

        /// <summary>
        /// 为 true 时，文本的修改发出 MapChanged
        /// </summary>
        public bool DefaultNotifyEnabled { get; set; }

        public event MapChangedEventHandler MapChanged;

        public IEnumerable<KeyValuePair<CultureInfo, string>> Values
        {
            get
            {
                return _values.Select(p => new KeyValuePair<CultureInfo, string>(
                    p.Key.Length == 0 ? CultureInfo.InvariantCulture : CultureInfo.GetCultureInfo(p.Key), p.Value)).ToList();
            }
        }

        /// <summary>
        /// 复制另一个多语言文本的全部内容
        /// </summary>
        public void Assign(IMultilingualField source)
        {
            _values.Clear();
            if (source != null)
            {
                foreach (var pair in source.Values)
                {
                    _values[pair.Key.Name] = pair.Value;
                }
            }
            OnMapChanged();
        }

        public string GetValue(CultureInfo culture)
        {
            string value;
            for (CultureInfo c = culture ?? CultureInfo.CurrentCulture; c != null; c = c.Parent)
            {
                if (_values.TryGetValue(c.Name, out value))
                {
                    return value;
                }
                if (c.Equals(CultureInfo.InvariantCulture))
                {
                    break;
                }
            }
            return _values.Values.FirstOrDefault();
        }

        public void SetValue(CultureInfo culture, string value)
        {
            string key = (culture ?? CultureInfo.CurrentCulture).Name;
            string oldValue;
            _values.TryGetValue(key, out oldValue);
            if (oldValue == value)
            {
                return;
            }
            if (value == null)
            {
                _values.Remove(key);
            }
            else
            {
                _values[key] = value;
            }
            OnMapChanged();
        }

        private void OnMapChanged()
        {
            if (DefaultNotifyEnabled && MapChanged != null)
            {
                MapChanged(this, new MapChangedEventArgs());
            }
        }

        public override string ToString()
        {
            return GetValue(CultureInfo.CurrentCulture) ?? string.Empty;
        }

        XmlSchema IXmlSerializable.GetSchema()
        {
            return null;
        }

        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            _values.Clear();
            bool empty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (empty)
            {
                return;
            }
            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                string culture = reader.GetAttribute("Culture") ?? string.Empty;
                _values[culture] = reader.ReadElementContentAsString();
            }
            reader.ReadEndElement();
        }

        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            foreach (var pair in _values)
            {
                writer.WriteStartElement("Value");
                writer.WriteAttributeString("Culture", pair.Key);
                writer.WriteString(pair.Value);
                writer.WriteEndElement();
            }
        }
    }

    /// <summary>
    /// 属性表格中输入的文本即当前语言的文本
    /// </summary>
    public class MultilingualFieldConverter : System.ComponentModel.TypeConverter
    {
        public override bool CanConvertFrom(System.ComponentModel.ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(System.ComponentModel.ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string text = value as string;
            if (text == null)
            {
                return base.ConvertFrom(context, culture, value);
            }
            var field = new MultilingualField();
            field.SetValue(MultilingualField.CurrentCulture, text.Length == 0 ? null : text);
            return field;
        }
    }

    /// <summary>
    /// 元数据对象的公共实现：名称、别名、描述，所属引擎，以及修改通知
    /// </summary>
    public abstract class AbstractMetadataObject : IMetadataObject, IMetadataEngineAware, IValueChangeNotifier
    {
        private string _name;
        private IMultilingualField _alias;
        private IMultilingualField _description;

        protected AbstractMetadataObject()
        {
            Alias = new MultilingualField();
            Description = new MultilingualField();
        }

        public event PropertyChangedHandler MetadataPropertyChanged;
        public event ListChangedEventHandler ListChanged;
        public event MapChangedEventHandler MapChanged;

        public virtual string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        public IMultilingualField Alias
        {
            get { return _alias; }
            set { SetField(ref _alias, value); }
        }

        public IMultilingualField Description
        {
            get { return _description; }
            set { SetField(ref _description, value); }
        }

        [XmlIgnore]
        [System.ComponentModel.Browsable(false)]
        public IMetadataEngine Engine { get; set; }

        /// <summary>
        /// 设置属性，值有变化时发出 MetadataPropertyChanged
        /// </summary>
        protected void SetProperty<T>(ref T field, T value)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }
            field = value;
            if (MetadataPropertyChanged != null)
            {
                MetadataPropertyChanged(this, new PropertyChangedArgs());
            }
        }

        protected internal void OnListChanged()
        {
            if (ListChanged != null)
            {
                ListChanged(this, new ListChangedEventArgs());
            }
        }

        private void SetField(ref IMultilingualField field, IMultilingualField value)
        {
            if (field != null)
            {
                field.MapChanged -= OnFieldMapChanged;
            }
            var notifying = value as MultilingualField;
            if (notifying != null)
            {
                notifying.DefaultNotifyEnabled = true;
            }
            if (value != null)
            {
                value.MapChanged += OnFieldMapChanged;
            }
            SetProperty(ref field, value);
        }

        private void OnFieldMapChanged(object sender, MapChangedEventArgs e)
        {
            if (MapChanged != null)
            {
                MapChanged(this, e);
            }
        }
    }

    /// <summary>
    /// 根元数据对象的公共实现
    /// </summary>
    public abstract class AbstractRootMetadataObject : AbstractMetadataObject, IRootMetadataObject
    {
        private string _namespace;

        public string Namespace
        {
            get { return _namespace; }
            set { SetProperty(ref _namespace, value); }
        }

        private string _sysVersion;

        public string SysVersion
        {
            get { return _sysVersion; }
            set { SetProperty(ref _sysVersion, value); }
        }

        private bool _isUserDefine;

        public bool IsUserDefine
        {
            get { return _isUserDefine; }
            set { SetProperty(ref _isUserDefine, value); }
        }

        [XmlIgnore]
        public string FullName
        {
            get { return string.IsNullOrEmpty(Namespace) ? Name : Namespace + "." + Name; }
        }

        [XmlIgnore]
        public abstract RootObjectType ObjectType { get; }

        /// <summary>
        /// 通过序列化往返得到一份独立的拷贝
        /// </summary>
        public IRootMetadataObject DeepClone()
        {
            using (var stream = new MemoryStream())
            {
                MetadataSerializer.Instance.Serialize(this, stream, Engine);
                stream.Position = 0;
                MetadataPair pair = MetadataSerializer.Instance.Deserialize(stream, FullName, ObjectType, Engine);
                return pair.MetadataObject;
            }
        }
    }

    /// <summary>
    /// 对其他元数据对象的引用
    /// </summary>
    public class RefMetadataObject
    {
        public string MetadataObjectName { get; set; }

        public RootObjectType ObjectType { get; set; }

        /// <summary>
        /// 被引用的对象是否为引用方的组成部分
        /// </summary>
        public bool IsComposite { get; set; }
    }

    /// <summary>
    /// 对元数据某一属性（以路径表示）的一次修改的描述，用于重构
    /// </summary>
    public class MetadataDescription
    {
        public MetadataDescription(string metadataFullName, RootObjectType metadataType, string propertyPath, object oldValue, object newValue)
        {
            MetadataFullName = metadataFullName;
            MetadataType = metadataType;
            PropertyPath = propertyPath;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public string MetadataFullName { get; private set; }

        public RootObjectType MetadataType { get; private set; }

        public string PropertyPath { get; private set; }

        public object OldValue { get; private set; }

        public object NewValue { get; private set; }
    }

    /// <summary>
    /// 新建业务表单的方式
    /// </summary>
    public enum BizFormCreateType
    {
        DefaultBillForm,
        BizFormTemplate,
        AddTemplate
    }
}

namespace VALRELIO.Runtime.Metadata.Listener
{
    public delegate void PropertyChangedHandler(object sender, PropertyChangedArgs args);

    public delegate void ListChangedEventHandler(object sender, ListChangedEventArgs e);

    public delegate void MapChangedEventHandler(object sender, MapChangedEventArgs e);

    /// <summary>
    /// 发出修改通知的元数据对象
    /// </summary>
    public interface IValueChangeNotifier
    {
        event PropertyChangedHandler MetadataPropertyChanged;

        event ListChangedEventHandler ListChanged;

        event MapChangedEventHandler MapChanged;
    }

    public class PropertyChangedArgs : EventArgs
    {
    }

    public class ListChangedEventArgs : EventArgs
    {
    }

    public class MapChangedEventArgs : EventArgs
    {
    }
}
