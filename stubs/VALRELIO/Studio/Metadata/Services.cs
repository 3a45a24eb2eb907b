// Stand-in for the maker's metadata service interfaces (VALRELIO.Studio.Metadata.Service) that the package implements for the controls.

namespace VALRELIO.Studio.Metadata.Service
{
    /// <summary>
    /// 元数据的转换服务
    /// </summary>
    public interface IStudioMetadataConvertService
    {
    }

    /// <summary>
    /// 元数据选择相关的服务
    /// </summary>
    public interface IStudioMetadataSelectService
    {
    }
}
