/*
 * Menu command for the import-module command ID; running it shows a single prompt message.
 */
using VALRELIO.Studio.Common.Utils;
using VALRELIO.Studio.VSExtension.Designer.Commands.MenuCommands;
using Microsoft.VisualStudio.Project;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.IStudio
{
    internal class ImportModuleCmd : MenuCommandBase
    {
        protected override uint GetCommandID()
        {
            return PkgCmdIDList.cmdidImportModule;
        }

        protected override void CommandExecute()
        {
            UIUtils.ShowPrompt("导入模块！");
        }
    }
}
