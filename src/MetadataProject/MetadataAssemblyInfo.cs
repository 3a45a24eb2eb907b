using System;


namespace VALRELIO.Studio.VSExtension.Designer.MetadataProject
{
    /// <summary>
    /// 元数据工程的信息类，包括工程的相关引用信息
    /// </summary>
    [Serializable]
    public class MetadataAssemblyInfo
    {
        /// <summary>
        /// 元数据工程的引用信息
        /// </summary>
        public string AssemblyReferences { get; set; }
    }
}
