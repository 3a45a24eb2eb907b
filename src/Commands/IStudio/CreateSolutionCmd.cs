/*
 * Implements the menu command that creates a new implementation solution. It first checks the
 * configured install path and web URL, then shows a dialog. On OK it closes any open solution,
 * saving it if dirty, and creates and saves a Visual Studio solution with two solution folders. It
 * then stores the project prefix and description on that solution, builds a directory tree, and
 * copies assemblies and resources from the installed web application and install path into it.
 * Finally it refreshes the solution container service and saves through DynamicSynSolutionToFile.
 */
using System;
using System.IO;
using EnvDTE;
using EnvDTE80;
using log4net;
using Microsoft.VisualStudio.Shell.Interop;
using VALRELIO.Studio.Controls.IStudio.Wizard.NewSolution;
using VALRELIO.Studio.VSExtension.Designer.Commands.MenuCommands;
using VALRELIO.Studio.VSExtension.Designer.IStudio;
using VALRELIO.Studio.Common.Utils;
using VALRELIO.Studio.Common.Context;
using VALRELIO.Studio.VSExtension.Designer.IStudio.SlnExtender;
using VALRELIO.Studio.VSExtension.Designer.IStudio.Projects;
using VALRELIO.Studio.Controls.IStudio.Services;
using VALRELIO.Studio.Extensibility.Service;
using System.Reflection;
namespace VALRELIO.Studio.VSExtension.Designer.Commands.IStudio
{
    /// <summary>
    /// 实施方案菜单命令
    /// </summary>
    internal class CreateSolutionCmd : MenuCommandBase
    {
        /// <summary>
        /// Names of the two solution folders that CreateSolutionByParam adds to every new solution.
        /// </summary>
        public const string SOLUTION_FOLDER_MODIFY = "修改标准产品";
        public const string SOLUTION_FOLDER_NEW = "增强标准产品";

        /// <summary>
        /// CreateVSSln uses these extensions to copy the .tsln file in a solution directory to a
        /// .sln file with the same name.
        /// </summary>
        public const string IStudioSlnExtension = ".tsln";
        public const string VSSlnExtension = ".sln";

        protected override uint GetCommandID()
        {
            return PkgCmdIDList.cmdidCreateSolution;
        }

        /// <summary>
        /// MenuCommandBase.Invoke calls this and catches any exception, including the one
        /// CreateSolutionByParam throws, and shows it as an error message.
        /// </summary>
        protected override void CommandExecute()
        {
            CreateSolution();
        }

        /// <summary>
        /// 新建或者修改解决方案
        /// </summary>
        public void CreateSolution()
        {
            // ValidateEnv has already shown the reason, so the dialog is never opened while
            // configuration is missing.
            if (!ValidateEnv())
            {
                return;
            }
            using (NewTSlnDialog newSlnDialog = new NewTSlnDialog())
            {
                // Removing the handler before adding it keeps it attached once, even if it was
                // already subscribed.
                newSlnDialog.ValidateInput -= newSlnDialog_ValidateInput;
                newSlnDialog.ValidateInput += newSlnDialog_ValidateInput;
                newSlnDialog.ShowDialog();
                if (newSlnDialog.DialogResult == System.Windows.Forms.DialogResult.OK)
                {
                    var slnName = newSlnDialog.SolutionName;
                    // Each solution gets its own subdirectory named after it; for example,
                    // directory C:\Work and name Demo give C:\Work\Demo.
                    var slnFileDir = Path.Combine(newSlnDialog.SolutionDir, slnName);
                    if (Package.DTE2.Solution.IsOpen)
                    {
                        var solution = (IVsSolution)Package.GetVSService(typeof(IVsSolution));
                        if(solution != null)
                        {
                            // The open solution is closed first so that the Create call below
                            // starts from an empty solution instead of the one the user had
                            // loaded.
                            solution.CloseSolutionElement((uint)__VSSLNSAVEOPTIONS.SLNSAVEOPT_SaveIfDirty, null, 0);
                        }
                    }
                    this.CreateSolutionByParam(slnName, slnFileDir);
                    // The solution object is read again after creation so the extender writes the
                    // prefix and description onto the new solution.
                    Solution slnObj = Package.DTE2.Solution;
                    IStudioSlnExtender.SetProjPrefix(slnObj, newSlnDialog.ProjPrefixCode, newSlnDialog.ProjPrefixName);
                    IStudioSlnExtender.SetSlnDescription(slnObj, newSlnDialog.SolutionDescription);
                    this.InitTSln(slnName, slnFileDir);
                    // The solution state is saved last, after the extender settings and the
                    // directory and copy steps have run.
                    DynamicSynSolutionToFile.Instance.Save();
                }
            }
        }

        private void newSlnDialog_ValidateInput(object sender, NewTSlnDialogChangedEventArgs e)
        {
        }

        private void CreateSolutionByParam(string slnName, string slnFileDir)
        {
            try
            {
                // Create takes the directory and then the name, and SaveAs below writes the
                // solution file inside that same directory.
                Solution objSolution = Package.DTE2.Solution;
                ((Solution2)objSolution).Create(slnFileDir, slnName);

                if (objSolution != null)
                {
                    Solution2 objSolution2 = (Solution2)objSolution;
                    objSolution2.AddSolutionFolder(SOLUTION_FOLDER_MODIFY);
                    objSolution2.AddSolutionFolder(SOLUTION_FOLDER_NEW);
                }
                // The directory must exist on disk before SaveAs writes the file there.
                if (!Directory.Exists(slnFileDir))
                {
                    Directory.CreateDirectory(slnFileDir);
                }
                ((Solution2)objSolution).SaveAs(Path.Combine(slnFileDir, slnName));
            }
            catch (Exception)
            {
                // Any failure in the steps above is replaced by a new exception whose message
                // carries the two path parts, which Invoke then shows to the user.
                throw new Exception(string.Format("创建实施方案失败：\n\r{0}", Path.Combine(slnName, slnFileDir)));
            }
        }

        /// <summary>
        /// 验证环境
        /// </summary>
        private bool ValidateEnv()
        {
            // The checks run in order, and the first failure shows its message and returns false;
            // the URL address is only checked for being empty.
            if (string.IsNullOrEmpty(StudioGlobalContext.AppInstallPath))
            {
                UIUtils.ShowError("GTP安装目录不能为空，请先配置GTP安装目录才能新建解决方案.");
                return false;
            }
            if (!Directory.Exists(StudioGlobalContext.AppInstallPath))
            {
                UIUtils.ShowError("GTP安装目录无法访问，请确定GTP安装目录是否正确.");
                return false;
            }
            if (string.IsNullOrEmpty(StudioGlobalContext.AppUrl.Adress))
            {
                UIUtils.ShowError("Web应用Url不能为空，请先配置Web应用Url.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Directories are created before anything is copied, and the container service is
        /// refreshed only when StudioServiceManager returns one.
        /// </summary>
        private void InitTSln(string slnName, string slnDir)
        {
            MKTSlnOtherDir(slnName, slnDir);
            DowloadAssembly(slnName, slnDir);
            DowloadResource(slnName, slnDir);

            IStudioSlnContainerService studioSlnContainerService = StudioServiceManager.GetService<IStudioSlnContainerService>();
            if (studioSlnContainerService != null)
            {
                studioSlnContainerService.Refresh();
            }
        }

        private void CreateVSSln(string slnName, string slnDir)
        {
            string vsSlnPath = Path.Combine(slnDir, slnName + VSSlnExtension);
            string tSlnPath = Path.Combine(slnDir, slnName + IStudioSlnExtension);
            File.Copy(tSlnPath, vsSlnPath);
        }

        /// <summary>
        /// Creates Lib plus five directories whose paths InternalIStudioHelper derives from slnDir;
        /// CreateDir leaves directories that already exist untouched.
        /// </summary>
        private void MKTSlnOtherDir(string slnName, string slnDir)
        {
            string slnLibDir = Path.Combine(slnDir, "Lib");
            CreateDir(slnLibDir);

            string sysAssemblyDir = InternalIStudioHelper.GetSlnBizSysAssemblyDir(slnDir);
            CreateDir(sysAssemblyDir);

            string userAssemblyDir = InternalIStudioHelper.GetSlnBizUserAssemblyDir(slnDir);
            CreateDir(userAssemblyDir);

            string bizSysResourceDir = InternalIStudioHelper.GetSlnBizSysResourceDir(slnDir);
            CreateDir(bizSysResourceDir);

            string bizUserResourceDir = InternalIStudioHelper.GetSlnBizUserResourceDir(slnDir);
            CreateDir(bizUserResourceDir);

            string slnSysAssemblyDir = InternalIStudioHelper.GetSlnSysAssemblyDir(slnDir);
            CreateDir(slnSysAssemblyDir);
        }

        private void CreateDir(string dir)
        {
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
        }

        /// <summary>
        /// 获取程序集目录
        /// </summary>
        private void DowloadAssembly(string slnName, string slnDir)
        {
            // Three folders under the current web application install directory are mirrored into
            // the solution: Biz\Assembly\System, Biz\Assembly\User and Web\Bin.
            string webAppInstallDir = InternalIStudioHelper.GetCurrentWebAppInstallDir();
            string bizAssemblyDir = Path.Combine(webAppInstallDir, "Biz", "Assembly", "System");
            string aimBizSysAssemblyDir = InternalIStudioHelper.GetSlnBizSysAssemblyDir(slnDir);
            CopyDir(bizAssemblyDir, aimBizSysAssemblyDir);

            string bizUserAssemblyDir = Path.Combine(webAppInstallDir, "Biz", "Assembly", "User");
            string aimBizUserAssemblyDir = InternalIStudioHelper.GetSlnBizUserAssemblyDir(slnDir);
            CopyDir(bizUserAssemblyDir, aimBizUserAssemblyDir);

            string sysAssemblyDir = Path.Combine(webAppInstallDir, "Web", "Bin");
            string aimsysAssemblyDir = InternalIStudioHelper.GetSlnSysAssemblyDir(slnDir);
            CopyDir(sysAssemblyDir, aimsysAssemblyDir);

            // The copied Web\Bin directory becomes the runtime library path, both in the global
            // context and in the saved general options.
            StudioGlobalContext.RuntimeLibraryPath = aimsysAssemblyDir;
            DesignerPackage.Instance.GeneralOptions.RuntimeLibraryPath = aimsysAssemblyDir;
            DesignerPackage.Instance.GeneralOptions.SaveSettingsToStorage();

        }

        /// <summary>
        /// 获取资源目录
        /// </summary>
        private void DowloadResource(string slnName, string slnDir)
        {
            // Only the IStudioServer Resource folder is copied here, and it goes into the business
            // system resource directory.
            string appInstallPath = StudioGlobalContext.AppInstallPath;

            string resourceDir = Path.Combine(appInstallPath, "services", "IStudioServer", "Resource");
            string aimBizSysResourceDir = InternalIStudioHelper.GetSlnBizSysResourceDir(slnDir);
            CopyDir(resourceDir, aimBizSysResourceDir);
        }

        /// <summary>
        /// Copies a directory tree recursively and overwrites existing files; if the source is
        /// missing, it returns without copying and without an error.
        /// </summary>
        private void CopyDir(string srcPath, string aimPath)
        {
            if (!Directory.Exists(srcPath))
            {
                return;
            }
            // 检查目标目录是否是以目录分割字符结束如果不是则添加之  
            if (aimPath[aimPath.Length - 1] != Path.DirectorySeparatorChar)
                aimPath += Path.DirectorySeparatorChar;
            // 判断目标目录是否存在如果不存在则新建之  
            if (!Directory.Exists(aimPath))
                Directory.CreateDirectory(aimPath);

            // The returned entries include both files and subdirectories, so each one is tested
            // below to choose between recursing and copying.
            string[] fileList = Directory.GetFileSystemEntries(srcPath);

            foreach (string file in fileList)
            {
                //先当作目录处理如果存在这个目录就递归Copy该目录下面的文件  
                if (Directory.Exists(file))
                    CopyDir(file, aimPath + Path.GetFileName(file));
                //否则直接Copy文件  
                else
                    File.Copy(file, aimPath + Path.GetFileName(file), true);
            }
        }
    }
}
