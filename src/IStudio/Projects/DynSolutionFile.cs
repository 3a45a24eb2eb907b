/*
 * Writes a Visual Studio solution (.sln format) text file from the solution open in the DTE. Save
 * calls Initialize first, which derives the output path by swapping .tsln and .sln and fills the
 * fields that SaveSln and GetAllProjects read. SaveSln then writes one Project block for each
 * top-level solution folder and one for each MSBuild project, followed by a Global block built
 * from the SlnAndProjectSections property. GetAllProjects loads each metadata project and, only
 * when converting from .tsln, its sibling Biz and WebSite projects. ProjectSection and
 * SolutionItem hold and print the Global lines, and ProjectSessionContext is one shared flag
 * holder.
 */
namespace VALRELIO.Studio.VSExtension.Designer.IStudio.Projects
{
    using System;
    using System.Linq;
    using System.IO;
    using System.Text;
    using System.Collections.Generic;
    using System.Collections;

    using EnvDTE;
    using EnvDTE80;

    using VALRELIO.Studio.VSExtension.Designer.MetadataProject;
    using VALRELIO.Studio.Common.Utils;

    /// <summary>
    /// 由IStudio动态编译解决方案文件保存到Studio中
    /// </summary>
    internal class DynamicSynSolutionToFile : DynamicSolutionBase
    {
        #region 常量
        /// <summary>
        /// IStudio 解决方案文件扩展名
        /// </summary>
        private const string ISOLUTION_FILE_EXT = ".tsln";
        /// <summary>
        /// Studio 解决方案文件扩展名
        /// </summary>
        private const string SOLUTION_FILE_EXT  = ".sln";
        /// <summary>
        /// 生成解决方案文件的VS版本，2010 对应Format Version 11.00
        /// </summary>
        private const string SOLUTION_VERSION2010  = "11";

        /// <summary>
        /// 元数据工程文件的后缀名
        /// </summary>
        private const string META_PROJECTFILE_POSTFIX = ".mdproj";
        private const string METADATA_PROJECTFILE_POSTFIX = "Metadata.mdproj";
        /// <summary>
        /// Biz工程文件的后缀名
        /// </summary>
        private const string BIZ_PROJECTFILE_POSTFIX = "Biz.csproj";
        /// <summary>
        /// WebSite工程文件的后缀名
        /// </summary>
        private const string WEB_PROJECTFILE_POSTFIX = "WebSite.csproj";
        #endregion

        /// <summary>
        /// These four fields start unset and are filled by Initialize. SaveSln and GetAllProjects
        /// read them, so they are only meaningful after Save has run Initialize.
        /// </summary>
        private String _destDir;                    //解决方案文件目标目录
        private String _solutionName;               //解决方案名
        private String _slnFileName;                //解决方案文件名
        private bool _fromIStudiotoStudio;          //是否从IStudio转成Studio
        /// <summary>
        /// Type GUIDs written as the first field of each Project line. _metaProjectTypeGuid is used
        /// for .mdproj files, _cSharpProjectTypeGuid for every other MSBuild project and
        /// _solutionProjectTypeGuid for solution folders.
        /// </summary>
        private string _metaProjectTypeGuid = "{B4F86300-037A-42D3-9A39-3E6628BB3C46}";
        private string _cSharpProjectTypeGuid = "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}";
        private string _solutionProjectTypeGuid = "{2150E333-8FDC-42A3-9474-1A3956D46DE8}";

        #region Public properties
        /// <summary>
        /// Each read creates a new object, so state set by Initialize on one instance is not seen
        /// through a later read of Instance.
        /// </summary>
        public static DynamicSynSolutionToFile Instance
        {
            get
            {
                return new DynamicSynSolutionToFile();
            }
        }
        /// <summary>
        /// Every configuration is paired with every platform in the loops below, giving Debug|Any
        /// CPU and Release|Any CPU.
        /// </summary>
        private ICollection<string> ConfigurationNames
        {
            get
            {
                return new[] { "Debug", "Release" };
            }
        }

        private ICollection<string> PlatformNames
        {
            get
            {
                return new[] { "Any CPU" };
            }
        }

        /// <summary>
        /// Rebuilt on every read, so it queries GetAllProjects and the DTE again each time. The
        /// sections come out in this order: SolutionConfigurationPlatforms,
        /// ProjectConfigurationPlatforms, SolutionProperties, NestedProjects and, when present,
        /// ExtensibilityGlobals.
        /// </summary>
        private ProjectSection[] SlnAndProjectSections
        {
            get
            {
                List<ProjectSection> sections = new List<ProjectSection>();
                //global--SlnToPrjMapping
                ProjectSection slnAndprjMapping = new ProjectSection("SolutionConfigurationPlatforms", "preSolution");
                foreach (var config in ConfigurationNames)
                {
                    foreach (var platform in PlatformNames)
                    {
                        // Each pair maps to itself, e.g. "Debug|Any CPU = Debug|Any CPU".
                        slnAndprjMapping.Items.Add(new SolutionItem(config + "|" + platform, config + "|" + platform));
                    }
                }
                sections.Add(slnAndprjMapping);



                //SessionMapping
                {
                    ProjectSection prjMapping = new ProjectSection("ProjectConfigurationPlatforms", "postSolution");
                    // Each project gets two entries per configuration and platform pair: four with
                    // the current lists. For example, "{guid}.Debug|Any CPU.ActiveCfg = Debug|Any
                    // CPU" is followed by the matching ".Build.0" line.
                    foreach (Microsoft.Build.Evaluation.Project proj in this.GetAllProjects())
                    {
                        foreach (var config in ConfigurationNames)
                        {
                            foreach (var platform in PlatformNames)
                            {
                                prjMapping.Items.Add(new SolutionItem(proj.GetPropertyValue("ProjectGuid") + "." + config + "|" + platform + ".ActiveCfg", config + "|" + platform));
                                prjMapping.Items.Add(new SolutionItem(proj.GetPropertyValue("ProjectGuid") + "." + config + "|" + platform + ".Build.0", config + "|" + platform));
                            }
                        }
                    }
                    sections.Add(prjMapping);
                }

                // global section: SolutionProperties
                {

                    ProjectSection slnProperties = new ProjectSection("SolutionProperties", "preSolution");
                    slnProperties.Items.Add(new SolutionItem("HideSolutionNode", "FALSE"));
                    sections.Add(slnProperties);

                }

                // global section: NestedProjects
                {
                    ProjectSection nestedProjects = new ProjectSection("NestedProjects", "preSolution");
                    // Maps each project GUID to its solution folder's identifier and leaves out
                    // projects for which no folder is found. The identifier is cut from UniqueName
                    // the same way as in SaveSln's solution-folder lines, so both places hold the
                    // same value.
                    foreach (var proj in GetAllProjects())
                    {
                        string foldGuid = GetSolutionFolderGuid(proj.FullPath);
                        if (!String.IsNullOrEmpty(foldGuid))
                        {
                            nestedProjects.Items.Add(new SolutionItem(proj.GetPropertyValue("ProjectGuid"), foldGuid));
                        }
                    }
                    sections.Add(nestedProjects);
                }

                // global section: ExtensibilityGlobals
                {
                    ProjectSection extensibilityGlobals = new ProjectSection("ExtensibilityGlobals", "postSolution");
                    // The section is added only when VariableNames can be enumerated. Each value
                    // is written through an "as String" cast, so a value that is not a string
                    // becomes null.
                    IEnumerable varNames = DTE2.Solution.Globals.VariableNames as IEnumerable;
                    if (varNames != null)
                    {
                        foreach (String varName in varNames)
                        {
                            extensibilityGlobals.Items.Add(new SolutionItem(varName, DTE2.Solution.Globals[varName] as String));
                        }
                        sections.Add(extensibilityGlobals);
                    }
                    // The return sits inside this block, after the last section has been added.
                    return sections.ToArray();
                }

            }
        }

        #endregion

        /// <summary>
        /// 根据工程文件地址，生成msbuild工程文件对象
        /// </summary>
        /// <param name="projFile"></param>
        /// <returns></returns>
        internal static Microsoft.Build.Evaluation.Project CreateMsProject(string projFile)
        {
            // Reuses a project already in MSBuild's global collection whose path matches ignoring
            // case. The Project(string) constructor loads into that global collection, which does
            // not accept an equivalent second project for the same path.
            foreach (Microsoft.Build.Evaluation.Project prj in Microsoft.Build.Evaluation.ProjectCollection.GlobalProjectCollection.LoadedProjects)
            {
                if (String.Equals(projFile, prj.FullPath, StringComparison.OrdinalIgnoreCase))
                {
                    return prj;
                }
            }

            return new Microsoft.Build.Evaluation.Project(projFile);
        }
        /// <summary>
        /// 从全局工程中移除
        /// </summary>
        /// <param name="projFile"></param>
        /// <returns></returns>
        internal static void RemoveGlobalMsProject(string projFile)
        {
            foreach (Microsoft.Build.Evaluation.Project prj in Microsoft.Build.Evaluation.ProjectCollection.GlobalProjectCollection.LoadedProjects)
            {
                if (String.Equals(projFile, prj.FullPath, StringComparison.OrdinalIgnoreCase))
                {
                    // UnloadProject changes LoadedProjects, so the loop stops right after the
                    // first match instead of going on enumerating it.
                    Microsoft.Build.Evaluation.ProjectCollection.GlobalProjectCollection.UnloadProject(prj);
                    break;
                }
            }
        }

        /// <summary>
        /// Initialize must come first because SaveSln uses the paths and the conversion flag that
        /// it sets.
        /// </summary>
        public void Save()
        {
            //初始化参数
            Initialize();
            //保存解决方案文件
            SaveSln();
        }

        protected void Initialize()
        {
            //转换开始
            _destDir = Path.GetDirectoryName(DTE2.Solution.FullName);
            _solutionName = Path.GetFileNameWithoutExtension(DTE2.Solution.FullName);
            // The check is case-sensitive. For example, "Demo.tsln" gives the output "Demo.sln",
            // and an open "Demo.sln" gives "Demo.tsln". Replace acts on every occurrence in the
            // full path, not only the extension.
            _fromIStudiotoStudio = DTE2.Solution.FullName.EndsWith(ISOLUTION_FILE_EXT);
            if (_fromIStudiotoStudio)
            {
                _slnFileName = DTE2.Solution.FullName.Replace(ISOLUTION_FILE_EXT, SOLUTION_FILE_EXT);
            }
            else
            {
                _slnFileName = DTE2.Solution.FullName.Replace(SOLUTION_FILE_EXT, ISOLUTION_FILE_EXT);
            }
        }


        /// <summary>
        /// 保存解决方案文件
        /// </summary>
        private void SaveSln()
        {
            // Normally this is the solution's own directory; it is created if it is missing so
            // that the StreamWriter below can open the file.
            string slnFileDir = Path.GetDirectoryName(_slnFileName);
            if (!Directory.Exists(slnFileDir))
            {
                Directory.CreateDirectory(slnFileDir);
            }

            //解决方案与工程工程依赖关系
            var builder = new StringBuilder();
            // Solution folders write their name as both name and path. Their identifier is what
            // remains of UniqueName after its first Name.Length characters.
            foreach (Project prj in DTE2.Solution.Projects)
            {
                // Only solution folders are written here; the projects are written below.
                if (!prj.IsSolutionFolderNode())
                {
                    continue;
                }
                builder.AppendFormat("Project(\"{0}\") = \"{1}\", \"{2}\", \"{3}\"", _solutionProjectTypeGuid, prj.Name, prj.Name, prj.UniqueName.Substring(prj.Name.Length));
                builder.AppendLine();
                builder.Append("EndProject");
                builder.Append(Environment.NewLine);
            }
            foreach (Microsoft.Build.Evaluation.Project msProject in GetAllProjects())
            {
                // Cuts the solution directory off the front, e.g. "D:\Sln" and
                // "D:\Sln\A.Metadata\A.Metadata.mdproj" give "A.Metadata\A.Metadata.mdproj". This
                // relies on the project living under _destDir.
                string relativeFullPath = msProject.FullPath.Remove(0, _destDir.Length).Trim(new char[] { Path.DirectorySeparatorChar });
                // An exact, case-sensitive extension match on ".mdproj" picks the metadata type
                // GUID. The display name is the project's AssemblyName property, not its file
                // name.
                builder.AppendFormat("Project(\"{0}\") = \"{1}\", \"{2}\", \"{3}\"", Path.GetExtension(msProject.FullPath) == META_PROJECTFILE_POSTFIX ? _metaProjectTypeGuid : _cSharpProjectTypeGuid, msProject.GetPropertyValue("AssemblyName"), relativeFullPath, msProject.GetPropertyValue("ProjectGuid"));
                builder.AppendLine();
                builder.Append("EndProject");
                builder.Append(Environment.NewLine);
            }

            //解决方案自定义配置--node
            StringBuilder nodeBuilder = new StringBuilder();
            // Layout: "Global", then each section as a tab-indented "GlobalSection(Name) =
            // preSolution|postSolution" header, its items indented by two tabs and
            // "EndGlobalSection", then "EndGlobal".
            nodeBuilder.Append(@"Global");
            nodeBuilder.Append(Environment.NewLine);

            foreach (var section in SlnAndProjectSections)
            {
                nodeBuilder.Append("\tGlobalSection(");
                nodeBuilder.Append(section.Name);
                nodeBuilder.Append(") = ");
                nodeBuilder.Append(section.SectionType);
                nodeBuilder.Append(Environment.NewLine);
                section.AppendSection(nodeBuilder, "\t\t");
                nodeBuilder.Append("\tEndGlobalSection");
                nodeBuilder.Append(Environment.NewLine);
            }
            nodeBuilder.Append("EndGlobal");

            //保存文件
            using (StreamWriter sw = new StreamWriter(_slnFileName, false, Encoding.UTF8))
            {
                sw.WriteLine();
                sw.WriteLine("Microsoft Visual Studio Solution File, Format Version " + SOLUTION_VERSION2010 + ".00");
                sw.WriteLine("# Braletor TPlatform IStudio Solution File, Format Version 1.0");
                sw.Write(builder.ToString());
                sw.Write(nodeBuilder.ToString());
                sw.WriteLine();
            }
            // Runs only after the writer is disposed, so the message follows a completed write; an
            // I/O exception above skips it.
            Package.ShowPromptInStatusBar("解决方案文件保存成功");
        }


        /// <summary>
        /// 返回所有Project
        /// </summary>
        /// <returns></returns>
        private Microsoft.Build.Evaluation.Project[] GetAllProjects()
        {
            //打开Iproj工程时：此时没有打开解决方案，构造projects
            if (!DesignerPackage.Instance.DTE2.Solution.IsOpen)
            {
                // With no open solution the list is empty, so SaveSln writes no project blocks and
                // no per-project section entries.
                return new Microsoft.Build.Evaluation.Project[0];
            }

            //打开Iproj工程时：此时已打开解决方案，获取projects
            List<MetadataProjectNode> projects = DesignerPackage.Instance.MetadataProjects;

            List<Microsoft.Build.Evaluation.Project> allProjects = new List<Microsoft.Build.Evaluation.Project>();

            string baseDir = Path.GetDirectoryName(DesignerPackage.Instance.DTE2.Solution.FullName);

            foreach (MetadataProjectNode proj in projects)
            {
                // baseDir becomes the parent of the metadata project's folder, so the Biz and
                // WebSite folders are looked for as its siblings.
                baseDir = Path.GetDirectoryName(proj.ProjectFolder);

                string metadataProjFullName = Path.Combine(proj.ProjectFolder, proj.ProjectFile);
                var metadataMsProj = CreateMsProject(metadataProjFullName);
                var projName = metadataMsProj.GetPropertyValue("AssemblyName");
                // Cuts the length of ".Metadata" (nine characters) off the end of AssemblyName,
                // e.g. "Demo.Metadata" gives "Demo". The name is therefore expected to carry that
                // suffix.
                var baseProjName = projName.Substring(0, projName.Length - ".Metadata".Length);
                // For "Demo" this gives baseDir\Demo.Biz\Demo.Biz.csproj, and the next line gives
                // baseDir\Demo.WebSite\Demo.WebSite.csproj.
                string bizProjFullName = Path.Combine(baseDir, baseProjName + ".Biz", baseProjName + "." + BIZ_PROJECTFILE_POSTFIX);
                string webSiteProjFullName = Path.Combine(baseDir, baseProjName + ".WebSite", baseProjName + "." + WEB_PROJECTFILE_POSTFIX);

                // The metadata project is always listed. Biz and WebSite projects are added only
                // when converting from .tsln and their files exist.
                allProjects.Add(metadataMsProj);

                if (_fromIStudiotoStudio)
                {
                    if (File.Exists(bizProjFullName))
                        allProjects.Add(CreateMsProject(bizProjFullName));
                    if (File.Exists(webSiteProjFullName))
                        allProjects.Add(CreateMsProject(webSiteProjFullName));
                }
            }

            return allProjects.ToArray();

        }



        /// <summary>
        /// 获取projFullname对应的解决方案目录guid
        /// </summary>
        /// <param name="projFullname">cfg工程文件或代码工程文件</param>
        /// <returns></returns>
        private string GetSolutionFolderGuid(string projFullName)
        {
            #region cfs-1-找到工程对应的MetadataProjectNode

            // Maps a Biz or WebSite file name to its metadata name, e.g. "Demo.Biz.csproj" gives
            // "Demo.Metadata". Replace changes every occurrence of the suffix text in the name.
            string metadatProjectName = Path.GetFileNameWithoutExtension(projFullName);
            if (metadatProjectName.EndsWith(".Biz"))
            {
                metadatProjectName = metadatProjectName.Replace(".Biz", ".Metadata");
            }
            if (metadatProjectName.EndsWith(".WebSite"))
            {
                metadatProjectName = metadatProjectName.Replace(".WebSite", ".Metadata");
            }

            try
            {
                // Exact caption match. First throws when nothing matches, which the catch below
                // turns into a warning and a null result.
                MetadataProjectNode metadataProjectNode = Package.MetadataProjects.Where(projNode => projNode.Caption.Equals(metadatProjectName)).First();
                if (metadataProjectNode == null)
                {
                    return null;
                }
                #endregion
                #region cfs-2-找到工程对应的Folder

                Project folder = InternalIStudioHelper.GetSolutionFolder(metadataProjectNode);
                #endregion
                if (folder == null)
                {
                    return null;
                }

                // Uses the same UniqueName-minus-Name identifier that SaveSln writes for solution
                // folders.
                return folder.UniqueName.Substring(folder.Name.Length);
            }
            catch
            {
                // Any failure in the lookup or in the folder helper shows one warning and returns
                // null, so the caller leaves that project out of NestedProjects.
                var msg = "生成VisualStudio解决方案文件出错：生成解决方案文件夹GUID失败！";

                VALRELIO.Studio.Common.Utils.UIUtils.ShowWarn(msg);
            }
            return null;
        }


        /// <summary>
        /// Uses the same name mapping, node lookup and folder identifier as GetSolutionFolderGuid,
        /// with the same warning and null result on failure.
        /// </summary>
        private string GetTsslnToSlnFolderGuid(string projFullName)
        {
            #region cfs-1-找到工程对应的MetadataProjectNode

            string metadatProjectName = Path.GetFileNameWithoutExtension(projFullName);
            if (metadatProjectName.EndsWith(".Biz"))
            {
                metadatProjectName = metadatProjectName.Replace(".Biz", ".Metadata");
            }
            if (metadatProjectName.EndsWith(".WebSite"))
            {
                metadatProjectName = metadatProjectName.Replace(".WebSite", ".Metadata");
            }

            try
            {
                MetadataProjectNode metadataProjectNode = Package.MetadataProjects.Where(projNode => projNode.Caption.Equals(metadatProjectName)).First();
                if (metadataProjectNode == null)
                {
                    return null;
                }
                #endregion
                #region cfs-2-找到工程对应的Folder

                Project folder = InternalIStudioHelper.GetSolutionFolder(metadataProjectNode);
                #endregion
                if (folder == null)
                {
                    return null;
                }

                return folder.UniqueName.Substring(folder.Name.Length);
            }
            catch
            {
                var msg = "生成VisualStudio解决方案文件出错：生成解决方案文件夹GUID失败！";

                VALRELIO.Studio.Common.Utils.UIUtils.ShowWarn(msg);
            }
            return null;
        }

        /// <summary>
        /// 获取projFullname对应的解决方案目录guid
        /// </summary>
        /// <param name="projFullname">cfg工程文件或代码工程文件</param>
        /// <returns></returns>
        private string GetSlnToTsslnFolderGuid(string projFullName)
        {
            //previous structure       /.+Biz|.+WebSite
            //                              \-->Metadata-->Solution Folder-->Solution

            //after structure           Solution-->Metadata-->Solution Folder-->Biz|WebSite
            string projectFullName = projFullName;

            //此工程是传进来的是Metadata工程
            Dictionary<Project, string> slnToFolderGuidTuples = IterateCustomProjects();
            // Without any project under a solution folder there is nothing to match, so the method
            // returns null.
            if (slnToFolderGuidTuples == null || slnToFolderGuidTuples.Count == 0)
            {
                return null;
            }
            try
            {
                // When the path is not itself a key, it is treated as a Biz or WebSite project.
                // Its metadata node's Url then becomes the path to look up.
                if (!slnToFolderGuidTuples.Any(item => item.Key.FullName.Equals(projectFullName)))
                {
                    string projName = Path.GetFileNameWithoutExtension(projFullName);
                    if (projName.EndsWith(".Biz"))
                    {
                        projName = projName.Replace(".Biz", ".Metadata");
                    }
                    if (projName.EndsWith(".WebSite"))
                    {
                        projName = projName.Replace(".WebSite", ".Metadata");
                    }
                    var projNode = Package.MetadataProjects.Where(projNode_ => projNode_.Caption.Equals(projName)).First();
                    if (projNode == null)
                    {
                        return null;
                    }

                    projectFullName = projNode.Url;
                }
                if (string.IsNullOrEmpty(projectFullName))
                {
                    return null;
                }
                // First throws when no key's FullName equals the path exactly. The catch shows a
                // warning and the method returns null.
                var target = slnToFolderGuidTuples.Where(item => item.Key.FullName.Equals(projectFullName)).First();

                return target.Value;
            }
            catch
            {
                var msg = "生成VisualStudio解决方案文件出错：生成解决方案文件夹GUID失败！";

                VALRELIO.Studio.Common.Utils.UIUtils.ShowWarn(msg);
            }
            return null;
        }

        /// <summary>
        /// Only top-level solution folders are searched. Projects at the solution root are not in
        /// the result.
        /// </summary>
        private Dictionary<Project, string> IterateCustomProjects()
        {
            Dictionary<Project, string> projects = new Dictionary<Project, string>();

            foreach (Project project in DTE2.Solution.Projects)
            {
                if (project.Kind.Equals(EnvDTE.Constants.vsProjectKindSolutionItems, StringComparison.OrdinalIgnoreCase))//Visual Studio附加项目
                {
                    // Union drops identical pairs. ToDictionary would throw if one project
                    // appeared with two different folder GUIDs.
                    projects = projects.Union(IterateCustomProjects(project.ProjectItems, project.GetProjectGuid())).ToDictionary(p => p.Key, p => p.Value);
                }
            }
            return projects;
        }

        // Iterates recursively through the ProjectItems and SubProjects to find the project instnaces
        private Dictionary<Project, string> IterateCustomProjects(ProjectItems projectItems, string solutionFolderGuid)
        {
            Dictionary<Project, string> projects = new Dictionary<Project, string>();
            // Iterate through each sub ProjectItem (or folder) below the current folder
            try
            {
                // Items that are solution folders recurse with their own GUID. Items wrapping a
                // Project map to the GUID of the folder being walked.
                foreach (ProjectItem objProjectItem in projectItems)
                {
                    if (objProjectItem.Kind.Equals(EnvDTE.Constants.vsProjectKindSolutionItems, StringComparison.OrdinalIgnoreCase))
                    {
                        projects = projects.Union(IterateCustomProjects(objProjectItem.ProjectItems, (objProjectItem as Project).GetProjectGuid())).ToDictionary(p => p.Key, p => p.Value);
                    }
                    else if (objProjectItem.Object is Project)
                    {
                        // Add throws if the same project is already present. The catch then
                        // returns the pairs gathered so far.
                        projects.Add(objProjectItem.Object as Project, solutionFolderGuid);
                    }
                }
            }
            catch (Exception ex)
            {
                return projects;
            }
            return projects;
        }
    }

    #region 解决方案配置

    /// <summary>
    /// 解决方案项--section
    /// 包含解决方案项--item
    /// </summary>
    internal class ProjectSection
    {
        private string name;
        private string sectionType;

        public string Name
        {
            get { return name; }
        }

        public string SectionType
        {
            get { return sectionType; }
        }

        public List<SolutionItem> Items
        {
            get { return items; }
        }

        private List<SolutionItem> items = new List<SolutionItem>();
        public ProjectSection(string name, string sectionType)
        {
            this.name = name;
            this.sectionType = sectionType;
        }

        /// <summary>
        /// Writes the items in insertion order. The GlobalSection header and footer are written by
        /// SaveSln.
        /// </summary>
        public void AppendSection(StringBuilder sb, string indentString)
        {
            foreach (SolutionItem si in items)
            {
                si.AppendItem(sb, indentString);
            }
        }
    }

    internal class SolutionItem
    {
        private string name;
        private string location;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string Location
        {
            get { return location; }
            set { location = value; }
        }
        public SolutionItem(string name, string location)
        {
            this.name = name;
            this.location = location;
        }

        /// <summary>
        /// Writes one line such as "\t\tDebug|Any CPU = Debug|Any CPU", ending with
        /// Environment.NewLine.
        /// </summary>
        public void AppendItem(StringBuilder sb, string indentString)
        {
            sb.Append(indentString);
            sb.Append(Name);
            sb.Append(" = ");
            sb.Append(Location);
            sb.Append(Environment.NewLine);
        }
        public override string ToString()
        {
            return string.Format("[SolutionItem: location = {0}, name = {1}]", location, name);
        }
    }
    #endregion
    
    //解决方案工程会话
    class ProjectSessionContext
    {
        /// <summary>
        /// The private constructor makes Instance the only object, and the flag starts as false.
        /// </summary>
        private ProjectSessionContext()
        {
            IsIStudioProjectCreating = false;
        }

        #region Public properties
        /// <summary>
        /// IStudio创建Project
        /// </summary>
        public bool IsIStudioProjectCreating { get; set; }
        #endregion

        #region Public Fields
        internal static readonly ProjectSessionContext Instance = new ProjectSessionContext();
        #endregion


    }
}
