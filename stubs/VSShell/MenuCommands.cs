// Stands in for Visual Studio's shell: OleMenuCommand and OleMenuCommandService.
using System;
using System.ComponentModel.Design;
using Microsoft.VisualStudio.OLE.Interop;

namespace Microsoft.VisualStudio.Shell
{
    public class OleMenuCommand : MenuCommand
    {
        public OleMenuCommand(EventHandler invokeHandler, CommandID id)
            : base(invokeHandler, id)
        {
        }
    }

    /// <summary>
    /// The package's command table. The host runs a menu command through IOleCommandTarget:
    /// QueryStatus reports each command's OleStatus, Exec invokes an enabled command.
    /// </summary>
    public class OleMenuCommandService : MenuCommandService, IOleCommandTarget
    {
        public OleMenuCommandService(System.IServiceProvider serviceProvider)
            : base(serviceProvider)
        {
        }

        int IOleCommandTarget.QueryStatus(ref Guid pguidCmdGroup, uint cCmds, OLECMD[] prgCmds, IntPtr pCmdText)
        {
            for (uint i = 0; i < cCmds; i++)
            {
                MenuCommand command = FindCommand(new CommandID(pguidCmdGroup, (int)prgCmds[i].cmdID));
                if (command == null)
                {
                    return (int)Constants.OLECMDERR_E_NOTSUPPORTED;
                }
                prgCmds[i].cmdf = (uint)command.OleStatus;
            }
            return VSConstants.S_OK;
        }

        int IOleCommandTarget.Exec(ref Guid pguidCmdGroup, uint nCmdID, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
        {
            MenuCommand command = FindCommand(new CommandID(pguidCmdGroup, (int)nCmdID));
            if (command == null)
            {
                return (int)Constants.OLECMDERR_E_NOTSUPPORTED;
            }
            if ((command.OleStatus & (int)OLECMDF.OLECMDF_ENABLED) == 0)
            {
                return (int)Constants.OLECMDERR_E_DISABLED;
            }
            command.Invoke();
            return VSConstants.S_OK;
        }
    }
}
