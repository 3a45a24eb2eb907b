/*
 * Menu command that closes every open document in the IDE and asks whether to save each changed
 * one. The command is shown only when the IDE option for the close-all command is turned on.
 */
using VALRELIO.Studio.VSExtension.Designer.Commands;
using EnvDTE;
using System.Linq;
using Microsoft.VisualStudio.Shell.Interop;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.MenuCommands
{
    class CloseAllDocumentsCmd : MenuCommandBase
    {
        protected override uint GetCommandID()
        {
            return PkgCmdIDList.cmdidCloseAllDocuments;
        }

        protected override void CommandExecute()
        {
            // close all open documents
            if (DTE2.Documents.Count > 0)
            {
                // The documents are copied into a list first, because closing a document removes
                // it from DTE2.Documents while the loop walks it.
                foreach (Document doc in DTE2.Documents.Cast<Document>().ToList())
                {
                    if (doc != null && !string.IsNullOrEmpty(doc.FullName))
                    {
                        doc.Close(vsSaveChanges.vsSaveChangesPrompt);
                    }
                }
            }
        }

        protected override bool CommandVisible()
        {
            return Package.IDEOptions.ShowCloseAllCommand;
        }
    }
}
