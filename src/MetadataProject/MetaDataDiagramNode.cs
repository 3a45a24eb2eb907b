/*
 * Declares a metadata file node type for diagram files, carrying the .diagram extension constant
 * and no behavior beyond its base.
 */
using Microsoft.VisualStudio.Project;

namespace VALRELIO.Studio.VSExtension.Designer.MetadataProject
{
    public class MetaDataDiagramNode : MetadataFileNode
    {
        public const string MetaDataExt = ".diagram";

        internal MetaDataDiagramNode(ProjectNode root, ProjectElement e)
            : base(root, e)
        {
        }
    }
}
