// Stand-in for the maker's packages model (VALRELIO.Runtime.Metadata.Model.Packages): the project's namespaces with their display names.
using System.Collections.Generic;

namespace VALRELIO.Runtime.Metadata.Model.Packages
{
    /// <summary>
    /// 工程的包（命名空间）信息
    /// </summary>
    public interface IPackagesInfo : IRootMetadataObject
    {
        List<IPackageItemInfo> MultilangualFields { get; }
    }

    /// <summary>
    /// 一个包：全名、名称、别名及扩展数据
    /// </summary>
    public interface IPackageItemInfo : IMetadataObject
    {
        string FullName { get; set; }

        ExtDataCollection ExtData { get; }
    }

    /// <summary>
    /// 按键保存的扩展数据
    /// </summary>
    public class ExtDataCollection : Dictionary<string, string>
    {
        public void SetValue(string key, string value)
        {
            this[key] = value;
        }
    }

    public class PackageItemInfo : AbstractMetadataObject, IPackageItemInfo
    {
        private readonly ExtDataCollection _extData = new ExtDataCollection();

        private string _fullName;

        public string FullName
        {
            get { return _fullName; }
            set { SetProperty(ref _fullName, value); }
        }

        public ExtDataCollection ExtData
        {
            get { return _extData; }
        }
    }

    public class PackagesInfo : AbstractRootMetadataObject, IPackagesInfo
    {
        private readonly List<IPackageItemInfo> _items = new List<IPackageItemInfo>();

        public override RootObjectType ObjectType
        {
            get { return RootObjectType.Package; }
        }

        public List<IPackageItemInfo> MultilangualFields
        {
            get { return _items; }
        }
    }
}
