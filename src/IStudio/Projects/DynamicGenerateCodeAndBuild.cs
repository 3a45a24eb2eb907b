/*
 * Generates the business-layer and web-layer MSBuild projects for a metadata project from its
 * selected metadata files, then builds the metadata, business and web projects in turn.
 * CommandExecute is the entry point. It checks the runtime library option, calls Initialize to
 * derive the module and project names, optionally runs validation, then calls GenerateBizProject
 * before GenerateWebSiteProject, and finally calls BuildAllProject and DynamicSynSolutionToFile.
 * Each generator takes a project that is already loaded, or opens it from disk, or copies it from
 * a template. It then passes every file node to GenerateFileNode, adds project or assembly
 * references and saves the project. The fields _bizMEBProject, _webMEBProject and buildItem carry
 * state between these steps, so the web step and the build depend on the business step having run
 * first.
 */
#region using
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using EnvDTE;
using EnvDTE80;

using Microsoft.Build.Evaluation;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Project;

using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Studio.Common.Utils;
using VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands;
using VALRELIO.Studio.VSExtension.Designer.MetadataProject;
using VALRELIO.Studio.VSExtension.Designer.Options;
using VALRELIO.Studio.VSExtension.Designer.ToolWindow;

using Project = Microsoft.Build.Evaluation.Project;
using ProjectItem = Microsoft.Build.Evaluation.ProjectItem;
#endregion

namespace VALRELIO.Studio.VSExtension.Designer.IStudio.Projects
{
    /// <summary>
    /// 动态生成工程代码并编译
    /// </summary>
    class DynamicGenerateCodeAndBuild : GenerateCodeCmd
    {
        #region 常量定义
        /// <summary>
        /// Matched with IndexOf anywhere in a relative path, not only at its end, so any path
        /// containing ".cs" counts as a C# file.
        /// </summary>
        private const string CSHARP_POSTFIX = ".cs";
        /// <summary>
        /// Declared for .aspx pages; no branch below tests for it.
        /// </summary>
        private const string ASPX_POSTFIX = ".aspx";
        /// <summary>
        /// Marker in generated file names for nested code files; GenerateFileNode removes it to get
        /// the name of the file the item is nested under.
        /// </summary>
        private const string CSHARP_READONLY_POSTFIX = ".Readonly";

        /// <summary>
        /// Item metadata name that GenerateFileNode sets to "Always" on resource files.
        /// </summary>
        private const string BUILDITEM_CONTENT_NAME_COPYTOOUPTDIRECTORY = "CopyToOutputDirectory";
        #endregion

        #region 属性字段
        /// <summary>
        /// MSBuild evaluation project for the business layer. GenerateBizProject assigns it, and
        /// the web reference code and BuildAllProject read it afterwards, so it must be set before
        /// either of them runs.
        /// </summary>
        private Project _bizMEBProject = null;
        /// <summary>
        /// Web-layer evaluation project. GenerateWebSiteProject assigns it, and
        /// RemoveWebInvalidNode does nothing while it is still null.
        /// </summary>
        private Project _webMEBProject = null;

        /// <summary>
        /// Holds the items returned by the most recent AddItem call. Several methods reuse it as
        /// scratch space, so its content is meaningful only right after the call that assigned it.
        /// </summary>
        private IList<ProjectItem> buildItem;

        /// <summary>
        /// Every read constructs a new object, so nothing set during one command run carries over
        /// to the next use of Instance.
        /// </summary>
        public static DynamicGenerateCodeAndBuild Instance
        {
            get { return new DynamicGenerateCodeAndBuild(); }
        }

        /// <summary>
        /// Evaluates to null when the target node's project manager is not a MetadataProjectNode;
        /// the path properties below then fail when they dereference it.
        /// </summary>
        private MetadataProjectNode MetadataProjectNode
        {
            get { return TargetNode.ProjectMgr as MetadataProjectNode; }

        }

        /// <summary>
        /// 元数据工程引用的相对路径
        /// </summary>
        private string MetadataProjectRefRelativePath
        {
            // Assumes the project lives in a folder named after its file. For example, a Url
            // ending in "\Sales\Sales.csproj" gives "..\Sales\Sales.csproj" whatever the real
            // folder name is.
            get
            {
                if (!string.IsNullOrEmpty(MetadataProjectNode.Url))
                {
                    // The result is relative to a sibling project folder, which is the form used
                    // as the Include of the ProjectReference items that IsExistBuilItem looks up.
                    return Path.Combine("..", Path.GetFileNameWithoutExtension(MetadataProjectNode.Url), Path.GetFileName(MetadataProjectNode.Url));
                }
                return "";
            }
        }

        /// <summary>
        /// 业务逻辑层工程文件路径
        /// </summary>
        private string BizProjectFilePath
        {
            // Combines the directory above the metadata project folder with the BizProject
            // variable used twice, e.g. "C:\Sln\SalesMeta" and "SalesBiz" give
            // "C:\Sln\SalesBiz\SalesBiz.csproj". It reads _variables, so it works only after
            // Initialize.
            get { return Path.Combine(Path.GetDirectoryName(MetadataProjectNode.ProjectFolder), _variables["BizProject"], _variables["BizProject"] + ".csproj"); }
        }

        /// <summary>
        /// 业务逻辑层工程引用的相对路径
        /// </summary>
        private string BizProjectRefRelativePath
        {
            get
            {
                if (!string.IsNullOrEmpty(BizProjectFilePath))
                {
                    // Continuing that example, "C:\Sln\SalesBiz\SalesBiz.csproj" becomes
                    // "..\SalesBiz\SalesBiz.csproj", which the web project uses as its
                    // ProjectReference Include.
                    return Path.Combine("..", Path.GetFileNameWithoutExtension(BizProjectFilePath), Path.GetFileName(BizProjectFilePath));
                }
                return "";
            }
        }

        /// <summary>
        /// WebSite工程文件路径
        /// </summary>
        private string WebProjectFilePath
        {
            // Same construction as the business path but from the WebProject variable, e.g.
            // "C:\Sln\SalesWeb\SalesWeb.csproj". GenerateFileNode and RemoveWebInvalidNode compare
            // against this value and strip its directory.
            get { return Path.Combine(Path.GetDirectoryName(MetadataProjectNode.ProjectFolder), _variables["WebProject"], _variables["WebProject"] + ".csproj"); }
        }
        #endregion

        #region 重载方法
        /// <summary>
        /// 自动命令状态
        /// </summary>
        /// <returns></returns>
        public override QueryStatusResult QueryCommandStatus(Common.MetadataNodeType nodeType, IntPtr pCmdText)
        {
            // Reported invisible for every node type, so the command does not show as a menu item
            // and runs only when CommandExecute is reached through a direct call.
            return QueryStatusResult.INVISIBLE;
        }
        #endregion

        #region 命令执行前初始化相关属性参数
        /// <summary>
        /// 命令执行前初始化相关属性参数
        /// </summary>
        protected override void CommandExecute()
        {
            // Checked before any option or path is read, because Initialize and every path
            // property dereference the project manager.
            if (TargetNode.ProjectMgr == null)
            {
                //文件限制性时必须要有工程节点
                throw new Exception("元数据工程不存在，生成代码失败！");
            }

            //初始化运行期路径
            _runtimeLibPaths = Package.GeneralOptions.RuntimeLibraryPath;
            // With no runtime library folder set, the user is asked on the UI thread and may be
            // taken to the options page. The method returns in both cases, so generation happens
            // only when the command is run again.
            if (string.IsNullOrEmpty(_runtimeLibPaths))
            {
                string info = "生成代码前需要设置 [运行期类库目录]，希望现在就设置吗?";
                // Invoke returns object, so the result of ConfirmYesNo is unboxed to bool here.
                bool yes = (bool)MainWindowUIThreadInvoker.Invoke(new Func<string, bool>(UIUtils.ConfirmYesNo), info);
                if (yes)
                {
                    //打开菜单
                    MainWindowUIThreadInvoker.Invoke(new Action<Type>(Package.ShowOptionPage), typeof(GeneralOptions));
                }
                // Returns before Initialize, so none of the fields below are touched in this case.
                return;
            }
            //初始化增强模式定义的变量与路径
            Initialize();
            // Both flags are fixed to true here, so each run generates both projects in the order
            // below.
            bool shouldGenBizProject = true;
            bool shouldGenWebProject = true;

            //元数据校验
            if (Package.ValidationOptions.ValidateOnGenerateCode)
            {
                /*验证是静默的，结果输出到 MessageContainer。
                 * 通过 MessageContainer 可判断验证结果中是否包含 Error*/
                HierarchyNodeExtension.ExecuteNodeCommand(TargetNode, PkgCmdIDList.cmdidValidateMetadata, true);
                // Validation runs silently and reports into the shared MessageContainer, so the
                // error count read here comes from that run. When errors exist the user can still
                // choose to continue.
                if (StudioContext.MessageContainer.ErrorCount > 0)
                {
                    bool yes = (bool)MainWindowUIThreadInvoker.Invoke(new Func<string, bool>(UIUtils.ConfirmYesNo), string.Format("元数据校验未通过，确定要生成代码？"));
                    if (!yes) { return; }
                }
            }

            // Exceptions from either generator are reported in the status bar and rethrown
            // unchanged, which also skips the build and the save that follow the try block.
            try
            {
                //得到节点所有选中的文件节点
                MetadataFileNode[] fileNodes = GetSelectedMetadatas();
                // Reset for this run; the generators set it to true when they create a project
                // from a template.
                _newCreateProject = false;

                // The business project must be generated first, because the web step reads
                // _bizMEBProject for its ProjectGuid and path.
                if (shouldGenBizProject)
                {
                    GenerateBizProject(fileNodes);
                    ShowProcessInfo("生成业务工程代码成功");
                }
                // Receives the same selected file nodes as the business step, so both layers are
                // generated from one selection.
                if (shouldGenWebProject)
                {
                    GenerateWebSiteProject(fileNodes);
                    ShowProcessInfo("生成Web工程代码成功");
                }

                // Reached only when neither generator has thrown.
                ShowProcessInfo("生成代码成功");
            }
            catch (Exception)
            {
                // Status bar message only; the rethrow keeps the original exception and stack for
                // the caller.
                Package.ShowPromptInStatusBar("生成代码失败");
                throw;
            }

            //编译元数据，业务逻辑层，WebSite工程
            this.BuildAllProject();

            //DynamicSynSolutionToFile类以进程的方式在操作文件，必须确保在改进程运行期间方可操作文件
            DynamicSynSolutionToFile.Instance.Save();
        }
        #endregion

        #region 初始化变量及生成代码预处理器
        /// <summary>
        /// Derives the module name and the three project names from the metadata project and fills
        /// the template variables that the path properties and code generators read.
        /// </summary>
        protected override void Initialize()
        {
            // Reset at the start of every initialization so a run does not inherit the flag from
            // an earlier run on the same object.
            _firstEntity = true;

            //初始化用到的一些变量和值
            _solutionItem = Package.DTE2.ToolWindows.SolutionExplorer.UIHierarchyItems.Item(1);

            // Gets the DTE automation object of the metadata project; if the cast yields null,
            // reading Name on the next line throws.
            _metaProject = TargetNode.ProjectMgr.GetAutomationObject() as EnvDTE.Project;
            _metaProjectName = _metaProject.Name;

            // The project name must end with META_POSTFIX, because the module name is obtained by
            // cutting that suffix off.
            if (!_metaProjectName.EndsWith(META_POSTFIX))
            {
                string msg = string.Format("元数据项目命名不符合规范，无法生成代码\n元数据项目名称必须以[{0}]结尾",META_POSTFIX);
                throw new Exception(msg);
            }

            // For a name "Sales" + META_POSTFIX the module is "Sales", the business project is
            // "Sales" + BIZ_POSTFIX and the web project is "Sales" + WEB_POSTFIX.
            _moduleName = _metaProjectName.Substring(0, _metaProjectName.Length - META_POSTFIX.Length);
            _bizProjectName = _moduleName + BIZ_POSTFIX;
            _webProjectName = _moduleName + WEB_POSTFIX;

            //模块中,业务逻辑层,Web界面层工程模板变量
            _variables = new Dictionary<string, string>();
            // A new dictionary is created on every Initialize, replacing any values from an
            // earlier run.
            _variables["ModuleName"] = _moduleName;
            _variables["MetaProject"] = _metaProjectName;
            // These two entries also drive BizProjectFilePath and WebProjectFilePath, so they must
            // be present before any path property is read.
            _variables["BizProject"] = _bizProjectName;
            _variables["WebProject"] = _webProjectName;

            // Fixed values for the Entity, EntityNamespace and Service keys. They are the same for
            // every module.
            _variables["Entity"] = "SampleEntity";
            _variables["EntityNamespace"] = "SampleEntityNamespace";
            _variables["Service"] = "ISampleEntityService";

            // Called after the dictionary has been filled.
            InitVmPathAndCodeGenerator();
        }

        #endregion

        #region 工程相关操作
        /// <summary>
        /// 创建工程
        /// </summary>
        /// <param name="projectType">要创建工程的类型，Biz:业务逻辑层工程；WebSite:WebSite工程</param>
        /// <param name="projectName">要创建工程的名称</param>
        private Project AddProjectByTemplate(string projectType,string projectName)
        {
            // Declared outside the try block so the loaded project can be returned after the
            // success message.
            Project project;
            try
            {
                // projectType is either "Biz" or "WebSite"; it selects the template subfolder and
                // appears in the messages.
                ShowProcessInfo("正在创建" + projectType + "工程");

                //项目模板地址
                string templateProjFolder = Path.Combine(Package.PackageFolder, "Templates\\Projects\\" + projectType);
                //工程所在目录
                DirectoryInfo directoryInfo = new DirectoryInfo(TargetNode.ProjectMgr.ProjectFolder);
                //要创建工程的所在目录（Targert.Project目录下）
                string proDesDir = Path.Combine(directoryInfo.Parent.FullName, projectName);
                // Copies Templates\Projects\<projectType> from the package folder into a new
                // folder beside the metadata project, e.g. "C:\Sln\SalesBiz" for projectName
                // "SalesBiz".
                DirectoryExtension.Copy(templateProjFolder, proDesDir, true);//copy模板工程到工程目录

                //重命名模板工程
                string oldProName = Path.Combine(proDesDir, ("Template.csproj"));
                // The template ships its project file as Template.csproj, which is renamed to the
                // project name, e.g. "SalesBiz.csproj".
                string newProName = Path.Combine(proDesDir, projectName + ".csproj");
                // An existing project file with the target name is kept, and the freshly copied
                // Template.csproj is deleted instead so it is not left in the folder.
                if (!File.Exists(newProName)) { File.Move(oldProName, newProName); }
                //若新工程已存在，则忽略，删除改名前的工程
                else if (File.Exists(oldProName)) { File.Delete(oldProName); }

                // Runs once the project file has its final name.
                ReplaceDirVariable(proDesDir);

                // Constructing an MSBuild Project from a path loads it into the global project
                // collection, so later GetLoadedProjects lookups on this path find it.
                if (!string.IsNullOrEmpty(newProName) && File.Exists(newProName))
                {
                    project = new Project(newProName);
                }
                else
                {
                    // Reached when the project file is missing after the copy and rename, e.g.
                    // when the template folder had no Template.csproj.
                    throw new Exception(string.Format(projectType + "工程创建失败"));
                }
                ShowProcessInfo(projectType + "工程创建成功");
            }
            catch (Exception)
            {
                // Status bar message only; the exception is rethrown to the caller.
                Package.ShowPromptInStatusBar(projectType + "工程创建失败");
                throw;
            }
            return project;
        }
        #endregion

        #region 生成工程代码
        /// <summary>
        /// Looks for the business project in a fixed order: already loaded, then on disk, then
        /// created from the template. This order avoids loading the same file into the global
        /// project collection twice.
        /// </summary>
        protected override void GenerateBizProject(MetadataFileNode[] fileNodes)
        {
            //若业务层有相应的工程，则直接打开（该工程已存在于内存"工程集合"中）
            if (ProjectCollection.GlobalProjectCollection.GetLoadedProjects(BizProjectFilePath).Count > 0)
            {
                // Reuses the in-memory instance, so unsaved changes made to it earlier are kept
                // and saved again below.
                _bizMEBProject = ProjectCollection.GlobalProjectCollection.GetLoadedProjects(BizProjectFilePath).FirstOrDefault();
            }
            //没有工程，则通过模板创建
            else if (!string.IsNullOrEmpty(BizProjectFilePath) && System.IO.File.Exists(BizProjectFilePath))
            {
                // The project file exists but is not loaded yet, so it is loaded from disk.
                _bizMEBProject = new Project(BizProjectFilePath);
            }
            //不同则完成项目的创建,并把创建后的工程返回
            else
            {
                // Neither case applies, so the project is created from the "Biz" template and the
                // run is marked as having created a project.
                _bizMEBProject = AddProjectByTemplate("Biz", _bizProjectName);
                _newCreateProject = true;
            }

            // The uint count feeds the status bar progress call; the loop index compares against
            // it after widening.
            uint count = (uint)fileNodes.Length;
            for (int i = 0; i < count; i++)
            {
                // For the second of five files the message reads "正在生成Biz项目 2/5: <metadata full
                // name>", because the name is argument 0 but is placed last.
                string msg = string.Format("正在生成Biz项目 {1}/{2}: {0}", fileNodes[i].MetadataFullName, i + 1, count);
                // The progress value is one-based so that the bar reaches count on the last file.
                Package.ShowProcessInStatusBar((uint)(i + 1), count, msg);

                //生成文件节点的代码文件
                this.GenerateFileNode(fileNodes[i], _bizMEBProject, this.BizProjectGenerate);
            }

            //添加模块中所有业务工程(不在此业务工程的)的引用
            AddBizProjectBizRef(_bizMEBProject);

            // Saved as UTF-8 only after all files and references have been added; an exception
            // earlier in the method leaves the file on disk unchanged.
            _bizMEBProject.Save(BizProjectFilePath, Encoding.UTF8);
            // Passing 0 and 0 with an empty text clears the progress display.
            Package.ShowProcessInStatusBar(0, 0, "");
        }

        /// <summary>
        /// 生成文件节点创建对应的类文件及将类文件引入到工程文件
        /// </summary>
        /// <param name="node"></param>
        /// <param name="project"></param>
        /// <param name="generateFunction"></param>
        private void GenerateFileNode(HierarchyNode node, Project project, GenerateNodeFunction generateFunction)
        {
            // Nodes that are not MetadataFileNode are ignored without generating anything.
            if (node is MetadataFileNode)
            {
                MetadataFileNode metadataFileNode = node as MetadataFileNode;
                // The generator writes beneath the folder that holds the .csproj and returns the
                // full paths of the files it wrote.
                string saveDir = Path.GetDirectoryName(project.FullPath);

                string[] generatedFiles = generateFunction(metadataFileNode, saveDir);
                // A null or empty result means no items are added for this node.
                if (generatedFiles == null || generatedFiles.Length == 0) { return; }

                #region 将生成的类添加到工程文件
                try
                {
                    foreach (string file in generatedFiles)
                    {
                        //业务逻辑层和WebSite工程一般文件均以csproj目录为基准，自动代码生成文件为两层，这样会导致生成到业务逻辑层和Web工程中生成的自动代码文件不处于同一文件目录下，这里统一以工程所在目的为文件追加目录以及将工程目录以外的进行删除
                        string filePath = file;
                        // Makes the path relative to the project folder. For example,
                        // "C:\Sln\SalesWeb\Pages\Order.cs" becomes "Pages\Order.cs". This relies
                        // on the generated path starting with that folder, and string Equals is
                        // ordinal, so a project path differing only in case keeps the absolute
                        // path.
                        if (project.FullPath.Equals(WebProjectFilePath))
                        {
                            filePath = filePath.Substring(Path.GetDirectoryName(WebProjectFilePath).Length).TrimStart(Path.DirectorySeparatorChar);
                        }
                        if (project.FullPath.Equals(BizProjectFilePath))
                        {
                            filePath = filePath.Substring(Path.GetDirectoryName(BizProjectFilePath).Length).TrimStart(Path.DirectorySeparatorChar);
                        }

                        // Files already included under the same path are skipped, so running the
                        // command again does not add duplicate items.
                        if (!IsExistBuilItem(project, filePath))
                        {
                            // Tested before the ".cs" branch because a name such as
                            // "OrderKey.Readonly.cs" also contains ".cs" and would otherwise be
                            // added as a plain compile item.
                            if (filePath.IndexOf(CSHARP_READONLY_POSTFIX) >= 0)
                            {
                                //添加Domain/Keys目录下的嵌套的类文件
                                buildItem = project.AddItem("Compile", filePath);
                                // For "Domain\Keys\OrderKey.Readonly.cs", DependentUpon is set to
                                // "OrderKey.cs", a bare file name, which nests the item under that
                                // file in the same folder.
                                if (buildItem.Count > 0)
                                {
                                    //上面的代码对应的元素的名称为父类的类名+“.cs”
                                    filePath = System.IO.Path.GetFileName(filePath).Replace(CSHARP_READONLY_POSTFIX, "");
                                    buildItem.First().SetMetadataValue("DependentUpon", filePath);
                                }
                            }
                            else if (filePath.IndexOf(CSHARP_POSTFIX) >= 0)
                            {
                                //添加ｃｓ类文件
                                project.AddItem("Compile", filePath);
                            }
                            else if (metadataFileNode.MetadataType == RootObjectType.Resource && filePath.IndexOf(RESOURCE_POSTFIX) >= 0)
                            {
                                //当文件为国际化资源文件时
                                buildItem = project.AddItem("None", filePath);
                                // Resource files are added as None items only when the node's
                                // metadata type is Resource. Any other file matching
                                // RESOURCE_POSTFIX falls through to the Content branch.
                                if (buildItem.Count > 0)
                                {
                                    filePath = System.IO.Path.GetFileName(filePath).Replace(CSHARP_READONLY_POSTFIX, "");
                                    // Copies the resource file to the build output on every build.
                                    buildItem.First().SetMetadataValue(BUILDITEM_CONTENT_NAME_COPYTOOUPTDIRECTORY, "Always");
                                }
                            }
                            else
                            {
                                //其他文件（非.cs文件，如国际化资源文件）
                                project.AddItem("Content", filePath);
                            }
                        }
                    }
                }
                catch
                {
                    // Shows which project failed and rethrows. Items added to the in-memory
                    // project before the failure stay there, and the caller's Save is skipped.
                    UIUtils.ShowPrompt(string.Format("生成工程【{0}】文件出错！", System.IO.Path.GetFileNameWithoutExtension(project.FullPath)));
                    throw;
                }
                #endregion
            }
        }

        /// <summary>
        /// Uses the same lookup order as the business project, then adds references and generated
        /// files to the web project and saves it.
        /// </summary>
        protected override void GenerateWebSiteProject(MetadataFileNode[] fileNodes)
        {
            //若Web层有相应的工程，则直接打开（该工程已存在于内存"工程集合"中）
            if (ProjectCollection.GlobalProjectCollection.GetLoadedProjects(WebProjectFilePath).Count > 0)
            {
                // Reuses the instance already held by the global project collection.
                _webMEBProject = ProjectCollection.GlobalProjectCollection.GetLoadedProjects(WebProjectFilePath).FirstOrDefault();
            }
            //没有工程，则通过模板创建
            else if (!string.IsNullOrEmpty(BizProjectFilePath) && System.IO.File.Exists(WebProjectFilePath))
            {
                // Opens the existing web project file from disk.
                _webMEBProject = new Project(WebProjectFilePath);
            }
            //不同则完成项目的创建,并把创建后的工程返回
            else
            {
                // Creates the web project from the "WebSite" template and marks that a project was
                // created in this run.
                _webMEBProject = AddProjectByTemplate("WebSite", _webProjectName);
                _newCreateProject = true;
            }


            #region:修改

            ShowProcessInfo("正在给WebSite项目添加引用");
            #region MetadataProject：元数据工程引用

            // Adds a ProjectReference to the metadata project unless the same relative Include is
            // already present.
            if (!string.IsNullOrEmpty(MetadataProjectRefRelativePath) && !IsExistBuilItem(_webMEBProject, MetadataProjectRefRelativePath))
            {
                buildItem = _webMEBProject.AddItem("ProjectReference", MetadataProjectRefRelativePath);
                //此方法还可以添加引用工程的其他配置节，如此次添加引用
                if (buildItem.Count > 0)
                {
                    // Format "B" writes the GUID in braces, e.g.
                    // "{00000000-0000-0000-0000-000000000000}", which is the form ProjectReference
                    // metadata carries.
                    buildItem.First().SetMetadataValue("Project", (_metaProject.Object as MetadataProjectNode).ProjectIDGuid.ToString("B"));
                    buildItem.First().SetMetadataValue("Name", _metaProject.Name);
                }
            }
            #endregion

            #region BizProject：业务层工程引用
            // Needs _bizMEBProject from GenerateBizProject, whose ProjectGuid property and file
            // name become the reference metadata.
            if (!string.IsNullOrEmpty(BizProjectRefRelativePath) && !IsExistBuilItem(_webMEBProject, BizProjectRefRelativePath))
            {
                buildItem = _webMEBProject.AddItem("ProjectReference", BizProjectRefRelativePath);
                //此方法还可以添加引用工程的其他配置节，如此次添加引用
                if (buildItem.Count > 0)
                {
                    // MSBuild returns an empty string for an undefined property, so a business
                    // project without ProjectGuid gets an empty Project metadata value.
                    var guidProjectValue = _bizMEBProject.GetPropertyValue("ProjectGuid");
                    buildItem.First().SetMetadataValue("Project", guidProjectValue);
                    buildItem.First().SetMetadataValue("Name", Path.GetFileNameWithoutExtension(_bizMEBProject.FullPath));
                }
            }
            #endregion
            #endregion

            //文件所工程所有所在目录(WebSite工程下)
            string saveDir = Path.GetDirectoryName(_webMEBProject.FullPath);
            // The uint count feeds the status bar progress call; each node is passed to
            // GenerateFileNode with the web generator.
            uint fileCount = (uint)fileNodes.Length;
            for (int i = 0; i < fileCount; i++)
            {
                MetadataFileNode node = fileNodes[i];
                string msg1 = string.Format("正在生成Web项目 {1}/{2}: {0}", node.MetadataFullName, i + 1, fileCount);
                // The progress is one-based, so the last file shows fileCount of fileCount.
                Package.ShowProcessInStatusBar((uint)(i + 1), fileCount, msg1);

                //调用WebSite代码生成器生成Web一般文件代码
                GenerateFileNode(node, _webMEBProject, this.WebProjectGenerate);

            }

            //添加模块中所有业务工程(不在此Web工程的)的引用
            AddWebProjectMetadataRefAndBizRef(_webMEBProject);

            // Saved as UTF-8 after the generated items and all references have been added.
            _webMEBProject.Save(WebProjectFilePath, Encoding.UTF8);

            // Clears the status bar progress.
            Package.ShowProcessInStatusBar(0, 0, string.Empty);
        }

        /// <summary>
        /// Removes items from the in-memory web project for the given full paths. It deletes no
        /// files and does not save the project.
        /// </summary>
        protected override void RemoveWebInvalidNode(string[] invalidNodeFullPath)
        {
            // Does nothing until GenerateWebSiteProject has assigned the web project.
            if (_webMEBProject != null)
            {
                Array.ForEach(invalidNodeFullPath, (file) =>
                {
                    // Strips the web project folder from the path to match the relative Include
                    // that GenerateFileNode stored, e.g. "C:\Sln\SalesWeb\Pages\Old.cs" gives
                    // "Pages\Old.cs".
                    string filePath = file.Substring(Path.GetDirectoryName(WebProjectFilePath).Length)
                        .TrimStart(Path.DirectorySeparatorChar);

                    if (IsExistBuilItem(_webMEBProject, filePath))
                    {
                        //移除.cs文件（文件关系节点自定义工具生成动态文件）
                        _webMEBProject.RemoveItems(_webMEBProject.GetItemsByEvaluatedInclude(filePath));
                    }

                    // This return only ends the lambda for the current path; the remaining paths
                    // are still processed.
                    return;
                });
            }
        }
        #endregion

        #region 工程引用相关操作
        /// <summary>
        /// 添加业务工程中模块内其他业务层工程的引用
        /// </summary>
        /// <param name="bizMsProject"></param>
        /// <remarks>
        /// 在增强模型解决方案允许的情况下一个模块中可有多个业务工程，这样导至业务工程可能会存在多个工程引用
        /// </remarks>
        private void AddBizProjectBizRef(Project bizMsProject)
        {
            // Leaves without error when the project or the metadata project is unavailable, so
            // GenerateBizProject goes on to save the project without these references.
            if (bizMsProject == null
                || TargetNode == null
                || TargetNode.ProjectMgr == null
                || TargetNode.ProjectMgr.Object == null)
            {
                //业务逻辑层工程编译失败 或者 元数据工程编译失败则退出添加引用过程
                return;
            }

            try
            {
                // Only a metadata project exposes the reference container read below; for any
                // other project manager nothing is added.
                if (TargetNode.ProjectMgr is MetadataProjectNode)
                {
                    MetadataProjectNode metaProject = TargetNode.ProjectMgr as MetadataProjectNode;
                    Microsoft.VisualStudio.Project.IReferenceContainer refContainer = metaProject.GetReferenceContainer();
                    if (refContainer != null)
                    {
                        // The references are copied to an array first and then handled one by one
                        // in the lambda.
                        Array.ForEach(refContainer.EnumReferences().ToArray(), (reference) =>
                        {
                            string bizName = reference.Caption;
                            // Only references whose caption ends with META_POSTFIX are treated as
                            // metadata modules; every other reference is ignored.
                            if (bizName.EndsWith(META_POSTFIX))
                            {
                                #region 在元数据工程相关的业务逻辑工程中添加元数据工程引用
                                // Maps the referenced module to its business project, e.g. "Crm" +
                                // META_POSTFIX becomes "Crm" + BIZ_POSTFIX with the path
                                // "..\CrmBiz\CrmBiz.csproj".
                                bizName = bizName.Remove(bizName.Length - META_POSTFIX.Length) + BIZ_POSTFIX;
                                string bizProjectRelavivePath = Path.Combine("..", bizName, bizName + ".csproj");
                                // Checks both the bare name, which is the Include of an assembly
                                // reference, and the relative path, which is the Include of a
                                // project reference, so that neither kind is added twice.
                                if (!IsExistBuilItem(bizMsProject, bizName) && !IsExistBuilItem(bizMsProject, bizProjectRelavivePath))
                                {
                                    //当该业务逻辑层工程在该程序中被加载则以项目引用，否则以程序集引用
                                    EnvDTE.Project tmpTargetProject = _solutionItem.FindChildProject(bizName);
                                    // When the solution contains that business project, a project
                                    // reference is added. The GUID and Name metadata are set only
                                    // if MSBuild also has the project loaded; otherwise the item
                                    // keeps just its Include.
                                    if (tmpTargetProject != null)
                                    {
                                        buildItem = bizMsProject.AddItem("ProjectReference", bizProjectRelavivePath);
                                        if (buildItem.Count > 0 && ProjectCollection.GlobalProjectCollection.GetLoadedProjects(tmpTargetProject.FullName).Count > 0)
                                        {
                                            Project tmpProject = ProjectCollection.GlobalProjectCollection.GetLoadedProjects(tmpTargetProject.FullName).FirstOrDefault();
                                            var guidProjectValue = tmpProject.GetPropertyValue("ProjectGuid");
                                            buildItem.First().SetMetadataValue("Project", guidProjectValue);
                                            buildItem.First().SetMetadataValue("Name", bizName);
                                        }
                                    }
                                    else
                                    {
                                        // Without the project in the solution, the business DLL is
                                        // looked for in the directory of the referenced metadata
                                        // file and added only if it exists.
                                        string dllFile = Path.Combine(Path.GetDirectoryName(reference.Url), bizName + ".dll");
                                        if (File.Exists(dllFile))
                                        {
                                            AddAssmblyReference(bizMsProject, dllFile);
                                        }
                                    }
                                }
                                #endregion
                            }
                        });
                    }
                }
            }
            catch
            {
                // Shows which business project failed and rethrows, so GenerateBizProject does not
                // save.
                UIUtils.ShowPrompt(string.Format("业务工程【{0}】添加相关业务工程程序集引用出错！", System.IO.Path.GetFileNameWithoutExtension(bizMsProject.FullPath)));
                throw;
            }
        }

        /// <summary>
        /// 添加Web工程中所有元数据工程和业务层工程的引用
        /// </summary>
        /// <param name="webMsProject"></param>
        /// <remarks>
        /// 在增强模型解决方案允许的情况下一个模块中可有多个业务工程，这样导至Web工程可能会存在多个工程引用
        /// </remarks>
        private void AddWebProjectMetadataRefAndBizRef(Project webMsProject)
        {
            // Leaves quietly on the same missing inputs as AddBizProjectBizRef, so the web project
            // is still saved afterwards.
            if (webMsProject == null
                || TargetNode == null
                || TargetNode.ProjectMgr == null
                || TargetNode.ProjectMgr.Object == null)
            {
                //Web工程编译失败 或者 元数据工程编译失败则退出添加引用过程
                return;
            }

            // Any exception thrown here is discarded, so the references added before it remain and
            // GenerateWebSiteProject goes on to save.
            try
            {
                if (TargetNode.ProjectMgr is MetadataProjectNode)
                {
                    MetadataProjectNode metaProject = TargetNode.ProjectMgr as MetadataProjectNode;
                    Microsoft.VisualStudio.Project.IReferenceContainer refContainer = metaProject.GetReferenceContainer();
                    if (refContainer != null)
                    {
                        // For each metadata module reference this adds the matching business
                        // project or DLL and the referenced metadata project or assembly, then
                        // makes sure this module's own metadata and business references exist.
                        Array.ForEach(refContainer.EnumReferences().ToArray(), (reference) =>
                        {
                            string bizName = reference.Caption;
                            if (bizName.EndsWith(META_POSTFIX))
                            {
                                #region 在Web工程中添加元数据工程相应的业务逻辑工程引用
                                //元数据工程引用的程序集对应的业务逻辑工程名称
                                bizName = bizName.Remove(bizName.Length - META_POSTFIX.Length) + BIZ_POSTFIX;

                                // Only the bare name is checked here; the relative path is checked
                                // below, before a project reference is added.
                                if (!IsExistBuilItem(webMsProject, bizName))
                                {
                                    //当该业务逻辑层工程在该程序中被加载则以项目引用，否则以程序集引用
                                    EnvDTE.Project tmpTargetProject = _solutionItem.FindChildProject(bizName);
                                    if (tmpTargetProject != null)
                                    {
                                        // The path is built from the project's real file name,
                                        // e.g. "C:\Sln\CrmBiz\CrmBiz.csproj" gives
                                        // "..\CrmBiz\CrmBiz.csproj".
                                        string bizProjectRelavivePath = Path.Combine("..", Path.GetFileNameWithoutExtension(tmpTargetProject.FullName), Path.GetFileName(tmpTargetProject.FullName));

                                        // Unlike the business case, no item at all is added when
                                        // the project is in the solution but not loaded in the
                                        // global project collection.
                                        if (!IsExistBuilItem(webMsProject, bizProjectRelavivePath) && ProjectCollection.GlobalProjectCollection.GetLoadedProjects(tmpTargetProject.FullName).Count > 0)
                                        {
                                            Project tmpProject = ProjectCollection.GlobalProjectCollection.GetLoadedProjects(tmpTargetProject.FullName).FirstOrDefault();
                                            string guidProjectValue = tmpProject.GetPropertyValue("ProjectGuid");
                                            AddProjectReference(webMsProject, bizProjectRelavivePath, guidProjectValue);
                                        }
                                    }
                                    else
                                    {
                                        // Uses the same DLL rule as AddBizProjectBizRef, the
                                        // business assembly located beside the referenced metadata
                                        // file.
                                        string dllFile = Path.Combine(Path.GetDirectoryName(reference.Url), bizName + ".dll");
                                        if (File.Exists(dllFile))
                                        {
                                            AddAssmblyReference(webMsProject, dllFile);
                                        }
                                    }
                                }
                                #endregion

                                #region 在Web工程中添加被引用的元数据工程引用
                                // Adds the referenced metadata module itself, looked up by its
                                // caption as a project name in the solution.
                                if (!IsExistBuilItem(webMsProject, reference.Caption))
                                {
                                    EnvDTE.Project tmpTargetProject = _solutionItem.FindChildProject(reference.Caption);
                                    if (tmpTargetProject != null)
                                    {
                                        string bizProjectRelavivePath = Path.Combine("..", Path.GetFileNameWithoutExtension(tmpTargetProject.FullName), Path.GetFileName(tmpTargetProject.FullName));
                                        if (!IsExistBuilItem(webMsProject, bizProjectRelavivePath) && ProjectCollection.GlobalProjectCollection.GetLoadedProjects(tmpTargetProject.FullName).Count > 0)
                                        {
                                            Project tmpProject = ProjectCollection.GlobalProjectCollection.GetLoadedProjects(tmpTargetProject.FullName).FirstOrDefault();
                                            var guidProjectValue = tmpProject.GetPropertyValue("ProjectGuid");
                                            AddProjectReference(webMsProject, bizProjectRelavivePath, guidProjectValue);

                                        }
                                    }
                                    else
                                    {
                                        // Without the project in the solution, the reference's Url
                                        // is used directly as the assembly file path.
                                        if (File.Exists(reference.Url))
                                        {
                                            AddAssmblyReference(webMsProject, reference.Url);
                                        }
                                    }
                                }
                                #endregion

                                #region 添加元数据工程引用
                                // Sits inside the loop, but the existence check means it is added
                                // at most once, and only if at least one reference ends with
                                // META_POSTFIX.
                                if (_metaProject != null && !IsExistBuilItem(webMsProject, MetadataProjectRefRelativePath))
                                {
                                    AddProjectReference(webMsProject, MetadataProjectRefRelativePath, (_metaProject.Object as VALRELIO.Studio.VSExtension.Designer.MetadataProject.MetadataProjectNode).ProjectIDGuid.ToString("B"));
                                }
                                #endregion

                                #region 添加业务逻辑层工程引用
                                // Adds this module's own business project with its ProjectGuid,
                                // unless it is already present by relative path.
                                if (_bizMEBProject != null && !IsExistBuilItem(webMsProject, BizProjectRefRelativePath))
                                {
                                    AddProjectReference(webMsProject, BizProjectRefRelativePath, _bizMEBProject.GetPropertyValue("ProjectGuid"));
                                }
                                #endregion
                            }
                        });
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 给项目添加程序集引用
        /// </summary>
        /// <param name="destProjct">要添加引用的项目</param>
        /// <param name="assmblyFullPath">要引用的程序集绝对路径</param>
        private void AddAssmblyReference(Project destProjct, string assmblyFullPath)
        {
            //添加元数据工程中的元数据编译出的动态库
            buildItem = destProjct.AddItem("Reference", System.IO.Path.GetFileNameWithoutExtension(assmblyFullPath));
            // The item Include is the assembly name without extension, which is what
            // IsExistBuilItem's bare-name checks compare against.
            if (buildItem.Count > 0)
            {
                buildItem.First().SetMetadataValue("Name", System.IO.Path.GetFileNameWithoutExtension(assmblyFullPath));
                buildItem.First().SetMetadataValue("AssemblyName", System.IO.Path.GetFileName(assmblyFullPath));

                // Replaces the directory above the metadata project folder with "..\". For
                // example, "C:\Sln\CrmMeta\bin\CrmBiz.dll" with base "C:\Sln" gives
                // "..\\CrmMeta\bin\CrmBiz.dll". A path outside that base stays absolute.
                string assmblyDlyAbsPath = assmblyFullPath.Replace(Path.GetDirectoryName(MetadataProjectNode.ProjectFolder), "..\\");
                buildItem.First().SetMetadataValue("HintPath", assmblyDlyAbsPath);
            }
        }

        /// <summary>
        /// 添加项目工程引用
        /// </summary>
        /// <param name="destProjct">要添加引用的工程</param>
        /// <param name="projectRelativePath">相对的工程路径</param>
        /// <param name="projectGuid">被引用工程的Guid</param>
        private void AddProjectReference(Project destProjct, string projectRelativePath, string projectGuid)
        {
            // The Include is the relative path, and Name is its file name without extension, e.g.
            // "..\CrmBiz\CrmBiz.csproj" gives "CrmBiz".
            buildItem = destProjct.AddItem("ProjectReference", projectRelativePath);
            if (buildItem.Count > 0)
            {
                // The GUID string is stored exactly as it was passed in.
                buildItem.First().SetMetadataValue("Project", projectGuid);
                buildItem.First().SetMetadataValue("Name", Path.GetFileNameWithoutExtension(projectRelativePath));
            }
        }
        #endregion

        #region  编译增强模型解决方案中的工程
        /// <summary>
        /// 编译增强模型解决方案中的工程
        /// </summary>
        private void BuildAllProject()
        {
            try
            {
                // With an empty root namespace the metadata project is built through its loaded
                // MSBuild project and then saved. If it is not loaded, that build and its message
                // are skipped.
                if (string.IsNullOrWhiteSpace(HierarchyNodeExtension.GetRootNamespace(MetadataProjectNode)))
                {
                    ICollection<Project> oldMetaMBProjColl = ProjectCollection.GlobalProjectCollection.GetLoadedProjects(_metaProject.FullName);
                    if (oldMetaMBProjColl != null && oldMetaMBProjColl.Count > 0)
                    {
                        Project oldMetaMBProj = oldMetaMBProjColl.First();
                        SetTipInfomation(MBEProjectExtension.BuildNoNameSpace(oldMetaMBProj), MetadataProjectNode.Url);
                        this.MetadataProjectNode.SaveProject();
                    }
                }
                else
                {
                    // Otherwise the metadata project is built through its DTE automation object.
                    SetTipInfomation(ProjectExtension.Build(_metaProject), MetadataProjectNode.Url);
                }
                // Build runs the default targets and returns a bool. A failed build is only
                // reported, so the web project is still built next.
                SetTipInfomation(_bizMEBProject.Build(), BizProjectFilePath);
                SetTipInfomation(_webMEBProject.Build(), WebProjectFilePath);
            }
            catch (Exception)
            {
                Package.ShowPromptInStatusBar("编译工程失败");
                // Status bar message only; the exception is rethrown.
                throw;
            }
        }

        /// <summary>
        /// Produces a message such as 工程 "C:\Sln\SalesBiz\SalesBiz.csproj" ：编译成功. and shows it
        /// through ShowProcessInfo.
        /// </summary>
        private void SetTipInfomation(bool isSuccess, string projFilePath)
        {
            string tipInfo = string.Format("工程 \"{0}\" ：{1}.", projFilePath, isSuccess ? "编译成功" : "编译失败");

            ShowProcessInfo(tipInfo);
        }

        /// <summary>
        /// 项目中是否存在相对目录为relativePath的项目项
        /// </summary>
        /// <param name="project">项目</param>
        /// <param name="relativePath">相对目录</param>
        /// <returns></returns>
        private bool IsExistBuilItem(Project project, string relativePath)
        {
            // A null project counts as not containing the item, so callers can pass an unassigned
            // project field.
            if (project != null)
            {
                // Matches items by their evaluated Include, so the relative path must be written
                // the same way it was added.
                if (project.GetItemsByEvaluatedInclude(relativePath).Count > 0)
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        #region 自动生成的Retargeting.app.config配置文件包含2个路径信息
        /// <summary>
        /// Returns an empty string when either argument is null or empty.
        /// </summary>
        private string MakeRelativePath(string fromPath, string toPath)
        {
            // the path to this file includes the file itself, which is not what we want for this calculation, so strip off the filename  
            if (string.IsNullOrEmpty(fromPath) || string.IsNullOrEmpty(toPath))
                return "";

            // Splits only on the platform's directory separator, so a path written with the other
            // separator is kept as a single part.
            string[] fromParts = fromPath.Split(Path.DirectorySeparatorChar);
            string[] toParts = toPath.Split(Path.DirectorySeparatorChar);

            if (fromParts.Length == 0 || toParts.Length == 0)
                return "";

            // these  will be the same for both paths, since it's for the same file...  
            string file = fromParts.Last();
            string lastFile = toParts.Last();

            // remove the file part of the path, so we're left with just the directory only  
            // (we should be using Path.GetDirectory, but this is simple, and it doesn't require the  
            // path to exist in order to calculate its directory).  
            List<string> fromPathParts = fromParts.ToList();
            fromPathParts.Remove(fromParts.Last());
            List<string> toPathParts = toParts.ToList();
            toPathParts.Remove(toParts.Last());

            int length = 0;

            // get the minimum number of parts in either path  
            int minLength = Math.Min(fromParts.Length, toParts.Length);
            length = 0;
            // Counts how many leading parts the two arrays have in common, stopping at the first
            // difference.
            for (; length < minLength; ++length)
            {
                if (fromParts[length] != toParts[length])
                    break;
            }

            // build up a relative path  
            string relative = "";
            // Adds one "../" for each part of fromPath after the common prefix; the output uses
            // forward slashes.
            for (int i = 0; i < fromParts.Length - length; ++i)
            {
                relative += "../";
            }
            for (; length < toParts.Length; ++length)
            {
                relative += toParts[length] + "/";
            }

            // The final part of toPath is appended after the loop above.
            relative += lastFile;

            return relative;
        }
        #endregion
        #endregion
    }
}
