// Stand-in for the maker's metadata service interfaces (VALRELIO.Studio.Metadata.Service) that the package implements for the controls.
using VALRELIO.Runtime.Metadata.Model;

namespace VALRELIO.Studio.Metadata.Service
{
    /// <summary>
    /// 元数据的转换服务
    /// </summary>
    public interface IStudioMetadataConvertService
    {
        /// <summary>
        /// 元数据所在工程的前缀编码
        /// </summary>
        string GetProjectPrefixCode(string fullName);
    }

    /// <summary>
    /// 元数据选择相关的服务
    /// </summary>
    public interface IStudioMetadataSelectService
    {
        /// <summary>
        /// 定位元数据生成的文件
        /// </summary>
        void LocateGenerateFile(IRootMetadataObject rootMetadataObject);
    }
}
