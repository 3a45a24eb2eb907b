/*
 * Menu command that shows the validation-error tool window, with visibility controlled by an IDE
 * option.
 */
using VALRELIO.Studio.VSExtension.Designer.ToolWindow;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.MenuCommands
{
    internal class ShowValidationErrorCmd : MenuCommandBase
    {
        protected override uint GetCommandID()
        {
            return PkgCmdIDList.cmdidShowValidationError;
        }

        protected override void CommandExecute()
        {
            ValidationErrorToolWindow tw = Package.GetValidationErrorToolWindow();
            IVsWindowFrame toolWindow = (IVsWindowFrame)tw.Frame;
            // Show returns an HRESULT; ThrowOnFailure turns a failure code into an exception.
            ErrorHandler.ThrowOnFailure(toolWindow.Show());
        }

        protected override bool CommandVisible()
        {
            return Package.IDEOptions.ShowValidateWindowCommand;
        }
    }
}
