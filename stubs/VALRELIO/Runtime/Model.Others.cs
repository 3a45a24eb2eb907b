// Stand-in for the maker's smaller metadata models (VALRELIO.Runtime.Metadata.Model.Enums, .Query, .Service, .NamedSql, .Resource, .BizDim, .DataDict, .Diagram, .ModelTree).
using System.Collections.Generic;
using System.Xml.Serialization;
using VALRELIO.Runtime.Metadata.Model;

namespace VALRELIO.Runtime.Metadata.Model
{
    /// <summary>
    /// 业务数据类型模板（.bizdatatype）
    /// </summary>
    public class BizDataTypeInfo : AbstractRootMetadataObject
    {
        public override RootObjectType ObjectType
        {
            get { return RootObjectType.BizDataType; }
        }
    }
}

namespace VALRELIO.Runtime.Metadata.Model.Enums
{
    /// <summary>
    /// 枚举：按顺序的枚举项
    /// </summary>
    public interface IEnumInfo : IRootMetadataObject
    {
        List<EnumItemInfo> Items { get; }
    }

    public class EnumItemInfo : AbstractMetadataObject
    {
        private int _value;

        public int Value
        {
            get { return _value; }
            set { SetProperty(ref _value, value); }
        }
    }

    public class EnumInfo : AbstractRootMetadataObject, IEnumInfo
    {
        private readonly List<EnumItemInfo> _items = new List<EnumItemInfo>();

        public override RootObjectType ObjectType
        {
            get { return RootObjectType.Enum; }
        }

        public List<EnumItemInfo> Items
        {
            get { return _items; }
        }
    }
}

namespace VALRELIO.Runtime.Metadata.Model.Query
{
    /// <summary>
    /// 查询实体：以一段查询语句得到的结果集
    /// </summary>
    public interface IQueryEntityInfo : IRootMetadataObject
    {
    }

    public class QueryEntityInfo : AbstractRootMetadataObject, IQueryEntityInfo
    {
        public override RootObjectType ObjectType
        {
            get { return RootObjectType.Query; }
        }
    }
}

namespace VALRELIO.Runtime.Metadata.Model.Service
{
    /// <summary>
    /// 服务：一组操作
    /// </summary>
    public interface IServiceInfo : IRootMetadataObject
    {
        List<ServiceOperationInfo> Operations { get; }
    }

    public class ServiceOperationInfo : AbstractMetadataObject
    {
        /// <summary>
        /// 返回值的类型名；空为无返回值
        /// </summary>
        private string _returnType;

        public string ReturnType
        {
            get { return _returnType; }
            set { SetProperty(ref _returnType, value); }
        }
    }

    public class ServiceInfo : AbstractRootMetadataObject, IServiceInfo
    {
        private readonly List<ServiceOperationInfo> _operations = new List<ServiceOperationInfo>();

        public override RootObjectType ObjectType
        {
            get { return RootObjectType.Service; }
        }

        public List<ServiceOperationInfo> Operations
        {
            get { return _operations; }
        }
    }
}

namespace VALRELIO.Runtime.Metadata.Model.NamedSql
{
    /// <summary>
    /// 命名 SQL：一组有名称的 GSQL 语句
    /// </summary>
    public interface INamedSqlInfo : IRootMetadataObject
    {
        List<NamedSqlItemInfo> Items { get; }
    }

    public class NamedSqlItemInfo : AbstractMetadataObject
    {
        private string _sql;

        public string Sql
        {
            get { return _sql; }
            set { SetProperty(ref _sql, value); }
        }
    }

    public class NamedSqlInfo : AbstractRootMetadataObject, INamedSqlInfo
    {
        private readonly List<NamedSqlItemInfo> _items = new List<NamedSqlItemInfo>();

        public override RootObjectType ObjectType
        {
            get { return RootObjectType.NamedSql; }
        }

        public List<NamedSqlItemInfo> Items
        {
            get { return _items; }
        }
    }
}

namespace VALRELIO.Runtime.Metadata.Model.Resource
{
    /// <summary>
    /// 资源：按名称的多语言文本
    /// </summary>
    public interface IResourceInfo : IRootMetadataObject
    {
        List<IResourceItemInfo> Items { get; }
    }

    public interface IResourceItemInfo
    {
        string Name { get; set; }

        IMultilingualField Value { get; set; }
    }

    public class ResourceItemInfo : IResourceItemInfo
    {
        public ResourceItemInfo()
        {
            Value = new MultilingualField();
        }

        public string Name { get; set; }

        public IMultilingualField Value { get; set; }
    }

    public class ResourceInfo : AbstractRootMetadataObject, IResourceInfo
    {
        private readonly List<IResourceItemInfo> _items = new List<IResourceItemInfo>();

        public override RootObjectType ObjectType
        {
            get { return RootObjectType.Resource; }
        }

        public List<IResourceItemInfo> Items
        {
            get { return _items; }
        }
    }
}

namespace VALRELIO.Runtime.Metadata.Model.BizDim
{
    /// <summary>
    /// 业务维度
    /// </summary>
    public interface IBizDimensionInfo : IRootMetadataObject
    {
    }

    public class BizDimensionInfo : AbstractRootMetadataObject, IBizDimensionInfo
    {
        public override RootObjectType ObjectType
        {
            get { return RootObjectType.BizDimension; }
        }
    }
}

namespace VALRELIO.Runtime.Metadata.Model.DataDict
{
    /// <summary>
    /// 数据字典
    /// </summary>
    public class DataDictInfo : AbstractRootMetadataObject
    {
        public override RootObjectType ObjectType
        {
            get { return RootObjectType.DataDict; }
        }
    }
}

namespace VALRELIO.Runtime.Metadata.Model.Diagram
{
    /// <summary>
    /// 实体关系图
    /// </summary>
    public class EntityDiagram : AbstractRootMetadataObject
    {
        public override RootObjectType ObjectType
        {
            get { return RootObjectType.Diagram; }
        }
    }
}

namespace VALRELIO.Runtime.Metadata.ModelTree
{
    /// <summary>
    /// 模型树的节点
    /// </summary>
    public interface IModelTreeNode
    {
        string Name { get; }

        string FullName { get; }

        IMultilingualField Alias { get; }

        IModelTreeNode Parent { get; }
    }
}
