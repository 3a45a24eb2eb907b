/*
 * Starts the add-new-folder command on the selected project, folder or virtual folder node, listed
 * under the new-container menu.
 */
namespace VALRELIO.Studio.VSExtension.Designer.IStudio.Actions
{
    using VALRELIO.Studio.Common.Utils;
    using VALRELIO.Studio.Controls.IStudio.Model;
    using VALRELIO.Studio.VSExtension.Designer.IStudio.ModuleNode;
    using VALRELIO.Studio.VSExtension.Designer.MetadataProject;
    using Microsoft.VisualStudio.Project;
    using VALRELIO.Studio.Controls;

    internal class NewPackageAction : NewNodeActionBase
    {
        protected override void DoRun(INavigatorNode targetNode)
        {
            var node = targetNode as MetadataNavigatorNode;
            var hierarchyNode = node.NodeTag as Microsoft.VisualStudio.Project.HierarchyNode;
            // The concrete hierarchy node type picks which InvokeAddNewFolder runs. A tag of any
            // other type, or a null tag, does nothing.
            if (hierarchyNode is MetadataProjectNode)
            {
                (hierarchyNode as MetadataProjectNode).InvokeAddNewFolder();
            }
            else if (hierarchyNode is MetadataFolderNode)
            {
                (hierarchyNode as MetadataFolderNode).InvokeAddNewFolder();
            }
            else if (hierarchyNode is MetadataVirtualFolderNode)
            {
                (hierarchyNode as MetadataVirtualFolderNode).InvokeAddNewFolder();
            }
        }

        public override string Text
        {
            get { return "目录"; }
        }

        public override string ParentAction
        {
            get
            {
                return "NewContainerAction";
            }
        }

        protected override bool MustInPackageOrProject()
        {
            return true;
        }
    }
}
