/*
 * Groups the Metadata, Biz and WebSite MSBuild projects that make up one deployment. Build and
 * BuildAsync delegate to MBEProjectUtils. DeployDll first sets the application system directory
 * under the install path, then copies the Biz and Metadata assemblies into the assemblies
 * directory and filtered web binaries into Web\Bin beneath the deploy path.
 */
using VALRELIO.Studio.Extensibility.Utils;
using VALRELIO.Studio.VSExtension.Designer.MetadataProject;
using Microsoft.Build.Evaluation;
using System;
using System.IO;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.OpenCommands
{
    class DeployMBEProject
    {
        /// <summary>
        /// Biz项目
        /// </summary>

        internal Microsoft.Build.Evaluation.Project BizMBEProject
        {
            get;
            set;
        }

        /// <summary>
        /// Metadata项目
        /// </summary>
        internal Microsoft.Build.Evaluation.Project MetaMBEProject
        {
            get;
            set;
        }

        /// <summary>
        /// Web部署Biz程序集的项目
        /// </summary>
        internal Microsoft.Build.Evaluation.Project WebMBEProject
        {
            get;
            set;
        }
        /// <summary>
        /// Delegates to MBEProjectUtils, which builds Meta, Biz and Web in that order on a
        /// background worker and reports the result through the callback.
        /// </summary>
        internal void BuildAsync(Action<VALRELIO.Studio.Extensibility.ExecuteCommandResult> buildCompletedCallback = null)
        {
            MBEProjectUtils.BuildAsync(this, buildCompletedCallback);
        }
        internal void Build()
        {
            MBEProjectUtils.Build(this);
        }
        /// <summary>
        /// 执行部署动作
        /// </summary>
        internal void DeployDll(string deployPath)
        {
            // FileUtils.AppSystemDir is process-wide static state, set from the current install
            // path before any copying begins.
            FileUtils.AppSystemDir = Path.Combine(DesignerPackage.Instance.AppOptions.AppInstallPath, @"applications\valrelio-default\Biz\Assembly\System");

            // The copies run in the order Biz, Metadata, Web. A null project is skipped by each
            // helper rather than stopping the deployment.
            CopyToAssembliesDir(BizMBEProject, deployPath, "*.Biz.dll");
            CopyToAssembliesDir(MetaMBEProject, deployPath, "*.Metadata.dll");
            CopyToWebBin(WebMBEProject, deployPath);
        }

        /// <summary>
        /// The publish settings choose the source. With DeployCurrProjOnly, only the file named by
        /// the project's TargetPath is copied. Otherwise every file in the output path that matches
        /// searchPattern (for example "*.Biz.dll") is copied. The current project caption and
        /// DeployToUserDir are passed along in both cases.
        /// </summary>
        internal void CopyToAssembliesDir(Microsoft.Build.Evaluation.Project project, string destPath, string searchPattern)
        {
            if (project == null)
            {
                return;
            }
            bool deployToUserDir = DesignerPackage.Instance.StudioEnviroment.StudioConfig.PublishContext.DeployToUserDir;
            bool deployCurrProjOnly = DesignerPackage.Instance.StudioEnviroment.StudioConfig.PublishContext.DeployCurrProjOnly;
            string initNs = MetadataProjectNode.Current.Caption;
            if (deployCurrProjOnly)
            {
                FileInfo bizDllFileInfo = new FileInfo(project.GetPropertyValue("TargetPath"));
                bizDllFileInfo.CopyToAssembliesDir(destPath, initNs, deployToUserDir);
            }
            else
            {
                project.GetOutputPath().CopyToAssembliesDir(destPath, searchPattern, initNs, deployToUserDir);
            }
        }
        internal void CopyToWebBin(Microsoft.Build.Evaluation.Project project, string destPath)
        {
            if (project == null)
            {
                return;
            }
            // The filter keeps only .dll files, examining each in turn. A ".Metadata.dll" or
            // ".Biz.dll" is dropped unless IsSpecialSystemFile accepts it, and so is any file
            // IsCopySystemFile rejects for the current project caption or one named exactly
            // VALRELIO.Runtime.Installer.dll. For example, "x.pdb" is rejected by the first check.
            project.GetOutputPath().CopyDir(Path.Combine(destPath, @"Web\Bin"), file =>
            {
                if (!file.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
                if ((file.EndsWith(".Metadata.dll", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".Biz.dll", StringComparison.OrdinalIgnoreCase)) && !file.IsSpecialSystemFile())
                {//忽略带有系统名空间的程序集
                    return false;
                }
                if (!FileUtils.IsCopySystemFile(MetadataProjectNode.Current.Caption, file) || file.Equals("VALRELIO.Runtime.Installer.dll", StringComparison.OrdinalIgnoreCase))
                {//忽略构建安装包程序集及其他非本系统的程序集
                    return false;
                }
                return true;
            });
        }
    }
}
