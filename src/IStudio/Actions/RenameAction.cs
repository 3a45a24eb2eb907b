/*
 * Context-menu action that renames the selected navigator node by changing only its display text,
 * after the user confirms a new name in an input prompt.
 */
namespace VALRELIO.Studio.VSExtension.Designer.IStudio.Actions
{
    using VALRELIO.Studio.Common.Utils;
    using VALRELIO.Studio.Controls.IStudio.Actions;
    using VALRELIO.Studio.Controls.IStudio.Model;
    using VALRELIO.Studio.Controls.IStudio.Services;
    using VALRELIO.Studio.Extensibility;
    using VALRELIO.Studio.Extensibility.Service;
    using VALRELIO.Studio.VSExtension.Designer.IStudio.ModuleNode;

    /// <summary>
    /// 重命名
    /// </summary>
    internal class RenameAction : AddinFolderInnerAction
    {
        /// <summary>
        /// 执行
        /// </summary>
        public override void Run()
        {
            INavigatorNode selectedNode = this.SelectedNode;
            // The prompt starts with the current text; an empty answer or an unchanged one leaves
            // the node as it was.
            string newName = UIUtils.QueryInputStr("请输入名称", selectedNode.DisplayText);
            if (!string.IsNullOrEmpty(newName) && newName != selectedNode.DisplayText)
            {
                selectedNode.DisplayText = newName;
            }
        }

        /// <summary>
        /// 显示文本
        /// </summary>
        public override string Text => "重命名";

        /// <summary>
        /// 可见
        /// </summary>
        public override bool IsVisible
        {
            get
            {
                if (base.Selection.SelectedCount != 1)
                {
                    return false;
                }
                // The action is hidden when no action-status service is registered; otherwise the
                // service's CanRename check on the selected node decides.
                INavigatorActionStatusService service = StudioServiceManager.GetService<INavigatorActionStatusService>();
                return ((service != null) && service.CanRename(this.SelectedNode));
            }
        }

        /// <summary>
        /// 必须在程序包或项目节点下，进行命令的可见判断
        /// </summary>
        /// <returns>true 必须在程序包或项目节点下，进行命令的可见判断</returns>
        protected override bool MustInPackageOrProject()
        {
            // Returning false lets the action be considered outside package and project nodes as
            // well.
            return false;
        }

        /// <summary>
        /// 命令组
        /// </summary>
        public override string Group
        {
            get
            {
                return "5Edit";
            }
        }
    }
}
