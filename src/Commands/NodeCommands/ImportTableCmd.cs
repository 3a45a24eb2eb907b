/*
 * Opens the import-table tool window for the selected node, handing it the target node before its
 * frame is shown. Afterwards a second IDE window, looked up through DTE by a fixed GUID, is
 * activated and has auto-hide turned off.
 */
using Microsoft.VisualStudio;
using VALRELIO.Studio.VSExtension.Designer.MetadataProject;
using VALRELIO.Studio.Common.Utils;
using Microsoft.VisualStudio.Shell.Interop;
using VALRELIO.Studio.VSExtension.Designer.ToolWindow;
using EnvDTE;
using EnvDTE80;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands
{
    class ImportTableCmd : NodeCommandBase
    {
        protected override uint GetCommandID()
        {
            return PkgCmdIDList.cmdidImportTable;
        }

        protected override void CommandExecute()
        {
            ImportTableToolWindow window = Package.GetImportTableToolWindow();
            window.TargetNode = this.TargetNode;
            IVsWindowFrame frame = (IVsWindowFrame)window.Frame;
            // A failing HRESULT from Show throws here, so the DTE window step is skipped in that
            // case.
            ErrorHandler.ThrowOnFailure(frame.Show());

            Window autoHidewindow = Package.DTE2.Windows.Item("{74946827-37A0-11D2-A273-00C04F8EF4FF}");
            autoHidewindow.Activate();
            autoHidewindow.AutoHides = false;
        }
    }
}
