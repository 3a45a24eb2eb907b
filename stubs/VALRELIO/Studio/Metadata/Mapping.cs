// Stand-in for the maker's object path mapping (VALRELIO.Studio.Metadata.Model.Mapping): a path inside a referenced entity or page, restated as a path inside the business component.
using System;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.Metadata.Model.BizComponent;

namespace VALRELIO.Studio.Metadata.Model.Mapping
{
    /// <summary>
    /// 子对象的路径映射为业务组件中引用它的那一项下的路径：/RefMetadataObjects[序号]/子路径；找不到引用时为 "/"
    /// </summary>
    public abstract class BizComponentObjectPathMapping
    {
        protected abstract RootObjectType ChildType { get; }

        public string CalcBizCompObjectPath(IBizComponentInfo bizComp, IRootMetadataObject childMetadata, string childMetadataObjectPath)
        {
            if (bizComp == null || childMetadata == null || bizComp.RefMetadataObjects == null)
            {
                return "/";
            }
            for (int i = 0; i < bizComp.RefMetadataObjects.Count; i++)
            {
                RefMetadataObject refObject = bizComp.RefMetadataObjects[i];
                if (refObject != null && refObject.ObjectType == ChildType
                    && string.Equals(refObject.MetadataObjectName, childMetadata.FullName, StringComparison.OrdinalIgnoreCase))
                {
                    string childPath = string.IsNullOrEmpty(childMetadataObjectPath) || childMetadataObjectPath == "/"
                        ? string.Empty
                        : "/" + childMetadataObjectPath.TrimStart('/');
                    return "/RefMetadataObjects[" + i + "]" + childPath;
                }
            }
            return "/";
        }
    }

    /// <summary>
    /// 业务实体的路径映射
    /// </summary>
    public class BizEntityObjectPathMapping : BizComponentObjectPathMapping
    {
        protected override RootObjectType ChildType
        {
            get { return RootObjectType.BizEntityObject; }
        }
    }

    /// <summary>
    /// 业务页面的路径映射
    /// </summary>
    public class BizPageObjectPathMapping : BizComponentObjectPathMapping
    {
        protected override RootObjectType ChildType
        {
            get { return RootObjectType.BizPageInfo; }
        }
    }
}
