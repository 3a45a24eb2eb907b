using System;
using EnvDTE;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.MenuCommands
{
    /// <summary>
    /// Menu command 519 in the code editor: inserts the unit header from the General options at
    /// the top of the active text document, with %User%, %Date% and %Year% filled in.
    /// </summary>
    internal class AddUnitHeaderCmd : MenuCommandBase
    {
        protected override uint GetCommandID()
        {
            return PkgCmdIDList.cmdidAddUnitHeader;
        }

        protected override void CommandExecute()
        {
            TextDocument textDocument = GetActiveTextDocument();
            if (textDocument == null)
            {
                return;
            }
            DateTime now = DateTime.Now;
            string header = Package.GeneralOptions.UnitHeader
                .Replace("%User%", Environment.UserName)
                .Replace("%Date%", now.ToString("yyyy-MM-dd"))
                .Replace("%Year%", now.Year.ToString());
            EditPoint editPoint = textDocument.StartPoint.CreateEditPoint();
            editPoint.Insert(header);
        }

        protected override bool CommandVisible()
        {
            return Package.IDEOptions.ShowUnitHeaderCommand;
        }

        protected override bool CommandEnabled()
        {
            return GetActiveTextDocument() != null;
        }

        private TextDocument GetActiveTextDocument()
        {
            Document document = DTE2.ActiveDocument;
            if (document == null)
            {
                return null;
            }
            return document.Object("TextDocument") as TextDocument;
        }
    }
}
