using VALRELIO.Studio.Common;

namespace VALRELIO.Studio.VSExtension.Designer.MetadataProject
{
    public partial class MetadataProjectNode
    {
        /// <summary>
        /// Positions in Resources/Images_24bit.bmp, counted from ImageOffset. The strip holds one
        /// 16x16 image per MetadataNodeType value (file nodes index it by their node type), so the
        /// folder images sit at the positions of their node types.
        /// </summary>
        internal enum ProjectImageIndex
        {
            MetadataFolder = (int)MetadataNodeType.MetadataFolder,
            MetadataVirtualFolder = (int)MetadataNodeType.MetadataVirtualFolder
        }
    }
}
