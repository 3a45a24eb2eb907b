/*
 * Implements the menu command that edits the application options. It opens a dialog prefilled with
 * the stored install path and an "address:port" URL. When the user confirms, it validates both
 * values and writes them back to Package.AppOptions. The options are persisted only when both
 * values pass, and a failed check throws, which MenuCommandBase.Invoke shows as an error.
 */
using System;
using System.Linq;
using VALRELIO.Studio.VSExtension.Designer.Commands.MenuCommands;
using VALRELIO.Studio.Controls.IStudio.Option;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.IStudio
{
    internal class MaintainOptionCmd : MenuCommandBase
    {
        /// <summary>
        /// Returns an empty string instead of null, so the dialog always receives a string.
        /// </summary>
        private string AppInstallPath
        {
            get
            {
                var appInstallPath = Package.AppOptions.AppInstallPath;
                if (!string.IsNullOrEmpty(appInstallPath))
                {
                    return appInstallPath;
                }
                return string.Empty;
            }
        }
        /// <summary>
        /// When no port is stored it defaults to 80; for example, address "localhost" with no port
        /// gives "localhost:80". If no address is stored, it returns an empty string.
        /// </summary>
        private string ApplicationUrl
        {
            get
            {
                var address = Package.AppOptions.Address;
                var port = Package.AppOptions.Port;
                if (!string.IsNullOrEmpty(address))
                {
                    port = string.IsNullOrEmpty(port) ? "80" : port;
                    return string.Format("{0}:{1}", address, port);
                }
                return string.Empty;
            }
        }
        protected override uint GetCommandID()
        {
            return PkgCmdIDList.cmdidMaintainOption;
        }

        protected override void CommandExecute()
        {
            if (Package != null)
            {
                using (MaintainOptionDialog optionDialog = new MaintainOptionDialog(this.AppInstallPath, this.ApplicationUrl))
                {
                    optionDialog.ShowDialog();
                    if (optionDialog.DialogResult == System.Windows.Forms.DialogResult.OK)
                    {
                        var appInstallPath = optionDialog.ApplicationSetupDir;
                        if (string.IsNullOrEmpty(appInstallPath))
                        {
                            // Nothing has been written to the options yet at this point, so an
                            // empty path leaves the stored settings unchanged.
                            throw new Exception("【工具】>【选项】>【应用安装目录】配置有误，请检查！");
                        }
                        Package.AppOptions.AppInstallPath = appInstallPath;
                        var applicationUrl = optionDialog.ApplicationUrl;
                        // The text is split on ':' and the first and last parts are kept; for
                        // example, "localhost:8080" stores Address "localhost" and Port "8080".
                        if (!string.IsNullOrEmpty(applicationUrl) && applicationUrl.Contains(":"))
                        {
                            Package.AppOptions.Address = optionDialog.ApplicationUrl.Split(':').First();
                            Package.AppOptions.Port = optionDialog.ApplicationUrl.Split(':').Last();
                        }
                        else
                        {
                            // AppInstallPath has already been set on the options object, but
                            // SaveSettingsToStorage is skipped, so the bad URL is not persisted.
                            throw new Exception("【工具】>【选项】>【应用程序地址】配置有误，请检查！");
                        }
                        
                        Package.AppOptions.SaveSettingsToStorage();
                    }
                }
            }
        }
    }
}
