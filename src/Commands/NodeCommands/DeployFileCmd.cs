/*
 * Node command that deploys files from the website folder paired with a metadata project to the
 * configured application. CommandExecute first checks the install path. It then derives the
 * website folder from the project folder, offering code generation when that folder is missing.
 * Next it shows a file-selection dialog. With rebuild chosen, it validates metadata and starts an
 * asynchronous build whose BuildCompleted callback continues the work; otherwise it deploys at
 * once. The dialog results are kept in fields so DeployFiles can read them later from the
 * callback.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Microsoft.VisualStudio.Project;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using VALRELIO.Studio.VSExtension.Designer.Commands.OpenCommands;
using VALRELIO.Studio.VSExtension.Designer.ToolWindow;
using VALRELIO.Studio.VSExtension.Designer.MetadataProject;
using VALRELIO.Studio.Common.Utils;
using VALRELIO.Studio.Common;
using VALRELIO.Studio.Extensibility;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands
{
    /// <summary>
    /// 部署文件到服务器命令
    /// </summary>
    internal class DeployFileCmd : NodeCommandBase
    {
        private const string DeployRelativePath = @"applications\valrelio-default\";
        /// <summary>
        /// Set from the dialog in CommandExecute and read by DeployFiles, which may run later from
        /// the build callback.
        /// </summary>
        private DeployMBEProject _deployMBEProject;
        private FileInfo[] _selectedFiles;
        private bool _deployDll;
        private string _depolyUrl;

        protected override uint GetCommandID()
        {
            return PkgCmdIDList.cmdidDeployFile;
        }

        /// <summary>
        /// Any node type other than project, package, virtual folder and fake node is supported and
        /// enabled, so newly added node types are enabled by default.
        /// </summary>
        public override QueryStatusResult QueryCommandStatus(MetadataNodeType nodeType, IntPtr pCmdText)
        {
            // 只有元数据文件节点才可见
            return nodeType != MetadataNodeType.Project && nodeType != MetadataNodeType.Package
                && nodeType != MetadataNodeType.MetadataVirtualFolder && nodeType != MetadataNodeType.FakeNode ?
                QueryStatusResult.SUPPORTED | QueryStatusResult.ENABLED : QueryStatusResult.INVISIBLE;
        }

        protected override void CommandExecute()
        {
            try
            {
                if (!VerifyEnvironment())
                    return;

                Package.ShowPromptInStatusBar("开始部署...");
                Package.WriteLineOutput("开始部署...", true);
                _depolyUrl = string.Format("http://{0}:{1}", Package.AppOptions.Address, Package.AppOptions.Port);
                Package.WriteLineOutput(string.Format("部署地址：[{0}]", _depolyUrl), false);

                var depolyPath = Path.Combine(Package.AppOptions.AppInstallPath, DeployRelativePath);
                Package.WriteLineOutput(string.Format("部署目录：[{0}]" + Environment.NewLine, depolyPath), false);

                // Case-insensitive search for the last ".Metadata". Removing from there and
                // appending .WebSite turns C:\Src\Sales.Metadata\ into C:\Src\Sales.WebSite. If
                // ".Metadata" is absent, Remove(-1) throws, and the outer catch reports a failed
                // deploy.
                int lastIndex = TargetNode.ProjectMgr.ProjectFolder.LastIndexOf(".Metadata", StringComparison.OrdinalIgnoreCase);
                string siteFolderPath = TargetNode.ProjectMgr.ProjectFolder.Remove(lastIndex) + ".WebSite";
                if (!Directory.Exists(siteFolderPath))
                {
                    if (UIUtils.ConfirmYesNo("在文件系统中没有找到合适的WebSite项目文件夹，是否需要重新生成代码？"))
                    {
                        // After generation runs, execution continues to the dialog without
                        // rechecking that the folder now exists.
                        HierarchyNodeExtension.ExecuteNodeCommand(TargetNode, PkgCmdIDList.cmdidGenerateCode, true);
                    }
                    else
                    {
                        Package.WriteLineOutput("部署期间发生错误，在文件系统中没有找到合适的WebSite项目文件夹", false);
                        return;
                    }
                }

                
                using (var selectFilesDialog = new DeployFileDialog(siteFolderPath, TargetNode.ProjectMgr.GetRootNamespace()))
                {
                    selectFilesDialog.Text = "部署向导";
                    if (selectFilesDialog.ShowDialog() == DialogResult.OK)
                    {
                        _selectedFiles = selectFilesDialog.SelectedFiles;
                        _deployMBEProject = MBEProjectUtils.FindDeployProjects();
                        _deployDll = selectFilesDialog.RebuildProject;
                        if (selectFilesDialog.RebuildProject)
                        {
                            Package.ShowPromptInStatusBar("正在校验元数据工程...");
                            HierarchyNodeExtension.ExecuteNodeCommand(TargetNode, PkgCmdIDList.cmdidValidateMetadata, true);
                            // Validation errors stop the deploy, unless the general options carry
                            // the named advanced command that lets it continue.
                            if (StudioContext.MessageContainer.ErrorCount != 0 && !Package.GeneralOptions.HasAdvanceCommand("ValidateSuck"))
                            {
                                Package.ShowPromptInStatusBar("部署期间发生错误，元数据校验失败");
                                UIUtils.ShowPrompt("部署期间发生错误，元数据校验失败");
                                return;
                            }

                            // The deploy continues in BuildCompleted, and only if the build
                            // succeeds.
                            _deployMBEProject.BuildAsync(BuildCompleted);
                        }
                        else
                        {
                            DeployFiles();
                        }

                    }
                    else
                    {
                        Package.WriteLineOutput("用户取消了部署文件" + Environment.NewLine, false);
                    }
                }
            }
            catch (Exception e)
            {
                Package.ShowPromptInStatusBar("部署失败");
                UIUtils.ShowPrompt("部署文件失败，详细信息：" + e);
            }
        }

        /// <summary>
        /// On failure, shows a prompt and opens the external options page so the install path can
        /// be set.
        /// </summary>
        private bool VerifyEnvironment()
        {
            if (string.IsNullOrWhiteSpace(Package.AppOptions.AppInstallPath))
            {
                UIUtils.ShowPrompt("无法部署：App安装路径为空。");
                OpenCommandCenter.Execute(StudioOpenCmdNames.ShowOptionPageCmdName, StudioOptionType.ExternalOption);
                return false;
            }
            if (!Directory.Exists(Package.AppOptions.AppInstallPath))
            {
                UIUtils.ShowPrompt("无法部署：App安装路径不存在或无法访问。");
                OpenCommandCenter.Execute(StudioOpenCmdNames.ShowOptionPageCmdName, StudioOptionType.ExternalOption);
                return false;
            }
            return true;
        }

        private void BuildCompleted(VALRELIO.Studio.Extensibility.ExecuteCommandResult result)
        {
            if (result.Success)
            {
                DeployFiles();
            }
            else
            {
                UIUtils.ShowPrompt("部署文件失败，详细信息：" + result.ErrorMessage);
            }
        }

        private void DeployFiles()
        {
            try
            {
                // Without a rebuild, an empty selection ends silently. With a rebuild, the deploy
                // proceeds even with no files so the built output can still go out.
                if (!_deployDll)
                {
                    if (_selectedFiles == null || _selectedFiles.Length == 0)
                        return;
                }


                // Times only the deploy call; 1.234 seconds is printed as 1.23.
                var stopwatch = new Stopwatch();
                stopwatch.Start();
                OpenCommandCenter.Execute(StudioOpenCmdNames.DeployFileToAppCmdName, _selectedFiles, _deployDll);
                stopwatch.Stop();
                Package.WriteLineOutput(string.Format("部署文件完成，用时 [{0:F2}] 秒" + Environment.NewLine, stopwatch.Elapsed.TotalSeconds), false);
                Package.ShowPromptInStatusBar("部署完成");
                UIUtils.ShowPrompt("部署文件完成，详细信息请查看输出窗口。");
            }
            catch (Exception e)
            {
                Package.ShowPromptInStatusBar("部署失败");
                Package.WriteLineOutput("部署文件失败，详细信息：" + e + Environment.NewLine, false);
                UIUtils.ShowPrompt("部署文件失败，详细信息请查看输出窗口。");
            }
        }
    }
}
