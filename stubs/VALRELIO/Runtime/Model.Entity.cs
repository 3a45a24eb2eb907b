// Stand-in for the maker's entity model (VALRELIO.Runtime.Metadata.Model.Entity): entities, their properties, relations.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using VALRELIO.Runtime.Metadata.Model.Table;

namespace VALRELIO.Runtime.Metadata.Model.Entity
{
    /// <summary>
    /// 实体
    /// </summary>
    public interface IEntityInfo : IRootMetadataObject
    {
        PropertyCollection Properties { get; }

        IPropertyInfo this[string propertyName] { get; }
    }

    /// <summary>
    /// 持久化实体：保存到一张表
    /// </summary>
    public interface IPersistentEntityInfo : IEntityInfo
    {
        bool IsAbstracted { get; set; }

        bool UseParentTable { get; set; }

        bool AllowSubUseMyTable { get; set; }

        /// <summary>
        /// 对应的表元数据的全名
        /// </summary>
        string TableName { get; set; }

        IDataTableInfo Table { get; }
    }

    /// <summary>
    /// 实体的属性
    /// </summary>
    public interface IPropertyInfo : IMetadataObject
    {
        /// <summary>
        /// 属性值的类型名
        /// </summary>
        string DataType { get; set; }
    }

    /// <summary>
    /// 通过关系指向另一实体的属性
    /// </summary>
    public interface ILinkPropertyInfo : IPropertyInfo
    {
        string RelationName { get; set; }

        IRelationInfo Relation { get; }
    }

    /// <summary>
    /// 两个实体之间的关系
    /// </summary>
    public interface IRelationInfo : IRootMetadataObject
    {
        bool IsBidirectional { get; set; }

        string SourceEntityName { get; set; }

        string SourcePropertyName { get; set; }

        string DestinationEntityName { get; set; }

        string DestinationPropertyName { get; set; }

        IPersistentEntityInfo SourceEntity { get; }

        IPersistentEntityInfo DestinationEntity { get; }

        IPropertyInfo SourceProperty { get; }

        IPropertyInfo DestinationProperty { get; }
    }

    /// <summary>
    /// 实体的属性集合；按名称查找、删除
    /// </summary>
    public class PropertyCollection : Collection<IPropertyInfo>
    {
        private readonly IEntityInfo _owner;

        public PropertyCollection(IEntityInfo owner)
        {
            _owner = owner;
        }

        public IPropertyInfo this[string name]
        {
            get { return this.FirstOrDefault(p => p.Name == name); }
        }

        public bool Remove(string name)
        {
            IPropertyInfo property = this[name];
            return property != null && Remove(property);
        }

        protected override void InsertItem(int index, IPropertyInfo item)
        {
            Own(item);
            base.InsertItem(index, item);
            Changed();
        }

        protected override void SetItem(int index, IPropertyInfo item)
        {
            Own(item);
            base.SetItem(index, item);
            Changed();
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            Changed();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            Changed();
        }

        private void Own(IPropertyInfo item)
        {
            var property = item as EntityPropertyInfo;
            if (property != null)
            {
                property.Owner = _owner;
            }
        }

        private void Changed()
        {
            var owner = _owner as AbstractMetadataObject;
            if (owner != null)
            {
                owner.OnListChanged();
            }
        }
    }

    public class EntityPropertyInfo : AbstractMetadataObject, IPropertyInfo
    {
        private string _dataType;

        public string DataType
        {
            get { return _dataType; }
            set { SetProperty(ref _dataType, value); }
        }

        [XmlIgnore]
        [Browsable(false)]
        public IEntityInfo Owner { get; internal set; }
    }

    public class LinkPropertyInfo : EntityPropertyInfo, ILinkPropertyInfo
    {
        private string _relationName;

        public string RelationName
        {
            get { return _relationName; }
            set { SetProperty(ref _relationName, value); }
        }

        [XmlIgnore]
        public IRelationInfo Relation
        {
            get
            {
                var owner = Owner as AbstractMetadataObject;
                if (owner == null || owner.Engine == null || string.IsNullOrEmpty(RelationName))
                {
                    return null;
                }
                return owner.Engine.TryGetObject<IRelationInfo>(RelationName);
            }
        }
    }

    /// <summary>
    /// 非持久化的实体（POCO，.poco）
    /// </summary>
    public class EntityInfo : AbstractRootMetadataObject, IEntityInfo
    {
        private readonly PropertyCollection _properties;

        public EntityInfo()
        {
            _properties = new PropertyCollection(this);
        }

        public override RootObjectType ObjectType
        {
            get { return RootObjectType.Poco; }
        }

        public PropertyCollection Properties
        {
            get { return _properties; }
        }

        public IPropertyInfo this[string propertyName]
        {
            get { return _properties[propertyName]; }
        }
    }

    /// <summary>
    /// 持久化实体（.entity）
    /// </summary>
    public class PersistentEntityInfo : EntityInfo, IPersistentEntityInfo
    {
        public override RootObjectType ObjectType
        {
            get { return RootObjectType.Entity; }
        }

        private bool _isAbstracted;

        public bool IsAbstracted
        {
            get { return _isAbstracted; }
            set { SetProperty(ref _isAbstracted, value); }
        }

        private bool _useParentTable;

        public bool UseParentTable
        {
            get { return _useParentTable; }
            set { SetProperty(ref _useParentTable, value); }
        }

        private bool _allowSubUseMyTable;

        public bool AllowSubUseMyTable
        {
            get { return _allowSubUseMyTable; }
            set { SetProperty(ref _allowSubUseMyTable, value); }
        }

        private string _tableName;

        public string TableName
        {
            get { return _tableName; }
            set { SetProperty(ref _tableName, value); }
        }

        [XmlIgnore]
        public IDataTableInfo Table
        {
            get
            {
                if (Engine == null || string.IsNullOrEmpty(TableName))
                {
                    return null;
                }
                return Engine.TryGetObject<IDataTableInfo>(TableName);
            }
        }
    }

    public class RelationInfo : AbstractRootMetadataObject, IRelationInfo
    {
        public override RootObjectType ObjectType
        {
            get { return RootObjectType.Relation; }
        }

        private bool _isBidirectional;

        public bool IsBidirectional
        {
            get { return _isBidirectional; }
            set { SetProperty(ref _isBidirectional, value); }
        }

        private string _sourceEntityName;

        public string SourceEntityName
        {
            get { return _sourceEntityName; }
            set { SetProperty(ref _sourceEntityName, value); }
        }

        private string _sourcePropertyName;

        public string SourcePropertyName
        {
            get { return _sourcePropertyName; }
            set { SetProperty(ref _sourcePropertyName, value); }
        }

        private string _destinationEntityName;

        public string DestinationEntityName
        {
            get { return _destinationEntityName; }
            set { SetProperty(ref _destinationEntityName, value); }
        }

        private string _destinationPropertyName;

        public string DestinationPropertyName
        {
            get { return _destinationPropertyName; }
            set { SetProperty(ref _destinationPropertyName, value); }
        }

        [XmlIgnore]
        public IPersistentEntityInfo SourceEntity
        {
            get { return Find(SourceEntityName); }
        }

        [XmlIgnore]
        public IPersistentEntityInfo DestinationEntity
        {
            get { return Find(DestinationEntityName); }
        }

        [XmlIgnore]
        public IPropertyInfo SourceProperty
        {
            get
            {
                IPersistentEntityInfo entity = SourceEntity;
                return entity == null || string.IsNullOrEmpty(SourcePropertyName) ? null : entity[SourcePropertyName];
            }
        }

        [XmlIgnore]
        public IPropertyInfo DestinationProperty
        {
            get
            {
                IPersistentEntityInfo entity = DestinationEntity;
                return entity == null || string.IsNullOrEmpty(DestinationPropertyName) ? null : entity[DestinationPropertyName];
            }
        }

        private IPersistentEntityInfo Find(string fullName)
        {
            if (Engine == null || string.IsNullOrEmpty(fullName))
            {
                return null;
            }
            return Engine.TryGetObject<IPersistentEntityInfo>(fullName);
        }
    }
}
