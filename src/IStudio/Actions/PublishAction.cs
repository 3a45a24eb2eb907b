/*
 * Publishes the metadata projects behind the single selected navigator node. Run opens a progress
 * dialog that calls DoRun, which resolves the node to projects by its type, then generates code
 * for and builds each project, and only after that publishes each one. While this runs, messages
 * from the output-window command are redirected into the dialog, and a finally block removes the
 * redirection. A failed publish is reported both in the dialog and in an error box.
 */
namespace VALRELIO.Studio.VSExtension.Designer.IStudio.Actions
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using VALRELIO.Studio.Common.Utils;
    using VALRELIO.Studio.Controls.Common;
    using VALRELIO.Studio.Controls.IStudio.Actions;
    using VALRELIO.Studio.Extensibility;
    using VALRELIO.Studio.Extensibility.Service.Interfaces;
    using VALRELIO.Studio.VSExtension.Designer.Commands.OpenCommands;
    using VALRELIO.Studio.VSExtension.Designer.IStudio.ModuleNode;
    using VALRELIO.Studio.VSExtension.Designer.IStudio.Projects;
    using VALRELIO.Studio.VSExtension.Designer.MetadataProject;
    using Microsoft.VisualStudio.Project;

    /// <summary>
    /// 发布...
    /// </summary>
    internal class PublishAction : StudioUIActionBase
    {
        /// <summary>
        /// PublishAction
        /// </summary>
        public override void Run()
        {
            // With nothing selected there is nothing to publish; IsVisible already hides the
            // action unless exactly one item is selected.
            if (this.Selection.SelectedCount == 0)
            {
                return;
            }
            ProgressDialog.Excute(this.DoRun);
        }

        private void DoRun(ProgressDialog dialog)
        {
            // Cancel is disabled because the steps below never check for cancellation.
            dialog.CancelEnabled = false;
            IList selectedObjects = this.Selection.SelectedObjects;
            // Only the first selected object is used, since IsVisible limits the selection to one.
            MetadataNavigatorNode node = selectedObjects[0] as MetadataNavigatorNode;
            MetadataProjectNode[] projNodes = this.GetProjNodes(node);
            if (null != dialog)
            {
                dialog.SetMessage(string.Format("正在生成节点[{0}]上的代码并进行编译.", node.DisplayText));
            }
            // The writer action is cleared in the finally block; otherwise the output-window
            // command would keep sending messages to this dialog after it closes.
            WriteOutputWindowPaneCmd command = OpenCommandCenter.GetCommand(StudioOpenCmdNames.WriteOutputWindowPaneCmdName) as WriteOutputWindowPaneCmd;
            try
            {
                command.SetWriterAction(msg => dialog.SetMessage(msg));
                // Generation and build errors are not caught here: they leave DoRun before
                // publishing, though the finally block still clears the writer.
                GenerateCompile(projNodes);
                if (null != dialog)
                {
                    dialog.SetMessage(string.Format("正在发布节点[{0}]到服务器上.", node.DisplayText));
                }
                PublishResult result = this.Publish(projNodes);
                if (result.Sucessed)
                {
                    if (null != dialog)
                    {
                        dialog.SetMessage("发布完毕");
                    }
                }
                else
                {
                    if (null != dialog)
                    {
                        dialog.SetMessage(result.FailMessage);
                    }
                    UIUtils.ShowError(result.FailMessage);
                }
            }
            finally
            {
                command.SetWriterAction(null);
            }
        }

        private static void GenerateCompile(params MetadataProjectNode[] projNode)
        {
            foreach (var item in projNode)
            {
                DynamicGenerateCodeAndBuild.Instance.Execute(item, null);
            }
        }

        private PublishResult Publish(params MetadataProjectNode[] projNodes)
        {
            PublishResult result;
            try
            {
                // Null entries, which GetProjNodes yields for folder children that are not
                // metadata projects, are skipped; an exception stops the loop, so later projects
                // are not published.
                foreach (var item in projNodes)
                {
                    if (null != item)
                    {
                        DynamicPublishAndCreateTable.Instance.Execute(item);
                    }
                }
                result = new PublishResult(true, "成功！");
            }
            catch (Exception ex)
            {
                // The full exception text becomes the failure message shown to the user.
                result = new PublishResult(false, "失败：" + ex.ToString());
            }
            return result;
        }

        private MetadataProjectNode[] GetProjNodes(MetadataNavigatorNode node)
        {
            List<MetadataProjectNode> list = new List<MetadataProjectNode>();
            object nodeTag = node.NodeTag;
            // The NodeType strings are those NavigatorNodeFactory assigns. A solution yields all
            // loaded metadata projects, a solution folder yields the tags of its direct children,
            // and a node tagged with a hierarchy node yields its owning project. Any other node
            // yields an empty array.
            if (node.NodeType == "Solution")
            {
                foreach (var item in DesignerPackage.Instance.MetadataProjects)
                {
                    list.Add(item);
                }
            }
            else if (node.NodeType == "SolutionFolder")
            {
                foreach (MetadataNavigatorNode node2 in node.Nodes)
                {
                    list.Add(node2.NodeTag as MetadataProjectNode);
                }
            }
            else if (nodeTag is HierarchyNode)
            {
                list.Add((nodeTag as HierarchyNode).ProjectMgr as MetadataProjectNode);
            }
            return list.ToArray();
        }

        /// <summary>
        /// IsVisible
        /// </summary>
        public override bool IsVisible
        {
            get
            {
                // The action is visible only when exactly one item is selected; beyond that the
                // base rules decide.
                if (this.Selection == null || this.Selection.SelectedCount != 1)
                {
                    return false;
                }
                return base.IsVisible;
            }
        }

        /// <summary>
        /// Text
        /// </summary>
        public override string Text => "发布...";

        /// <summary>
        /// Group
        /// </summary>
        public override string Group => "3Publish";
    }
}
