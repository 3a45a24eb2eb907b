/*
 * Sends the maintain-packages-info command to NodeCommandCenter, passing the tag of the first
 * selected navigator node. Visibility looks only at the first selected node, but IsEnabled scans
 * the whole selection.
 */
using VALRELIO.Studio.Controls.IStudio.Actions;
using VALRELIO.Studio.Controls.IStudio.Model;
using System.Windows.Forms;
using VALRELIO.Studio.Controls.IStudio;
using VALRELIO.Studio.VSExtension.Designer.IStudio.ModuleNode;
using VALRELIO.Runtime.Metadata;
namespace VALRELIO.Studio.VSExtension.Designer.IStudio.Actions
{
    /// <summary>
    /// Shown and enabled for Project nodes; Run maintains the selected project's packages info
    /// (node command 326).
    /// </summary>
    internal class MaintainPackagesInfoAction : StudioUIActionBase
    {
        public override void Run()
        {
            var node = this.SelectedNode as MetadataNavigatorNode;
            // The tag is cast with as, so a tag that is not a HierarchyNode is passed as null.
            Commands.NodeCommands.NodeCommandCenter.ExecCommand(PkgCmdIDList.cmdidMaintainPackagesInfo, node.NodeTag as Microsoft.VisualStudio.Project.HierarchyNode);
        }

        public override string Text
        {
            get
            {
                return "维护包信息";
            }
        }

        public override string Group
        {
            get
            {
                return "5Edit";
            }
        }

        public override bool IsVisible
        {
            get
            {
                if (this.SelectedNode == null)
                    return false;
                return this.SelectedNode.NodeType == "Project";
            }
        }

        /// <summary>
        /// Scans the selection in order: it returns true at the first Project node and false as
        /// soon as an object that is not an INavigatorNode comes first. For example [Folder,
        /// Project] gives true, and [non-node, Project] gives false.
        /// </summary>
        public override bool IsEnabled
        {
            get
            {
                if (Selection.SelectedCount > 0)
                {
                    var lst = Selection.SelectedObjects;
                    foreach (var item in lst)
                    {
                        if (!(item is INavigatorNode))
                            return false;
                        var navNode = (INavigatorNode)item;
                        if (navNode.NodeType == "Project")
                            return true;
                    }
                    return false;
                }
                return false;
            }
        }

        /// <summary>
        /// This class derives straight from StudioUIActionBase, so it has its own copy of the
        /// first-selected-node lookup.
        /// </summary>
        protected INavigatorNode SelectedNode
        {
            get
            {
                if (Selection.SelectedCount > 0)
                {
                    INavigatorNode navigatorNode = Selection.SelectedObjects[0] as INavigatorNode;
                    return navigatorNode;
                }
                return null;
            }
        }
    }
}
