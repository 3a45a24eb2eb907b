/*
 * Moves compiled metadata and business assemblies, plus resource files, into each web project
 * after a build, and keeps metadata projects in order as they open and close. On build begin it
 * records each web project, meaning a name ending in ".WebSite", with its output path in
 * _projectFullNameAndOutputPath. On build done it reads that map, works out a destination under
 * the web project from Web.config, moves the matching files there, and then clears the map. This
 * means the two build handlers must run in that order. The solution-event overrides handle three
 * cases: adding default references and the packages object when a metadata project opens, deleting
 * an empty folder when a project closes, and reverting the runtime library path when the solution
 * closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALRELIO.Studio.Extensibility.Service;
using Microsoft.VisualStudio.Project;
using Microsoft.VisualStudio.Shell.Interop;
using System.IO;
using System.Xml;
using MetadataProjectNode = VALRELIO.Studio.VSExtension.Designer.MetadataProject.MetadataProjectNode;
using VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands;
using VALRELIO.Studio.Controls.Utils;

using VALRELIO.Runtime.Metadata.Model.Packages;
using VALRELIO.Runtime.Metadata.Model;
using MetadataFileNode = VALRELIO.Studio.VSExtension.Designer.MetadataProject.MetadataFileNode;
using VALRELIO.Runtime.Metadata.Engine;
using VALRELIO.Studio.Metadata.Engine;
using System.Reflection;
using VALRELIO.Studio.Common.Context;
using VALRELIO.Studio.Common.Utils;
using EnvDTE;
using EnvDTE80;

namespace VALRELIO.Studio.VSExtension.Designer
{
    /// <summary>
    /// 构造工程的事件处理程序
    /// </summary>
    public class MetadataSolutionListener : SolutionListener
    {
        public const string META_POSTFIX = ".Metadata";
        private const string BIZ_POSTFIX = ".Biz";
        /// <summary>
        /// In solution scope this suffix is compared case-sensitively against the project file
        /// name. In the other scopes it is compared case-insensitively against the project Name.
        /// </summary>
        private const string WEB_POSTFIX = ".WebSite";
        private const string RESOURCE_OUTPATH = "Resources";
        /// <summary>
        /// Both destination sub-paths sit under the web project directory plus the root folder. For
        /// example, C:\Sln\Shop.WebSite with root "Workspace" gives
        /// C:\Sln\Shop.WebSite\Workspace\Biz\Assembly\System.
        /// </summary>
        private const string COPY_ASSIMBLY_SUB_DESTPATH = @"Biz\Assembly\System";
        private const string COPY_RESOURCE_SUB_DESTPATH = @"Biz\Resource\System";
        private const string COPY_DEFAULT_ROOTPATH = "Workspace";
        private const string WEBCONFIG_FILENAME = "Web.config";
        public const string META_POSTFIX_WITH_EXTENSION = ".Metadata.mdproj";

        private DTE _dte;
        /// <summary>
        /// The BuildEvents object is held in a field because DTE event handlers stop firing once
        /// their events object is garbage collected.
        /// </summary>
        private BuildEvents _buildEvents;

        /// <summary>
        /// Maps each web project's full file path to its output path. The map is rebuilt by
        /// OnBuildBegin, read by OnBuildDone, and then set back to null.
        /// </summary>
        private Dictionary<string, string> _projectFullNameAndOutputPath;

        public MetadataSolutionListener(IServiceProvider serviceProviderParameter)
            : base(serviceProviderParameter)
        {
            _dte = serviceProviderParameter.GetService(typeof(DTE)) as DTE;
            _buildEvents = _dte.Events.BuildEvents;
            // The handlers are attached in the constructor, so they fire on every build while this
            // instance lives.
            _buildEvents.OnBuildBegin += buildEvents_OnBuildBegin;
            _buildEvents.OnBuildDone += buildEvents_OnBuildDone;
        }

        #region Event Handling

        internal void buildEvents_OnBuildBegin(vsBuildScope Scope, vsBuildAction Action)
        {
            try
            {
                // A new map is made for every build, so no entries carry over from an earlier
                // build. Dictionary.Add throws on a duplicate path, and the outer catch would then
                // stop collecting the remaining projects.
                _projectFullNameAndOutputPath = new Dictionary<string, string>();
                if (Scope == vsBuildScope.vsBuildScopeSolution)
                {
                    // A solution build looks at every top-level project in the solution.
                    EnvDTE.Projects projs = (ServiceProvider as DesignerPackage).DTE2.Solution.Projects;
                    foreach (EnvDTE.Project project in projs)
                    {
                        if (project != null)
                        {
                            try
                            {
                                // Any exception from reading FullName, or an empty name, skips
                                // that project rather than ending the scan.
                                if (string.IsNullOrEmpty(project.FullName))
                                    continue;
                            }
                            catch (Exception)
                            {
                                continue;
                            }

                            // For example, "Shop.WebSite.csproj" gives "Shop.WebSite", which
                            // matches. "shop.website.csproj" does not match, because EndsWith here
                            // is case-sensitive.
                            if (Path.GetFileNameWithoutExtension(project.FullName).EndsWith(WEB_POSTFIX))
                            {
                                _projectFullNameAndOutputPath.Add(project.FullName, project.GetOutputPath());
                            }
                        }
                    }
                }
                else
                {
                    // For other scopes, only the projects selected in Solution Explorer are
                    // checked. An empty selection leaves the map empty, so OnBuildDone then does
                    // nothing.
                    Array projs = (Array)_dte.ActiveSolutionProjects;
                    if (projs.Length == 0)
                    {
                        return;
                    }
                    for (int i = 0; i < projs.Length; i++)
                    {
                        EnvDTE.Project project = (EnvDTE.Project)projs.GetValue(i);
                        // This branch also requires project.Object to be non-null, and it matches
                        // on the lower-cased Name.
                        if (project != null && project.Object != null && project.Name.ToLower().EndsWith(WEB_POSTFIX.ToLower()))
                        {
                            try
                            {
                                if (string.IsNullOrEmpty(project.FullName))
                                    continue;
                            }
                            catch (Exception)
                            {
                                continue;
                            }

                            _projectFullNameAndOutputPath.Add(project.FullName, project.GetOutputPath());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Entries added before the failure stay in the map and are still processed when
                // the build is done.
                UIUtils.ShowError("编译Web工程拷贝文件失败: " + "\n" + ex.Message);
            }
        }

        /// <summary>
        /// Scope and Action are not checked. Files are moved after any build action that was
        /// recorded at OnBuildBegin.
        /// </summary>
        internal void buildEvents_OnBuildDone(vsBuildScope Scope, vsBuildAction Action)
        {
            if (_projectFullNameAndOutputPath == null || _projectFullNameAndOutputPath.Count == 0)
            {
                return;
            }
            try
            {
                foreach (var ppath in _projectFullNameAndOutputPath)
                {
                    // Entries with no path or no output path are skipped on their own, so the
                    // other projects are still handled.
                    if (string.IsNullOrEmpty(ppath.Key) || string.IsNullOrEmpty(ppath.Value))
                    {
                        continue;
                    }
                    var webDir = Path.GetDirectoryName(ppath.Key);

                    // Copy Assembly
                    string sourceDir = ppath.Value;

                    var webConfigFile = Path.Combine(webDir, WEBCONFIG_FILENAME);

                    // Uses the appSettings "root" value from the web project's Web.config. If that
                    // file, node or value is missing, the fallback folder is used instead.
                    var rootDir = GetRootDir(webConfigFile);
                    if (string.IsNullOrEmpty(rootDir))
                    {
                        rootDir = MetadataSolutionListener.COPY_DEFAULT_ROOTPATH;
                    }

                    // Path.Combine drops webDir if rootDir is absolute. For example, a root of
                    // "D:\Data" gives D:\Data\Biz\Assembly\System.
                    string destDir = Path.Combine(webDir, rootDir, MetadataSolutionListener.COPY_ASSIMBLY_SUB_DESTPATH);
                    // GetFileList returns null for a missing directory. MoveFiles treats null as
                    // having nothing to move.
                    var assList = GetFileList(sourceDir);
                    MoveFiles(assList, destDir);

                    // Copy Resource
                    var resourceDir = Path.Combine(webDir, sourceDir, RESOURCE_OUTPATH);
                    // Resources come from the "Resources" folder of the output path. A relative
                    // output path is resolved against the web project directory, and an absolute
                    // one is used as it stands.
                    var resourceDestDir = Path.Combine(webDir, rootDir, MetadataSolutionListener.COPY_RESOURCE_SUB_DESTPATH);
                    var resourceList = GetFileList(resourceDir, false);
                    MoveFiles(resourceList, resourceDestDir);
                }
            }
            catch (Exception ex)
            {
                UIUtils.ShowError("编译Web工程拷贝文件失败: " + "\n" + ex.Message);
            }
            // The map is cleared even after an error. A later OnBuildDone that has no matching
            // begin returns at once.
            _projectFullNameAndOutputPath = null;
        }
        /// <summary>
        /// 移动文件
        /// </summary>
        /// <param name="fileList">文件的绝对路径集</param>
        /// <param name="destDir">目的路径</param>
        /// <returns></returns>
        internal bool MoveFiles(IEnumerable<string> fileList, string destDir)
        {
            // Returns false on null or empty input without touching the output pane or the
            // destination.
            if (null == fileList || fileList.Count() == 0)
                return false;

            OutputWindowPane owPane = DesignerPackage.Instance.GetOutputWindow(false, "移动文件");
            foreach (var file in fileList)
            {
                // The destination folder is created only once there is at least one file to move.
                if (!Directory.Exists(destDir))
                    Directory.CreateDirectory(destDir);

                // Only the file name is kept, so files from different folders with the same name
                // land on the same target.
                string destFilePath = Path.Combine(destDir, Path.GetFileName(file));
                // File.Move fails when the target already exists, so any existing copy is deleted
                // first. If the delete fails, the failure is logged and the file is skipped,
                // leaving the source where it was.
                if (File.Exists(destFilePath))
                {
                    //直接Move文件，重复的文件不能成功
                    try
                    {
                        File.Delete(destFilePath);
                    }
                    catch (Exception)
                    {
                        string sss = string.Format("移动文件失败，目标位置的文件被占用，无法删除\n源文件:{0}\n目标文件:{1}\n", file, destFilePath);
                        owPane.OutputString(sss);
                        continue;
                    }
                }

                try
                {
                    // After a successful move the file is no longer in the build output directory.
                    File.Move(file, destFilePath);
                    string sss1 = string.Format("移动文件成功\n源文件:{0}\n目标文件:{1}\n", file, destFilePath);
                    owPane.OutputString(sss1);
                }
                catch (Exception)
                {
                    string sss = string.Format("移动文件失败\n源文件:{0}\n目标文件:{1}\n", file, destFilePath);
                    owPane.OutputString(sss);
                }
            }
            DesignerPackage.Instance.GetOutputWindow(false, "生成");

            // Returns true whenever the list was non-empty, even if some moves failed. Each
            // failure is reported only in the output pane.
            return true;
        }

        /// <summary>
        /// 获取某目录下的门户或者资源文件
        /// </summary>
        /// <param name="sourceDir"></param>
        /// <param name="isAssembly">门户;true/资源</param>
        /// <returns></returns>
        internal IEnumerable<string> GetFileList(string sourceDir, bool isAssembly = true)
        {
            // Returns null, not an empty list, when the directory is missing. Callers must accept
            // either.
            if (!Directory.Exists(sourceDir))
                return null;
            #region VALRELIONet
            List<string> list = new List<string>();

            try
            {
                if (isAssembly)
                {
                    // Top level only. "Shop.Metadata.dll" and "Shop.Biz.dll" are taken; the exact
                    // names in SystemFiles are excluded (case-sensitive), so
                    // "VALRELIO.Runtime.Metadata.dll" stays.
                    list.AddRange(Directory.EnumerateFiles(sourceDir, "*" + META_POSTFIX + ".dll", SearchOption.TopDirectoryOnly).Where(fileName => !SystemFiles.Contains(Path.GetFileName(fileName))));
                    list.AddRange(Directory.EnumerateFiles(sourceDir, "*" + BIZ_POSTFIX + ".dll", SearchOption.TopDirectoryOnly).Where(fileName => !SystemFiles.Contains(Path.GetFileName(fileName))));

                }
                else
                {
                    // Resources are every .resx file at the top level only, with no exclusions.
                    list.AddRange(Directory.EnumerateFiles(sourceDir, "*.resx", SearchOption.TopDirectoryOnly));
                }
                return list;
            }
            catch
            {
                // Any enumeration error gives null, so the caller moves nothing for that folder.
                return null;
            }
            #endregion
        }

        /// <summary>
        /// Returns the value attribute of the first appSettings add element whose key is exactly
        /// "root". It returns null for a missing file, bad XML, no such node, or a node without a
        /// value attribute, because that NullReferenceException is also caught.
        /// </summary>
        internal string GetRootDir(string filePath)
        {
            #region VALRELIONet
            try
            {
                if (!File.Exists(filePath))
                    return null;

                XmlDocument doc = new XmlDocument();
                // With no resolver, loading does not fetch external DTDs or entities that the file
                // refers to.
                doc.XmlResolver = null;
                doc.Load(filePath);
                if (null == doc)
                    return null;
                // The double slashes match add elements at any depth below any appSettings
                // element, not only direct children.
                XmlNode node = doc.SelectSingleNode("//appSettings//add[@key='root']");
                if (null == node)
                    return null;
                return node.Attributes["value"].Value;
            }
            catch
            {
                return null;
            }
            #endregion
        }

        #endregion

        /// <summary>
        /// A new array is built on every read, and GetFileList reads it once per candidate file.
        /// Names are matched exactly, including case.
        /// </summary>
        private string[] SystemFiles
        {
            get
            {
                #region VALRELIONet
                return new string[] { "VALRELIO.Runtime.Metadata.dll",
                                        "VALRELIO.Runtime.Biz.dll",
                                        "VALRELIO.BI.Metadata.dll"};
                #endregion
            }
        }

        /// <summary>
        /// The closing hierarchy is ignored. Every open metadata project is checked for an empty
        /// folder whenever any project closes. An exception from RemoveMetadataForlder leaves this
        /// method without returning 0.
        /// </summary>
        public override int OnBeforeCloseProject(IVsHierarchy hierarchy, int removed)
        {
            #region VALRELIONet
            foreach (MetadataProjectNode projNode in DesignerPackage.Instance.MetadataProjects)
            {
                RemoveMetadataForlder(projNode);
            }

            return 0;
            #endregion
        }

        /// <summary>
        /// Two runtime metadata assemblies, resolved against the current runtime library path each
        /// time this is read.
        /// </summary>
        private string[] DefaultAddAssemblyReference
        {
            get
            {
                return new string[] { Path.Combine(StudioGlobalContext.RuntimeLibraryPath, "VALRELIO.AppFrame.Metadata.dll"),
                                    Path.Combine(StudioGlobalContext.RuntimeLibraryPath, "VALRELIO.Org.Metadata.dll")};
            }
        }

        /// <summary>
        /// For a metadata project, default references are added only when the project is newly
        /// created. The packages object is synced on every open that finds the project.
        /// </summary>
        public override int OnAfterOpenProject(IVsHierarchy hierarchy, int added)
        {
            #region VALRELIONet
            if (hierarchy.IsMetadataProjectNode())
            {
                MetadataProjectNode metadata = this.FindMetadataProject(hierarchy);
                if (null != metadata && metadata.IsNewCreate)
                {
                    AddDefaultAssemblyReference(metadata);
                }
                if (null != metadata)
                    SynMetadataPackages(metadata);

                //引用工程打开，需要把引用添加到树的根结点
                if (added == 1)//引用工程
                {
                    // added is 1 when the project joins an already open solution rather than
                    // loading with it. In that case the solution-wide metadata tree is refreshed.
                    VALRELIO.Studio.VSExtension.Designer.Commands.MenuCommands.RefreshSlnMetadatasCmd refreshSlnCmd = new VALRELIO.Studio.VSExtension.Designer.Commands.MenuCommands.RefreshSlnMetadatasCmd();
                    refreshSlnCmd.Invoke();
                }
            }
            // The base implementation shown returns E_NOTIMPL, so that is the value returned here.
            return base.OnAfterOpenProject(hierarchy, added);
            #endregion
        }

        public override int OnBeforeCloseSolution(object pUnkReserved)
        {
            VALRELIO.Studio.Controls.IStudio.Services.IStudioSlnContainerService sln = StudioServiceManager.GetService<VALRELIO.Studio.Controls.IStudio.Services.IStudioSlnContainerService>();
            // The library path is reverted before the base call, which returns E_NOTIMPL.
            sln.RevertRuntimeLibraryPath();
            return base.OnBeforeCloseSolution(pUnkReserved);
        }

        /// <summary>
        /// 移除项目文件夹中空文件夹
        /// </summary>
        /// <param name="projNode"></param>
        private void RemoveMetadataForlder(MetadataProjectNode projNode)
        {
            #region VALRELIONet

            // Everything from the last '.' onward is removed from the project directory path. For
            // example, C:\Sln\Shop.Metadata becomes C:\Sln\Shop, and that folder is deleted when
            // it holds no files directly.
            if (projNode != null && projNode.BuildProject != null)
            {
                string dirPath = projNode.BuildProject.DirectoryPath;
                string desDir = dirPath;
                if (dirPath.Contains('.'))
                    desDir = dirPath.Remove(dirPath.LastIndexOf('.'));
                if (Directory.Exists(desDir))
                {
                    // Only top-level files are counted. A non-recursive Directory.Delete still
                    // throws if subfolders remain.
                    int fileCount = Directory.GetFiles(desDir).Count();
                    if (fileCount == 0)
                    {
                        Directory.Delete(desDir);
                    }
                }
            }
            #endregion
        }


        /// <summary>
        /// 创建Packages.xml
        /// </summary>
        /// <param name="metadataProjectNode"></param>
        /// <returns></returns>
        private bool CreateMetadataPackages(VALRELIO.Studio.VSExtension.Designer.MetadataProject.MetadataProjectNode metadataProjectNode)
        {
            #region VALRELIONet
            //创建包元数据
            PackagesInfo info = new PackagesInfo();
            info.Name = "Packages";
            info.SysVersion = "1.0.0.0";
            // The namespace and root-namespace entries come from the project, so they match what
            // SynMetadataPackages later checks for.
            info.Namespace = MaintainPackagesInfoCmd.GetPackageNamespace(metadataProjectNode);
            MaintainPackagesInfoCmd.AddRootNamespace(info, metadataProjectNode);
            // Returns true only when a new packages object was added to both the engine and the
            // project tree. A missing engine or an existing object returns false, and the caller
            // then throws.
            IMetadataDesigntimeEngine engine = metadataProjectNode.StudioContext.Engine;
            if (null != engine)
            {
                //以免重复
                if (!engine.HasObject(info.FullName))
                {
                    engine.AddObject(info);
                    HierarchyNodeExtension.AddMetadataObject(metadataProjectNode, info, null);
                    return true;
                }
            }
            return false;
            #endregion
        }

        /// <summary>
        /// 保持更改顶级命名空间时包文件的同步
        /// </summary>
        /// <param name="metadata"></param>
        private void SynMetadataPackages(MetadataProjectNode metadata)
        {
            #region VALRELIONet
            //优化加载速度，包的根结点null表示没有创建过或者没有包节点则创建Packages.xml并添加命名空间
            string pkgFullName = MaintainPackagesInfoCmd.GetPackageFullName(metadata);
            // No node with this full name means the packages file was never created for the
            // project.
            MetadataFileNode packageFileNode = metadata.FindNodeByFullName(pkgFullName);
            if (packageFileNode == null)
            {
                if (!CreateMetadataPackages(metadata))
                {
                    // This exception is not caught here, so it propagates out of
                    // OnAfterOpenProject.
                    throw new Exception(string.Format("工程:{0} 在创建包文件时出错，请检查！", metadata.Caption));
                }
            }
            else
            {
                //反序列化元数据对象
                IRootMetadataObject rootMetadataObject = metadata.StudioContext.Engine.TryGetObject(packageFileNode.MetadataFullName);
                if (null != rootMetadataObject && rootMetadataObject is PackagesInfo)
                {
                    IPackagesInfo packagesInfo = rootMetadataObject as IPackagesInfo;
                    // An empty MultilangualFields collection is taken to mean the root namespace
                    // is missing. It is added and saved once; later opens skip this step.
                    if (packagesInfo.MultilangualFields.Count == 0)
                    {
                        MaintainPackagesInfoCmd.AddRootNamespace(packagesInfo, metadata);
                        metadata.StudioContext.Engine.SaveObject(rootMetadataObject);
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Returns the open metadata project whose Url equals the hierarchy's project path. It
        /// returns null when there is no match, when the hierarchy is not a metadata project, or on
        /// any exception.
        /// </summary>
        private MetadataProjectNode FindMetadataProject(IVsHierarchy hierarchy)
        {
            #region VALRELIONet
            try
            {
                if (!hierarchy.IsMetadataProjectNode())
                {
                    return null;
                }
                foreach (MetadataProjectNode proj in DesignerPackage.Instance.MetadataProjects)
                {
                    var fullName = hierarchy.GetMetadataProjectFullName();
                    if (string.IsNullOrEmpty(fullName))
                        continue;
                    if (proj.Url == fullName)
                    {
                        return proj;
                    }
                }
            }
            catch
            {
                return null;
            }
            return null;
            #endregion
        }

        private string[] GetDefaultAssemblyFullPath(string[] defaultAssemblyFullPath)
        {
            #region VALRELIONet
            List<String> assemblyList = new List<string>();
            foreach (var afullPath in defaultAssemblyFullPath)
            {
                // Assembly.LoadFile loads each file into the current process and throws if the
                // file is missing. The exception is not caught here.
                Assembly assembly = Assembly.LoadFile(afullPath);
                if (null != assembly)
                {
                    assemblyList.AddRange(assembly.GetCurrentAndRefAssemblyFullPath());
                }
            }
            // Each assembly contributes its own path and its references. Distinct removes paths
            // shared between the two.
            return assemblyList.Distinct().ToArray();
            #endregion
        }

        private void AddDefaultAssemblyReference(MetadataProjectNode metadata)
        {
            #region VALRELIONet
            bool isExist = false;
            // The expanded list is used only for the caption check below. The references actually
            // added are just the two default paths.
            var snaps = GetDefaultAssemblyFullPath(DefaultAddAssemblyReference);
            if (null != snaps && snaps.Length > 0)
            {
                foreach (var snap in snaps)
                {
                    // A project whose caption equals one of these assembly names, ignoring case
                    // (for example "VALRELIO.Org.Metadata"), gets no default references.
                    if (string.Compare(metadata.Caption, Path.GetFileNameWithoutExtension(snap), true) == 0)
                    {
                        isExist = true;
                    }
                }
            }
            //如果在引用列表里面存在，停止默认添加引用dll
            if (!isExist)
            {
                // Skipped when the project is itself one of those assemblies or their references,
                // so it never references itself.
                metadata.AddAssemblyReferences(DefaultAddAssemblyReference);
            }
            #endregion
        }
    }
}
