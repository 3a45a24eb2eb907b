/*
 * Opens the editor for a navigator node. It handles only metadata navigator nodes of type
 * "BizForm" whose tag is a metadata file node, and reports whether it opened one.
 */
using VALRELIO.Studio.Controls.IStudio.Model;
using VALRELIO.Studio.Controls.IStudio.Services;
using VALRELIO.Studio.VSExtension.Designer.MetadataProject;
using VALRELIO.Studio.VSExtension.Designer.IStudio.ModuleNode;

namespace VALRELIO.Studio.VSExtension.Designer.Services
{
    public class StudioEditorService : IStudioEditorService
    {
        #region IStudioEditorService Members

        public bool OpenEditor(INavigatorNode node)
        {
            if (node is MetadataNavigatorNode && node.NodeType == "BizForm")
            {
                MetadataFileNode fileNode = (node as MetadataNavigatorNode).NodeTag as MetadataFileNode;
                if (fileNode != null)
                {
                    fileNode.OpenEditor(false);
                    return true;
                }
            }
            // Every other node returns false, so the caller can tell that the node was not
            // handled.
            return false;
        }

        #endregion

    }
}
