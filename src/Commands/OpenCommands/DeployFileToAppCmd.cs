using System;
using System.IO;
using VALRELIO.Studio.Extensibility;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.OpenCommands
{
    /// <summary>
    /// Deploys to the App installed on this machine (AppOptions.AppInstallPath): args[0] is the
    /// FileInfo[] of web site files chosen by the user, args[1] (bool) also deploys the built
    /// assemblies of the Metadata, Biz and WebSite projects. Web files keep their path relative
    /// to the WebSite project folder under the App's Web folder. On success the result carries
    /// the deploy folder.
    /// </summary>
    class DeployFileToAppCmd : OpenCommandBase
    {
        private const string DeployRelativePath = @"applications\valrelio-default\";

        public override string CommandName
        {
            get { return StudioOpenCmdNames.DeployFileToAppCmdName; }
        }

        public override ExecuteCommandResult Execute(params object[] args)
        {
            if (args == null || args.Length < 2 || !(args[1] is bool))
            {
                return ExecuteCommandResult.FailResult("执行命令" + this.CommandName + "时出错，参数个数错误");
            }
            FileInfo[] files = args[0] as FileInfo[] ?? new FileInfo[0];
            bool deployDll = (bool)args[1];

            string appInstallPath = Package.AppOptions.AppInstallPath;
            if (string.IsNullOrWhiteSpace(appInstallPath) || !Directory.Exists(appInstallPath))
            {
                return ExecuteCommandResult.FailResult("执行命令" + this.CommandName + "时出错，App安装路径为空或不存在");
            }
            string deployPath = Path.Combine(appInstallPath, DeployRelativePath);

            try
            {
                DeployMBEProject deployMBEProject = MBEProjectUtils.FindDeployProjects();
                if (deployDll)
                {
                    deployMBEProject.DeployDll(deployPath);
                    Package.WriteLineOutput("已部署程序集", false);
                }

                string webSitePath = deployMBEProject.WebMBEProject == null
                    ? null
                    : Path.GetDirectoryName(deployMBEProject.WebMBEProject.FullPath);
                foreach (FileInfo file in files)
                {
                    string relativePath = file.Name;
                    if (!string.IsNullOrEmpty(webSitePath)
                        && file.FullName.StartsWith(webSitePath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                    {
                        relativePath = file.FullName.Substring(webSitePath.Length + 1);
                    }
                    string destFile = Path.Combine(deployPath, "Web", relativePath);
                    Directory.CreateDirectory(Path.GetDirectoryName(destFile));
                    file.CopyTo(destFile, true);
                    Package.WriteLineOutput(string.Format("已部署文件：[{0}]", destFile), false);
                }
                return ExecuteCommandResult.SuccessResult(deployPath);
            }
            catch (Exception ex)
            {
                return ExecuteCommandResult.FailResult(ex.ToString());
            }
        }
    }
}
