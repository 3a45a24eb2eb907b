using VALRELIO.Studio.Controls.IStudio.Model;
using VALRELIO.Studio.Controls.IStudio.Services;
using VALRELIO.Studio.VSExtension.Designer.Commands.IStudio;

namespace VALRELIO.Studio.VSExtension.Designer.Services.Impl
{
    /// <summary>
    /// Decides where navigator actions apply. Add-in work (new package, new business form,
    /// rename) happens only under the "增强标准产品" solution folder; the "修改标准产品" folder
    /// holds the standard product, which is not changed this way.
    /// </summary>
    internal class NavigatorActionStatusService : INavigatorActionStatusService
    {
        /// <summary>
        /// A package, project or business form inside the add-in category can be renamed.
        /// </summary>
        public bool CanRename(INavigatorNode node)
        {
            if (node == null || !IsInAddinCategory(node))
            {
                return false;
            }
            return node.NodeType == "Package" || node.NodeType == "Project" || node.NodeType == "BizForm";
        }

        /// <summary>
        /// Walks up from the node (itself included) to the nearest solution folder or solution;
        /// true when that is the add-in solution folder.
        /// </summary>
        internal static bool IsInAddinCategory(INavigatorNode node)
        {
            INavigatorNode parentNode = node;
            while (parentNode != null && parentNode.NodeType != "SolutionFolder" && parentNode.NodeType != "Solution")
            {
                parentNode = parentNode.Parent;
            }
            return parentNode != null
                && parentNode.NodeType == "SolutionFolder"
                && parentNode.Name == CreateSolutionCmd.SOLUTION_FOLDER_NEW;
        }
    }
}
