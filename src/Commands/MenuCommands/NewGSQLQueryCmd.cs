using System;
using EnvDTE;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using VALRELIO.Studio.VSExtension.Designer.ToolWindow;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.MenuCommands
{
    /// <summary>
    /// Menu command 517 on a data connection in Server Explorer: opens a new GSQL tool window on
    /// the selected connection. With no connection selected the window opens without one and the
    /// user picks it there.
    /// </summary>
    internal class NewGSQLQueryCmd : MenuCommandBase
    {
        protected override uint GetCommandID()
        {
            return PkgCmdIDList.cmdidNewGSQPQuery;
        }

        protected override void CommandExecute()
        {
            GSQLToolWindow toolWindow = Package.GetGSQLToolWindow();
            string connectionName = GetSelectedConnectionName();
            if (!string.IsNullOrEmpty(connectionName))
            {
                toolWindow.ConnectionName = connectionName;
            }
            IVsWindowFrame frame = (IVsWindowFrame)toolWindow.Frame;
            ErrorHandler.ThrowOnFailure(frame.Show());
        }

        protected override bool CommandVisible()
        {
            return Package.IDEOptions.ShowGSQLCommand;
        }

        /// <summary>
        /// The label of the item selected in Server Explorer, or null when Server Explorer is not
        /// there or nothing is selected.
        /// </summary>
        private string GetSelectedConnectionName()
        {
            try
            {
                Window window = DTE2.Windows.Item(EnvDTE.Constants.vsWindowKindServerExplorer);
                UIHierarchy hierarchy = window.Object as UIHierarchy;
                object[] selected = hierarchy == null ? null : hierarchy.SelectedItems as object[];
                if (selected != null && selected.Length > 0)
                {
                    UIHierarchyItem item = selected[0] as UIHierarchyItem;
                    return item == null ? null : item.Name;
                }
            }
            catch (Exception)
            {
            }
            return null;
        }
    }
}
