/*
 * Resolves the runtime and solution folder paths the designer needs, finds a metadata project's
 * place in the Visual Studio solution through DTE, and builds StudioContext copies bound to a
 * metadata engine. Runtime paths start from StudioGlobalContext.AppInstallPath, where
 * VALRELIO.config sits beside an applications folder that holds the web app, with biz.config under
 * its Biz folder. Solution paths are built under the solution directory's Lib folder, in Biz and
 * Sys branches. The context methods pair a copied context with either a project-backed engine or
 * the global engine.
 */
using EnvDTE;
using EnvDTE80;
using VALRELIO.Studio.Common.Context;
using VALRELIO.Studio.Metadata.Engine;
using System;
using System.IO;
using System.Linq;
using VALRELIO.Studio.VSExtension.Designer.MetadataProject;
using VALRELIO.Studio.VSExtension.Designer.IStudio.Engine;

namespace VALRELIO.Studio.VSExtension.Designer.IStudio
{
    /// <summary>
    /// 内部iStudio辅助类
    /// </summary>
    internal class InternalIStudioHelper
    {
        /// <summary>
        /// 解决方案内开发的"Lib"目录名称
        /// </summary>
        internal const string SlnLibName = "Lib";

        #region private const
        /// <summary>
        /// 元数据配置文件中的运行时路径属性名
        /// </summary>
        private const string AppInstallPathAttr = "installPath";
        #endregion
        #region 各目录方法
        /// <summary>
        /// 取得当前Runtime应用服务器安装路径
        /// </summary>
        public static string GetCurrentWebAppInstallDir()
        {
            // Every runtime path starts here; an install path of D:\Run gives
            // D:\Run\VALRELIO.config and so D:\Run\applications.
            string valrelioConfigFile = GetVALRELIOConfigFile();  // 主环境中的配置文件
            // The applications folder sits next to VALRELIO.config, so this throws if
            // StudioGlobalContext.AppInstallPath is null; Path.Combine never returns empty for
            // these arguments.
            string appsDir = Path.Combine(Path.GetDirectoryName(valrelioConfigFile), "applications");
            
            if (string.IsNullOrEmpty(appsDir))
            {
                return null;
            }

            // Returns the first subdirectory of applications, or null if it has none.
            // Directory.GetDirectories throws if applications itself is missing and promises no
            // order, so with several app folders the choice is not fixed.
            return Directory.GetDirectories(appsDir).FirstOrDefault();
        }

        /// <summary>
        /// 取得当前Runtime应用服务器安装路径中的biz.config配置文件
        /// </summary>
        public static string GetBizConfigFile()
        {
            
            // 得到当前Runtime应用服务器安装目录
            string currentWebAppInstallDir = GetCurrentWebAppInstallDir();

            // Passes on the null from GetCurrentWebAppInstallDir, so callers must check for null.
            if (string.IsNullOrEmpty(currentWebAppInstallDir))
            {
                return null;
            }
            // The path is only built, not checked: D:\Run\applications\Web gives
            // D:\Run\applications\Web\Biz\biz.config whether or not that file exists.
            string file = Path.Combine(currentWebAppInstallDir, "Biz","biz.config");
            return file;
        }

        public static string GetVALRELIOConfigFile()
        {
            string installPath = StudioGlobalContext.AppInstallPath;
            // Path.Combine throws when AppInstallPath is null, so the global context must be set
            // before any runtime path method is called.
            string file = Path.Combine(installPath, "VALRELIO.config");
            return file;
        }

        /// <summary>
        /// 取得当前选定解决方案Biz下Assembly->System目录
        /// 如C:\ProgramData\PowerStudio\Solutions\TestSolution\Lib\Biz\Assembly\System
        /// </summary>
        /// <param name="slnDir"></param>
        /// <returns></returns>
        public static string GetSlnBizSysAssemblyDir(string slnDir)
        {
            // This and the other Lib path builders only join segments and never touch the disk;
            // C:\Sln gives C:\Sln\Lib\Biz\Assembly\System.
            return Path.Combine(slnDir, SlnLibName, "Biz", "Assembly", "System");
        }

        /// <summary>
        /// 取得当前选定解决方案Biz下Assembly->User目录
        /// 如C:\ProgramData\PowerStudio\Solutions\TestSolution\Lib\Biz\Assembly\User
        /// </summary>
        /// <param name="slnDir"></param>
        /// <returns></returns>
        public static string GetSlnBizUserAssemblyDir(string slnDir)
        {
            return Path.Combine(slnDir, SlnLibName, "Biz", "Assembly", "User");
        }

        /// <summary>
        /// 取得当前选定解决方案Biz下Resources->System目录
        /// 如C:\ProgramData\PowerStudio\Solutions\VALRELIOWebApp\Lib\Biz\Resources\System
        /// </summary>
        /// <param name="slnDir"></param>
        /// <returns></returns>
        public static string GetSlnBizSysResourceDir(string slnDir)
        {
            return Path.Combine(slnDir, SlnLibName, "Biz", "Resources", "System");
        }

        /// <summary>
        /// 取得当前选定解决方案Biz下Resources->User目录
        /// 如C:\ProgramData\PowerStudio\Solutions\VALRELIOWebApp\Lib\Biz\Resources\User
        /// </summary>
        /// <param name="slnDir"></param>
        /// <returns></returns>
        public static string GetSlnBizUserResourceDir(string slnDir)
        {
            return Path.Combine(slnDir, SlnLibName, "Biz", "Resources", "User");
        }

        /// <summary>
        /// 取得当前选定解决方案Sys下Assembly目录
        /// 如C:\ProgramData\PowerStudio\Solutions\TestSolution\Lib\Sys\Assembly
        /// </summary>
        /// <param name="slnDir"></param>
        /// <returns></returns>
        public static string GetSlnSysAssemblyDir(string slnDir)
        {
            // The Sys branch has no System/User split, so the path ends at Assembly.
            return Path.Combine(slnDir, SlnLibName, "Sys", "Assembly");
        }

        /// <summary>
        /// 获得Vs解决方案中的解决方案目录节点
        /// </summary>
        /// <param name="projNode"></param>
        /// <returns></returns>
        public static Project GetSolutionFolder(MetadataProjectNode projNode)
        {
            Solution sln = DesignerPackage.Instance.DTE2.Solution;    // 当前解决方案
            // Only top-level projects and their direct items are scanned, so a metadata project
            // nested two folders deep is not found.
            foreach (Project vsProject in sln.Projects)
            {
                ProjectItems slnFolders = vsProject.ProjectItems;   // 解决方案文件夹
                foreach (ProjectItem item in slnFolders)
                {
                    // The node's automation object must be an EnvDTE Project, or the cast gives
                    // null and reading Name throws. The first name match wins.
                    if (item.Name == (projNode.GetAutomationObject() as Project).Name)
                    {
                        // Returns the containing top-level project, not the matched item;
                        // GetDTEProjItem scans it again to get the item.
                        return vsProject;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// 获得元数据项目在解决方案文件夹中的项
        /// </summary>
        /// <param name="projNode"></param>
        /// <returns></returns>
        public static ProjectItem GetDTEProjItem(MetadataProjectNode projNode)
        {
            Project slnFolder = GetSolutionFolder(projNode);
            if (slnFolder == null)
            {
                return null;
            }
            ProjectItems slnFolders = slnFolder.ProjectItems;
            foreach (ProjectItem item in slnFolders)
            {
                if (item.Name == (projNode.GetAutomationObject() as Project).Name)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// 取得当前选定解决方案的biz\Assembly\System下所有的Assembly
        /// 对应IDE模式下的系统AppContext下所有的Assemlby
        /// </summary>
        /// <returns></returns>
        public static string[] GetAppSystemAssemblyPaths()
        {
            // 获得当前解决方案下的所有element程序集路径
            string assemblyPath = Path.GetDirectoryName(DesignerPackage.Instance.DTE2.Solution.FullName);
            string sysDir = InternalIStudioHelper.GetSlnBizSysAssemblyDir(assemblyPath);
            // Lists only files ending in .Metadata.dll directly inside Lib\Biz\Assembly\System,
            // without subfolders; GetFiles throws if that folder is missing.
            string[] assemblyPaths = Directory.GetFiles(sysDir, "*.Metadata.dll");

            return assemblyPaths;
        }

        /// <summary>
        /// 取得当前选定解决方案的System AppContext
        /// </summary>
        /// <returns> 系统AppContext </returns>
        public static StudioContext GetAppContextWithCurrentProject(StudioContext projectContext)
        {
            StudioContext appContext = new StudioContext(projectContext);
                foreach (MetadataProjectNode project in DesignerPackage.Instance.MetadataProjects)
                {
                    // When a project shares the copied context's engine, a new engine is built on
                    // that project's storage. Later projects are then compared against this new
                    // engine, not the original one.
                    if (project.StudioContext.Engine == appContext.Engine)
                    {
                        appContext.Engine = MetadataDesigntimeEngineFactory.GetEngine(appContext.MetadataPath, new MetadataProjectNodeStorage(project));
                    }
                }

            // 获得当前解决方案下的所有element程序集路径
            string[] assemblyPaths = GetAppSystemAssemblyPaths();

            foreach (string path in assemblyPaths)
            {
                // The null check covers a context that had no engine and got no replacement.
                // File.Exists skips a listed file that was removed before it is added.
                if (appContext.Engine != null && File.Exists(path))
                {
                    appContext.Engine.AddRefAssembly(path);
                }
            }

            return appContext;
        }


        /// <summary>
        /// 取得当前运行引擎即全局引擎中的应用程序上下文
        /// </summary>
        /// <returns> 运行引擎中的应用程序上下文 </returns>
        public static StudioContext GetAppContext(StudioContext projectContext)
        {
            // Unlike GetAppContextWithCurrentProject, this uses no project storage and adds no
            // assemblies; the copy simply takes the global engine.
            StudioContext appContext = new StudioContext(projectContext);
            appContext.Engine = GetAppSysEngine();
            return appContext;
        }

        /// <summary>
        /// 取得当前全局引擎
        /// </summary>
        /// <returns> 全局元数据引擎 </returns>
        public static IMetadataDesigntimeEngine GetAppSysEngine()
        {
            return AppSysGlobalMetadataEngine.Instance;
        }


        #endregion

    }
}
