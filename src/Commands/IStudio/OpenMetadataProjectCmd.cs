/*
 * Menu command that opens the IDE's Open Project dialog, but only after checking that the globally
 * configured install path is non-empty and exists as a directory. Either failure shows an error
 * and stops.
 */
using VALRELIO.Studio.VSExtension.Designer.Commands.MenuCommands;
using VALRELIO.Studio.Common.Context;
using VALRELIO.Studio.Common.Utils;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.IStudio
{
    internal class OpenMetadataProjectCmd : MenuCommandBase
    {
        protected override uint GetCommandID()
        {
            return PkgCmdIDList.cmdidOpenMetadataProject;
        }

        protected override void CommandExecute()
        {
            if (string.IsNullOrEmpty(StudioGlobalContext.AppInstallPath))
            {
                UIUtils.ShowError("GTP安装目录不能为空，请先配置GTP安装目录才能新建解决方案.");
                return;
            }
            if (!System.IO.Directory.Exists(StudioGlobalContext.AppInstallPath))
            {
                UIUtils.ShowError("GTP安装目录无法访问，请确定GTP安装目录是否正确.");
                return;
            }
            if (Package.DTE2 != null)
            {
                // File.OpenProject with an empty argument shows the dialog rather than opening a
                // given file. Nothing happens when DTE2 is null.
                Package.DTE2.DTE.ExecuteCommand("File.OpenProject", "");
            }
        }
    }
}
