/*
 * Creates a metadata project in the open solution, or reuses a loaded one at the expected path,
 * and then configures it. CreateProject stores the input and looks for an existing project; if
 * there is none, it instantiates the project template inside the named top-level solution folder.
 * It then writes the alias, the description and, for one folder, the root namespace, and adds
 * references to the listed assemblies that exist on disk. Failures are reported in a message box
 * or the status bar and produce null instead of an exception. A static helper lists the referenced
 * assembly paths of a given assembly file.
 */
namespace VALRELIO.Studio.VSExtension.Designer.IStudio.Projects
{
    using VALRELIO.Studio.Common;
    using VALRELIO.Studio.Controls.IStudio.Services;
    using VALRELIO.Studio.Extensibility;
    using VALRELIO.Studio.Extensibility.Service;
    using VALRELIO.Studio.Common.Utils;
    using System;
    using System.IO;
    using VALRELIO.Studio.VSExtension.Designer.Commands.OpenCommands;
    using VALRELIO.Studio.VSExtension.Designer.MetadataProject;
    using Microsoft.VisualStudio.Project;
    using Microsoft.VisualStudio.Shell.Interop;
    using Microsoft.VisualStudio;
    using EnvDTE80;
    using EnvDTE;
    using System.Reflection;
    using VSLangProj;
    using VALRELIO.Runtime.Metadata.Model.Packages;
    using VALRELIO.Studio.Extensibility.Service.Interfaces;
    using VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands;
    using VALRELIO.Runtime.Metadata.Model;
    using System.Xml.Serialization;

    /// <summary>
    /// These values are passed in one piece to CreateProject; SolutionFolder names the top-level
    /// solution folder that receives a newly created project.
    /// </summary>
    internal struct DynamicCreateProjectInput
    {
        /// <summary>
        /// 方案文件夹
        /// </summary>
        public string SolutionFolder { get; set; }
        /// <summary>
        /// 工程名称
        /// </summary>
        public string ProjectName { get; set; }
        /// <summary>
        /// 工程别名
        /// </summary>
        public string ProjectAlias { get; set; }
        /// <summary>
        /// 工程描述
        /// </summary>
        public string ProjectDescription { get; set; }
        /// <summary>
        /// 依赖程序集【程序集路径】
        /// </summary>
        public string[] AssemblyFilePaths { get; set; }
    }

    /// <summary>
    /// 动态创建项目
    /// </summary>
    internal class DynamicCreateProject : DynamicSolutionBase
    {
        /// <summary>
        /// CreateProject sets this at its start, and the later steps of the same call read it.
        /// </summary>
        private DynamicCreateProjectInput _input;

        /// <summary>
        /// Each access yields a new object, so the input of one creation never carries over to
        /// another.
        /// </summary>
        public static DynamicCreateProject Instance
        {
            get { return new DynamicCreateProject(); }
        }

        private string ProjectRootLocation
        {
            get
            {
                // This is the folder containing the solution file, under which project folders are
                // placed.
                return Path.GetDirectoryName(Package.DTE2.Solution.FullName);
            }
        }

        public MetadataProjectNode CreateProject(DynamicCreateProjectInput dynamicProjectParam)
        {
            try
            {
                // 创建工程
                Project project = null;
                // This must come first, because the path search and the property steps below read
                // the stored input.
                InitDynamicCreateProjectInput(dynamicProjectParam);
                ///
                /// 创建之前判断是否工程其存在
                /// 
                if (Package.DTE2.Solution != null)
                {
                    // The project file path the project factory makes is Solution dir\Name.Metadata\Name.Metadata.mdproj,
                    // for example C:\Sln\Sales.Metadata\Sales.Metadata.mdproj for the name "Sales". If a loaded project
                    // already has that path it is reused, not created again; the solution's Projects lists only its
                    // top level, so the loaded metadata projects are searched, those in solution folders too.
                    string prjFilePath = Path.Combine(ProjectRootLocation, _input.ProjectName + MetadataSolutionListener.META_POSTFIX, _input.ProjectName + MetadataSolutionListener.META_POSTFIX_WITH_EXTENSION);
                    foreach (MetadataProjectNode prjSln in Package.MetadataProjects)
                    {
                        if (prjSln.Url == prjFilePath)
                        {
                            // The found project and a newly created one are both EnvDTE projects,
                            // so they go through the same configuration code below.
                            project = prjSln.GetAutomationObject() as Project;
                        }
                    }
                }
              
                ///
                ///工程不存在时添加到方案中
                /// 
                if (project == null)
                {
                    // When the named solution folder is absent, this yields null and CreateProject
                    // returns null without an error box.
                    project = this.AddMetadataProjectByTemplate(_input.ProjectName, _input.SolutionFolder);
                }

                if (project != null)
                {
                    // The automation object's Object must be the project node; anything else ends
                    // the call with null.
                    MetadataProjectNode projectMgr = project.Object as MetadataProjectNode;
                    if (projectMgr == null)
                    {
                        return null;
                    }
                    // Only for this solution folder is the root namespace overwritten, with the
                    // namespace derived from the package information.
                    if (_input.SolutionFolder == "增强标准产品")
                    {
                        //增强标准产品的根命名空间通过设置获取
                        projectMgr.SetProjectProperty($"{GeneralPropertyPageTag.RootNamespace}", MaintainPackagesInfoCmd.GetPackageNamespace(projectMgr));
                    }

                    // The alias and description are written for reused projects as well, replacing
                    // their previous values.
                    projectMgr.SetProjectProperty($"{GeneralPropertyPageTag.ProjectAlias}", _input.ProjectAlias);
                    projectMgr.SetProjectProperty($"{GeneralPropertyPageTag.ProjectDescription}", _input.ProjectDescription);
                    if (_input.AssemblyFilePaths != null && _input.AssemblyFilePaths.Length > 0)
                    {
                        foreach (string assemblyPath in _input.AssemblyFilePaths)
                        {
                            // Paths that do not exist on disk are skipped without notice.
                            if (File.Exists(assemblyPath))
                            {
                                AddAssemblyByPath(assemblyPath, projectMgr);
                            }
                        }
                    }
                    return projectMgr;
                }
            }
            catch
            {
                // Any exception in the steps above ends in this generic error box and a null
                // result.
                UIUtils.ShowError("创建工程失败！");
            }
            return null;
        }

        private void InitDynamicCreateProjectInput(DynamicCreateProjectInput dynamicProjectParam)
        {
            this._input = dynamicProjectParam;
        }

        private Project AddMetadataProjectByTemplate(string projectName, string solutionFolderName)
        {
            Project project = null;
            try
            {

                Package.ShowPromptInStatusBar("正在创建元数据工程");
                // The template comes from the package installation folder; the project goes into a
                // folder named after it beside the solution file, for example Sales\Sales.mdproj
                // for the name Sales.
                string dirctoryPath = Path.Combine((this.ServiceProvider as DesignerPackage).PackageFolder, "Templates\\Projects\\MetadataProject");
                string templateFilePath = Path.Combine(dirctoryPath, "MetadataProject.mdproj");
                string projectFolder = Path.Combine(ProjectRootLocation, projectName);
                string projectFile = Path.Combine(projectFolder, projectName + ".mdproj");
                //查找方案
                if (Package.DTE2 == null)
                {
                    return project;
                }

                SolutionFolder solutionFolder = null;
                // Only top-level solution folders are searched; if names repeat, the last match
                // wins.
                foreach (Project item in Package.DTE2.Solution.Projects)
                {
                    if (item.IsSolutionFolderNode() && item.Name == solutionFolderName)
                    {
                        solutionFolder = item.Object as SolutionFolder;
                    }
                }
                //直接创建
                if (solutionFolder != null)
                {
                    project = solutionFolder.AddFromTemplate(templateFilePath, Path.GetDirectoryName(projectFile), Path.GetFileName(projectFile));
                    // All open documents and the solution are saved right after the project is
                    // added.
                    Package.DTE2.DTE.ExecuteCommand("File.SaveAll", "");
                }
            }
            catch (Exception)
            {
                // Errors are reported only in the status bar and yield null.
                Package.ShowPromptInStatusBar("元数据工程创建失败");
            }
            return project;
        }

        /// <summary>
        /// 添加程序集到工程中
        /// </summary>
        /// <param name="filePath">待添加的程序集路径</param>
        /// <param name="metadataProject">元数据工程节点</param>
        private void AddAssemblyByPath(string filePath, MetadataProjectNode metadataProject)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }
            if (metadataProject == null)
            {
                return;
            }
            // References are added through the container's automation object as a VSLangProj
            // References collection; without that object nothing is added.
            MetadataProjectRefContainerNode projectReferenceNode = metadataProject.GetReferenceContainer() as MetadataProjectRefContainerNode;
            if (projectReferenceNode != null && projectReferenceNode.Object != null)
            {
                try
                {
                    (projectReferenceNode.Object as VSLangProj.References).Add(filePath);
                }
                catch (Exception)
                {
                    // A failed reference only prompts with the assembly's file name; the caller's
                    // loop still goes on to the remaining assemblies.
                    UIUtils.ShowPrompt(String.Format("添加程序集【{0}】失败！", Path.GetFileNameWithoutExtension(filePath)));
                }
            }
        }

        /// <summary>
        /// 获取程序集引用的程序集文件路径集合
        /// </summary>
        /// <param name="currentAssemblyPath">当前程序集路径</param>
        /// <returns>返回 引起它引用的程序集文件路径集合</returns>
        public static string[] GetAssemblyReferencePaths(string currentAssemblyPath)
        {
            if (string.IsNullOrEmpty(currentAssemblyPath))
            {
                return null;
            }
            try
            {
                // Assembly.LoadFile loads the file into the current process; any load or lookup
                // failure is swallowed and null is returned, as for an empty path.
                Assembly currentAssembly = Assembly.LoadFile(currentAssemblyPath);
                if (null != currentAssembly)
                {
                    return AssemblyExtension.GetMetadataAssemblyInfoRefFullPaths(currentAssembly);
                }
            }
            catch
            {
            }
            return null;
        }
    }
}
