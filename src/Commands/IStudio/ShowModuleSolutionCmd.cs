using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using VALRELIO.Studio.VSExtension.Designer.Commands.MenuCommands;
using Microsoft.VisualStudio.Project;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.IStudio
{
    /// <summary>
    /// 显示模块解决方案命令
    /// </summary>
    internal class ShowModuleSolutionCmd : MenuCommandBase
    {
        protected override uint GetCommandID()
        {
            return PkgCmdIDList.cmdidShowModuleSolution;
        }

        protected override void CommandExecute()
        {
            if (Package.DTE2 != null)
            {
                ShowModuleSolutionWindow();
            }
        }
        private void ShowModuleSolutionWindow()
        {
            //Get the instance number 0 of this tool window. This window is single instance so this instance
            //is actually the only one. The last flag is set to true so that if the tool window does not exists it will be created.
            var window = Package.FindToolWindow(
                typeof(ToolWindow.IStudio.NavigatorWindowPane), 0, true);
            // Both a missing pane and a pane without a frame are treated as a failure to create
            // the window, so the caller gets an exception and no empty window is shown.
            if ((window == null) || (window.Frame == null))
            {
                throw new System.NotSupportedException(Resources.CanNotCreateModuleSolutionWindow);
            }

            var frame = window.Frame as IVsWindowFrame;
            if (frame == null)
            {
                throw new System.NotSupportedException(Resources.CanNotCreateModuleSolutionWindow);
            }

            // ThrowOnFailure turns a failing HRESULT from Show into an exception.
            ErrorHandler.ThrowOnFailure(frame.Show());
        }
    }
}
