/*
 * Validates metadata objects and reports the results in the validation error tool window. Work
 * runs on the main UI thread. Either the selected file node or every file node under the selected
 * node is validated. Messages go into the studio's shared message container within a
 * Begin/EndChangeContainer bracket. The window is shown when any message exists, and the status
 * bar reports pass or fail from the error count.
 */
using System;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands
{
    using VALRELIO.Runtime.Common;
    using VALRELIO.Runtime.Metadata.Engine;
    using VALRELIO.Runtime.Metadata.Model;
    using VALRELIO.Studio.VSExtension.Designer.MetadataProject;
    using VALRELIO.Studio.VSExtension.Designer.ToolWindow;
    using Microsoft.VisualStudio;
    using Microsoft.VisualStudio.Project;
    using Microsoft.VisualStudio.Shell.Interop;
    using VALRELIO.Studio.Common;
    using VALRELIO.Studio.Common.Context;
    using VALRELIO.Studio.Common.Validation;
    using VALRELIO.Studio.Controls.Common;
    using VALRELIO.Studio.Controls.Utils;

    /// <summary>
    /// 元数据校验命令
    /// </summary>
    internal class ValidateMetadataCmd : NodeCommandBase
    {
        protected override uint GetCommandID()
        {
            return PkgCmdIDList.cmdidValidateMetadata;
        }

        public override QueryStatusResult QueryCommandStatus(MetadataNodeType nodeType, IntPtr pCmdText)
        {
            // Available only in the VS2010 environment and never on the references node; otherwise
            // reported as not supported.
            if (Package.CurrentEnv == StudioEnv.VS2010 && nodeType != MetadataNodeType.MetadataReferences)
            {
                return QueryStatusResult.SUPPORTED | QueryStatusResult.ENABLED;
            }
            else
            {
                return QueryStatusResult.NOTSUPPORTED;
            }
        }

        protected override void CommandExecute()
        {
            // Marshalled to the main window's UI thread because it drives the tool window and
            // reads editors.
            MainWindowUIThreadInvoker.Invoke(new Action(InnerCommandExcute));
        }

        private void InnerCommandExcute()
        {
            ValidationErrorToolWindow wnd = Package.GetValidationErrorToolWindow();
            try
            {
                // Opens a change bracket on the shared container; the matching End call sits in
                // finally so the pair always closes, even if validation throws.
                StudioContext.MessageContainer.BeginChangeContainer();

                // Cleared only for a single node or the first node of a multi-node run; later
                // nodes in the same run append to the earlier messages.
                if (NodeCommandCenter.State == CommandCenterState.ExecutingOnSingleNode ||
                       NodeCommandCenter.State == CommandCenterState.StartExecuteOnMultiNodes)
                {
                    StudioContext.MessageContainer.Clear();
                }

                // 如果是刷新错误列表就特殊处理
                if (CommandParam != null && CommandParam is bool && (bool)CommandParam == true)
                {
                    StudioContext.MessageContainer.Clear();
                }

                //仅验证自己节点
                if (this.TargetNode is MetadataFileNode)
                {
                    this.ValidateOneFile(this.TargetNode as MetadataFileNode);
                }
                else
                {
                    // Walks the node's children and validates only file nodes among them.
                    this.TargetNode.EnumChildNode(node =>
                    {
                        if (node is MetadataFileNode)
                        {
                            this.ValidateOneFile(node as MetadataFileNode);
                        }
                    });
                }

                // Any message, not only errors, brings the window to the front.
                if (StudioContext.MessageContainer.Count > 0)
                {
                    IVsWindowFrame frame = (IVsWindowFrame)wnd.Frame;
                    ErrorHandler.ThrowOnFailure(frame.Show());
                }
            }
            finally
            {
                // A failure while refreshing the window is swallowed so EndChangeContainer still
                // runs.
                try
                {
                    wnd.RefreshErrorStatus();
                }
                catch (Exception)
                {
                }

                StudioContext.MessageContainer.EndChangeContainer();
            }

            // Judged on ErrorCount alone, so a run that produced only non-error messages is
            // reported as passed.
            if (StudioContext.MessageContainer.ErrorCount == 0)
                Package.ShowPromptInStatusBar("元数据校验通过");
            else
                Package.ShowPromptInStatusBar("元数据校验失败");
        }

        /// <summary>
        /// Validates the engine's stored object, along with the open editor control when it is an
        /// IStudioModelEditor, otherwise null.
        /// </summary>
        private void ValidateOneFile(MetadataFileNode node)
        {
            IRootMetadataObject obj = StudioContext.Engine.GetObject(node.MetadataFullName);
            IStudioModelEditor editor = (node.Editor == null ? null : node.Editor.EditCtrl) as IStudioModelEditor;

            ValidateUtils.Validate(StudioContext.MessageContainer, editor, obj);
        }
    }
}
