/*
 * Turns the metadata nodes a user selects into source code inside sibling Biz, WebSite and Test
 * projects of a metadata project, creating any of those projects from a template when it is
 * missing. CommandExecute reads the command parameter into the regenerate and publish flags and
 * requires a runtime library path. It calls Initialize to derive the project names and template
 * variables from the metadata project's name, may show a dialog and run validation, and collects
 * the selected metadata file nodes. Each node goes through GenerateFileNode with a per-project
 * dispatcher, BizProjectGenerate or WebProjectGenerate, whose returned paths are added to that
 * project. Instance fields carry names, project objects and first-entity values between these
 * steps, so Initialize must run first; static fields keep template-path state and the last
 * validation answer across executions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualBasic.FileIO;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Project;
using VSLangProj80;
using VSLangProj;
using Microsoft.VisualStudio.OLE.Interop;
using Process = System.Diagnostics.Process;
using Thread = System.Threading.Thread;
using Uri = System.Uri;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Studio.Common;
using VALRELIO.Studio.Common.Utils;
using VALRELIO.Studio.Controls;
using VALRELIO.Studio.Controls.Common;
using VALRELIO.Studio.VSExtension.Designer.MetadataProject;
using VALRELIO.Studio.Common.Context;
using VALRELIO.Studio.Controls.Editor.Page;
using VALRELIO.Studio.VSExtension.Designer.Commands.MenuCommands;
using VALRELIO.Studio.Common.Utils;
using VALRELIO.Runtime.Metadata.Model.BizComponent;
using VALRELIO.Runtime.Metadata.Model.Entity;
using VALRELIO.Runtime.Metadata.Model.Enums;
using VALRELIO.Runtime.Metadata.Model.NamedSql;
using VALRELIO.Runtime.Metadata.Model.Resource;
using VALRELIO.Runtime.Metadata.Model.Service;
using VALRELIO.Runtime.Metadata.Model.UI;
using VALRELIO.Studio.VSExtension.Designer.Options;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Project;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using ShellConstants = Microsoft.VisualStudio.Shell.Interop.Constants;
using VALRELIO.Runtime.Metadata.CodeGen;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.Metadata.Model.Entity;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands
{
    /// <summary>
    /// Node command behind the generate-code menu entry. Its per-run state lives in instance fields
    /// that CommandExecute and Initialize reset, and subclasses can override the virtual steps:
    /// Initialize, the Biz and WebSite stages, invalid-node removal and message output.
    /// </summary>
    internal class GenerateCodeCmd : NodeCommandBase
    {
        #region 常量
        /// <summary>
        /// A metadata project's name must end with this suffix, and Initialize strips it to get the
        /// module name. For example, "Sales.Metadata" gives module "Sales" and the projects
        /// "Sales.Biz", "Sales.WebSite" and "Sales.Test".
        /// </summary>
        internal const string META_POSTFIX = ".Metadata";
        internal const string BIZ_POSTFIX = ".Biz";
        internal const string WEB_POSTFIX = ".WebSite";
        internal const string TEST_POSTFIX = ".Test";
        /// <summary>
        /// Compared against generated file paths in GenerateFileNode. A .resx file added to a
        /// project whose name ends with BIZ_POSTFIX has two item properties set right after it is
        /// added.
        /// </summary>
        internal const string RESOURCE_POSTFIX = ".resx";
        #endregion

        #region 字段

        /// <summary>
        /// Generators are fetched again from CodeGeneratorFactory on every Initialize. Each one
        /// offers a method that lists the files it would produce, used for the timestamp checks,
        /// and a method that writes them; both return file paths.
        /// </summary>
        protected IEntityCodeGenerator _entityGenerator;
        protected IEnumCodeGenerator _enumGenerator;
        protected IPageCodeGenerator _pageGenerator;
        protected IServiceCodeGenerator _serviceGenerator;
        protected INamedSqlCodeGenerator _namedsqlGenerator;
        protected IClientResourceGenerator _clientResourceGenerator;
        protected IServerResourceGenerator _serverResourceGenerator;
        protected IPocoCodeGenerator _pocoCodeGenerator;

	    /// <summary>
	    /// Placeholder values keyed by name; ReplaceFileVariable substitutes "$Key$" with the
	    /// value. Initialize seeds sample entity values, and BizProjectGenerate overwrites them
	    /// with the first concrete persistent entity it meets. The Biz project is created from its
	    /// template before any node is processed, so only later template copies (WebSite, Test) can
	    /// receive the real entity values.
	    /// </summary>
	    protected Dictionary<string, string> _variables;
	    /// <summary>
	    /// Static, so it lives for the whole process. Once it is set, the layout template paths are
	    /// not registered with CodeGeneratorFactory again. It is only set on a call where
	    /// StudioContext.ResourcePaths is non-empty.
	    /// </summary>
	    protected static bool _isVmLoaded = false;

        /// <summary>
        /// First top-level Solution Explorer item; every lookup of a project by name starts from
        /// here.
        /// </summary>
        protected UIHierarchyItem _solutionItem = null;
        /// <summary>
        /// Read from the general options on each execution; an empty value ends the command before
        /// Initialize runs.
        /// </summary>
        protected string _runtimeLibPaths;

        /// <summary>
        /// 本次批量添加代码是否有新创建项目
        /// </summary>
        protected bool _newCreateProject = false;

        /// <summary>
        /// 批量操作中遇到的第一个实体，用与创建WebSite项目初始页面的基础实体
        /// </summary>
        protected bool _firstEntity;

        /// <summary>
        /// Metadata project name without META_POSTFIX; set by Initialize.
        /// </summary>
        protected string _moduleName;
        /// <summary>
        /// Automation object of the metadata project that owns the target node. Newly created
        /// WebSite and Test projects reference it.
        /// </summary>
        protected Project _metaProject;
        protected string _metaProjectName;
        /// <summary>
        /// Found or created by GenerateBizProject. The WebSite and Test stages add a reference to
        /// it, so the Biz stage has to run before them.
        /// </summary>
        Project _bizProject;
        protected string _bizProjectName;
        Project _webProject;
        protected string _webProjectName;
        Project _testProject;
        string _testProjectName;
        /// <summary>
        /// Static, so it survives between executions. It is reset to Yes at the start of a
        /// single-node, multi-node or programmatic execution. While it is YesToAll, validation is
        /// skipped for the rest of a batch; IngoreAll makes later nodes of the batch return without
        /// generating.
        /// </summary>
        private static ConfirmResult _confirmResult = ConfirmResult.Yes;
        /// <summary>
        /// 当前是否处于重新生成状态，此状态特点：无论文件是否发生修改，都要进行重新生成
        /// </summary>
        bool _isRegenerateState = false;
        /// <summary>
        /// 当前是否处于发布状态
        /// </summary>
        bool _isPublishState = false;

        #endregion

        /// <summary>
        /// Command identifier this handler is registered under.
        /// </summary>
        protected override uint GetCommandID()
        {
            return PkgCmdIDList.cmdidGenerateCode;
        }

        /// <summary>
        /// The command is shown and enabled only in the Designer environment and only for the node
        /// types listed below; every other type hides it.
        /// </summary>
        public override QueryStatusResult QueryCommandStatus(MetadataNodeType nodeType, IntPtr pCmdText)
        {
            if (Package.CurrentEnv != StudioEnv.Designer)
                return QueryStatusResult.INVISIBLE;
            switch (nodeType)
            {
                case MetadataNodeType.MetadataProject:
                case MetadataNodeType.MetadataFolder:
                case MetadataNodeType.MetadataFile:
                case MetadataNodeType.Entity:
                case MetadataNodeType.EntityVO:
                case MetadataNodeType.Enum:
                case MetadataNodeType.Page:
                case MetadataNodeType.Service:
                case MetadataNodeType.NamedSql:
                case MetadataNodeType.UIHandler:
                case MetadataNodeType.Resource:
                case MetadataNodeType.BinClassFile:
                    return QueryStatusResult.SUPPORTED | QueryStatusResult.ENABLED;
                default:
                    return QueryStatusResult.INVISIBLE;
            }
        }

        #region 根据选择生成代码

        /// <summary>
        /// Runs the whole generation for TargetNode: options check, Initialize, save, choice of
        /// stages, optional validation, and then the Biz, WebSite and Test stages in that order.
        /// </summary>
        protected override void CommandExecute()
        {
            // Both flags are cleared on every run. Only a GenerateCodeParam parameter sets one of
            // them; any other parameter, such as the ProgressDialog that ShowProcessInfo writes
            // to, leaves both false.
            _isRegenerateState = false;
            _isPublishState = false;
            if (CommandParam != null && CommandParam is GenerateCodeParam)
            {
                switch ((GenerateCodeParam)CommandParam)
                {
                    case GenerateCodeParam.ForPulish:
                        _isPublishState = true;
                        break;
                    case GenerateCodeParam.ForRegenerate:
                        _isRegenerateState = true;
                        break;
                }
            }

            // An empty path stops the command. The user may be sent to the options page, but
            // generation does not continue after setting it.
            _runtimeLibPaths = Package.GeneralOptions.RuntimeLibraryPath;
            if (string.IsNullOrEmpty(_runtimeLibPaths))
            {
                var msg = "生成代码前需要设置 [运行期类库目录]，希望现在就设置吗?";
                if (UIUtils.ConfirmYesNo(msg))
                    Package.ShowOptionPage(typeof(GeneralOptions));
                return;
            }

            // Initialize throws when the metadata project name lacks META_POSTFIX, so nothing is
            // saved or generated in that case.
            Initialize();

            TargetNode.ProjectMgr.SaveProject();

            // Biz generation always runs. The WebSite and Test stages add references to the
            // _bizProject it fills in.
            bool isGenerateBiz = true;
            bool isGenerateConsleTest = TargetNode.GetGenerateConsoleTest();
            bool isGenerateWebSite = TargetNode.GetGenerateWebSite();

            // Publishing forces WebSite generation and skips the dialog. Otherwise, when the node
            // asks for a prompt, the dialog's choices replace both node settings, and any result
            // other than OK ends the command.
            if (_isPublishState)
                isGenerateWebSite = true;
            else if (TargetNode.GetShowGeneratePrompt())
            {
                using (var form = new GenerateCodeDialog(TargetNode))
                {
                    if (form.ShowDialog() == DialogResult.OK)
                    {
                        isGenerateConsleTest = form.GenerateConsoleTest;
                        isGenerateWebSite = form.GenerateWebSite;
                    }
                    else
                        return;
                }
            }

            #region 执行校验

            // Validation runs only when the validation options request it before generating code.
            if (Package.ValidationOptions.ValidateOnGenerateCode)
            {
                //如果是批量执行，先校验，如果校验过了，则不再掉IncludeValidate命令重复项目
                if (NodeCommandCenter.State == CommandCenterState.ExecutingOnSingleNode ||
                    NodeCommandCenter.State == CommandCenterState.StartExecuteOnMultiNodes ||
                    NodeCommandCenter.State == CommandCenterState.ExecutingProgrammatically)
                    _confirmResult = ConfirmResult.Yes;

                // After YesToAll within a batch, the remaining nodes skip validation entirely.
                if (_confirmResult != ConfirmResult.YesToAll)
                {
                    // Runs the validate command on the target node and reads the result from the
                    // shared message container's error count.
                    TargetNode.ExecuteNodeCommand(PkgCmdIDList.cmdidValidateMetadata, true);
                    if (StudioContext.MessageContainer.ErrorCount > 0)
                    {
                        // Without the advanced command "ValidateSuck" in the general options, any
                        // validation error stops generation. With it, the user may choose to go
                        // on.
                        if (!Package.GeneralOptions.HasAdvanceCommand("ValidateSuck"))
                        {
                            var msg = "元数据校验未通过，不允许生成代码";
                            UIUtils.ShowError(msg);
                            return;
                        }
                        if (_confirmResult == ConfirmResult.IngoreAll)
                            return;

                        // The answer is stored in the static field, so a YesToAll or IngoreAll
                        // choice applies to the following nodes of the same batch.
                        _confirmResult = UIUtils.ConfirmYesNo(string.Format("元数据校验未通过，确定要生成代码？"),
                                                              false);
                        if (_confirmResult == ConfirmResult.IngoreAll || _confirmResult == ConfirmResult.No)
                            return;
                    }
                }
            }

            #endregion

            // The stages run in order. A failure reports a message and rethrows, leaving whatever
            // earlier stages already wrote and added in place.
            try
            {
                var fileNodes = GetSelectedMetadatas();

                _newCreateProject = false;

                if (isGenerateBiz)
                    GenerateBizProject(fileNodes);
                if (isGenerateWebSite)
                    GenerateWebSiteProject(fileNodes);
                if (isGenerateConsleTest)
                    GenerateTestProject();
                ShowProcessInfo("生成代码成功");
            }
            catch (Exception ex)
            {
                ShowProcessInfo("生成代码失败");
                throw;
            }

            //为了避免生成代码后，项目前头图标全都标记成save未保存状态，关闭工程
            if (_newCreateProject)
                CollapseToProjectCmd.Execute();
        }

        /// <summary>
        /// Derives every name used later from the metadata project. It must run before any stage,
        /// because the stages depend on _solutionItem, _metaProject, the project names, _variables
        /// and the generators.
        /// </summary>
        protected virtual void Initialize()
        {
            _firstEntity = true;
            // DTE collections are 1-based, so Item(1) is the first top-level node of Solution
            // Explorer.
            _solutionItem = Package.DTE2.ToolWindows.SolutionExplorer.UIHierarchyItems.Item(1);
            _metaProject = TargetNode.ProjectMgr.GetAutomationObject() as EnvDTE.Project;
            _metaProjectName = _metaProject.Name;

            // An exception here leaves the remaining fields from the previous run untouched.
            if (!_metaProjectName.EndsWith(META_POSTFIX))
            {
                string msg = string.Format("元数据项目命名不符合规范，无法生成代码\n元数据项目名称必须以[{0}]结尾", META_POSTFIX);
                throw new Exception(msg);
            }

            // "Sales.Metadata" (14 characters) minus ".Metadata" (9) leaves the first 5
            // characters, "Sales".
            _moduleName = _metaProjectName.Substring(0, _metaProjectName.Length - META_POSTFIX.Length);
            _bizProjectName = _moduleName + BIZ_POSTFIX;
            _webProjectName = _moduleName + WEB_POSTFIX;
            _testProjectName = _moduleName + TEST_POSTFIX;

            // A new dictionary on each run, so first-entity values from an earlier run do not leak
            // into this one.
            _variables = new Dictionary<string, string>();
            _variables["ModuleName"] = _moduleName;
            _variables["MetaProject"] = _metaProjectName;
            _variables["BizProject"] = _bizProjectName;
            _variables["WebProject"] = _webProjectName;
            _variables["TestProject"] = _testProjectName;
            _variables["Entity"] = "SampleEntity";
            _variables["EntityNamespace"] = "SampleEntityNamespace";
            _variables["Service"] = "ISampleEntityService";

            InitVmPathAndCodeGenerator();
        }

        /// <summary>
        /// Registers the user and system layout template folders once per process, then fetches all
        /// generators from the factory for the current engine. The page generator also receives
        /// both resource paths and the names of the supported cultures.
        /// </summary>
        protected void InitVmPathAndCodeGenerator()
        {
            if (!_isVmLoaded && StudioContext.ResourcePaths.Count > 0)
            {
                // The system resource folder is added before the user resource folder.
                var path = StudioContext.SysResourcePath + "\\Templates\\Page\\Layout\\Vm";
                CodeGeneratorFactory.AddVmPath(path);
                path = StudioContext.UserResourcePath + "\\Templates\\Page\\Layout\\Vm";
                CodeGeneratorFactory.AddVmPath(path);
                _isVmLoaded = true;
            }

            _entityGenerator = CodeGeneratorFactory.GetEntityGenerator(StudioContext.Engine);
            _enumGenerator = CodeGeneratorFactory.GetEnumGenerator(StudioContext.Engine);
            // Culture names only, for example "en-US", are passed to the page generator.
            var supportCultureNames = StudioContext.SupportCultures.Select(n => n.Name).ToArray();
            _pageGenerator = CodeGeneratorFactory.GetPageGenerator(StudioContext.SysResourcePath,
                                                                   StudioContext.UserResourcePath,
                                                                   supportCultureNames);
            _serviceGenerator = CodeGeneratorFactory.GetServiceGenerator(StudioContext.Engine);
            _namedsqlGenerator = CodeGeneratorFactory.GetNamedSqlGenerator(StudioContext.Engine);
            _clientResourceGenerator = CodeGeneratorFactory.GetClientResourceGenerator(StudioContext.Engine);
            _serverResourceGenerator = CodeGeneratorFactory.GetServerResourceGenerator(StudioContext.Engine);
            _pocoCodeGenerator = CodeGeneratorFactory.GetPocoGenerator(StudioContext.Engine);
        }

        #region 模板处理方法

        /// <summary>
        /// Reads the whole file and replaces each "$Key$" from _variables. It then replaces
        /// "$ProjectGuid$" with a new GUID in "B" format (braces around the hyphenated form). A
        /// single GUID is made per file, so every occurrence in one file shares it while different
        /// files get different ones.
        /// </summary>
        protected void ReplaceFileVariable(string file)
        {
            string content;
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read))
            {
                using (var reader = new StreamReader(stream))
                {
                    content = reader.ReadToEnd();
                }
            }

            foreach (var variable in _variables)
                content = content.Replace(string.Format("${0}$", variable.Key), variable.Value);

            var newGuid = Guid.NewGuid().ToString("B");
            content = content.Replace("$ProjectGuid$", newGuid);
            // Truncate empties the existing file before the new content is written. The text is
            // written with StreamWriter's default UTF-8 encoding.
            using (var stream = new FileStream(file, FileMode.Truncate, FileAccess.Write))
                using (var writer = new StreamWriter(stream))
                    writer.Write(content);
        }

        /// <summary>
        /// Applies ReplaceFileVariable to every file under dir, recursively. It skips .snk files
        /// and any path with a ".svn" or "_svn" directory segment. The segment test needs an exact
        /// match, so a folder named "x.svn" is still processed.
        /// </summary>
        protected void ReplaceDirVariable(string dir)
        {
            var files = Directory.EnumerateFiles(dir, "*.*", System.IO.SearchOption.AllDirectories);
            foreach (var file in files)
            {
                if (!file.ToLower().EndsWith(".snk") && !file.Split(Path.DirectorySeparatorChar).Contains(".svn") && !file.Split(Path.DirectorySeparatorChar).Contains("_svn"))
                    ReplaceFileVariable(file);
            }
        }

        #endregion

        /// <summary>
        /// Copies the template for projectType into a folder named projectName next to the metadata
        /// project's folder, turns its Template.csproj into projectName.csproj, and fills in the
        /// placeholders. It then attaches the project to the solution and returns it looked up by
        /// name. For example, a metadata folder "...\Sales.Metadata" with "Sales.Biz" gives
        /// "...\Sales.Biz\Sales.Biz.csproj".
        /// </summary>
        Project AddProjectByTemplate(string projectType, string projectName)
        {
            Project project;
            try
            {
                ShowProcessInfo("正在创建" + projectType + "工程");
                UIHierarchyItem moduleFolder;
                UIHierarchyExtension.FindChildProject(_solutionItem, _metaProjectName, out moduleFolder);

                var srcDir = Path.Combine(Package.PackageFolder, @"Templates\Projects\" + projectType);
                var metaDir = new DirectoryInfo(TargetNode.ProjectMgr.ProjectFolder);
                var dir = Path.Combine(metaDir.Parent.FullName, projectName);
                var templateCsProj = Path.Combine(dir, "Template.csproj");
                var newCsProj = Path.Combine(dir, projectName + ".csproj");
                // When the target .csproj already exists on disk, nothing is copied or replaced;
                // the existing project is only added to the solution.
                if (!File.Exists(newCsProj))
                {
                    // If the copied template already held a file with the final name, the leftover
                    // Template.csproj is deleted instead of renamed.
                    DirectoryExtension.Copy(srcDir, dir, true);
                    if (!File.Exists(newCsProj))
                        File.Move(templateCsProj, newCsProj);
	                else
                        if (File.Exists(templateCsProj))
                            File.Delete(templateCsProj);
                    // Every file under the target folder is processed, including any that were
                    // there before the copy.
                    ReplaceDirVariable(dir);
                }
                else
                {
                    string msg = string.Format("{0}项目在磁盘上已经存在，添加后生成代码！", Path.GetFileNameWithoutExtension(newCsProj));
                    ShowProcessInfo(msg);
                }

                // Without the module folder the project goes to the root solution. Otherwise it
                // goes under that item's solution interface, or failing that its solution folder;
                // if both are null, an exception is thrown.
                EnvDTE.Solution rootSolution = moduleFolder == null
                                             ? Package.DTE2.Solution
                                             : moduleFolder.GetSolutionIntf();
                if (rootSolution != null)
                    rootSolution.AddFromFile(newCsProj, false);
                else
                {
                    SolutionFolder solutionFolder = moduleFolder.GetSolutionFolderIntf();
                    if (solutionFolder == null)
                        throw new Exception("项目的父节点不是Solution就一定是SolutionFolder");
                    solutionFolder.AddFromFile(newCsProj);
                }
                // Looked up by name again to return the automation Project object of the project
                // just added.
                project = UIHierarchyExtension.FindChildProject(_solutionItem, projectName);

                ShowProcessInfo(projectType + "工程创建成功");
            }
            catch (Exception ex)
            {
                ShowProcessInfo(projectType + "工程创建失败");
                throw;
            }

            return project;
        }

        #region Biz层代码
        //用于生成生产文件的函数域
        protected
            delegate string[] GenerateNodeFunction(MetadataFileNode fileNode, string projectFolder);


        /// <summary>
        /// Finds the Biz project or creates it from the "Biz" template. It generates every node
        /// into it with BizProjectGenerate while updating the status bar, then adds Biz references
        /// that match the metadata project's module references.
        /// </summary>
        protected virtual void GenerateBizProject(MetadataFileNode[] fileNodes)
        {
            _bizProject = UIHierarchyExtension.FindChildProject(_solutionItem, _bizProjectName);
            if (_bizProject == null)
            {
                _bizProject = AddProjectByTemplate("Biz", _bizProjectName);
                _newCreateProject = true;
            }

            // Progress is shown as i+1 of count; for example, 3 nodes show 1/3, 2/3 and 3/3.
            var count = (uint)fileNodes.Length;
            for (var i = 0; i < count; i++)
            {
                var msg = string.Format("正在生成Biz项目 {1}/{2}: {0}", fileNodes[i].MetadataFullName, i + 1, count);
                Package.ShowProcessInStatusBar((uint)i + 1, count, msg);
                GenerateFileNode(fileNodes[i], _bizProject, BizProjectGenerate);
            }


            AddBizProjectBizRef(_bizProject);
            // A zero total clears the progress display.
            Package.ShowProcessInStatusBar(0, 0, "");
        }

        /// <summary>
        /// Collects the target node when it is itself a file node, then every descendant file node
        /// in enumeration order. AddMetadata removes duplicates and expands component nodes into
        /// the nodes they reference.
        /// </summary>
        protected MetadataFileNode[] GetSelectedMetadatas()
        {
            var fileNodes = new List<MetadataFileNode>();
            if (TargetNode is MetadataFileNode)
                AddMetadata(TargetNode as MetadataFileNode, fileNodes);
            TargetNode.EnumChildNode((node) =>
                                         {
                                             if (node is MetadataFileNode)
                                                 AddMetadata(node as MetadataFileNode, fileNodes);
                                         });
            return fileNodes.ToArray();
        }

        /// <summary>
        /// Adds a plain metadata node once. BizComponent, BizGraphic and BizWorkFlow nodes are
        /// never added themselves; instead, each metadata object they reference is resolved to its
        /// node and passed through this method recursively. References that resolve to no node end
        /// at the null check.
        /// </summary>
        protected void AddMetadata(MetadataFileNode node, List<MetadataFileNode> list)
        {
            if (node == null || list.Contains(node))
                return;
            if (node.MetadataType == RootObjectType.BizComponent ||
                node.MetadataType == RootObjectType.BizGraphic ||
                node.MetadataType == RootObjectType.BizWorkFlow
                )
            {
                // The component is loaded from the engine by full name so its referenced metadata
                // objects can be listed.
                var component = StudioContext.Engine.GetObject(node.MetadataFullName) as IBizComponentInfo;
                foreach (RefMetadataObject refObj in component.RefMetadataObjects)
                {
                    var refFileNode =
                        HierarchyNodeExtension.FindNodeByFullName(node.ProjectMgr, refObj.MetadataObjectName);
                    AddMetadata(refFileNode, list);
                }
            }
            else if (!list.Contains(node))
            {
                list.Add(node);
            }
        }


        /// <summary>
        /// 为指点节点生成代码
        /// </summary>
        /// <param name="node"></param>
        /// <param name="project"></param>
        /// <param name="generateFunction"></param>
        void GenerateFileNode(HierarchyNode node, Project project, GenerateNodeFunction generateFunction)
        {
            // Runs generateFunction for one metadata file node, then adds each returned path not
            // yet in the project. Files containing ".Readonly." are added afterwards as children
            // of their parent file so they show nested. Nodes that are not MetadataFileNode are
            // ignored.
            if (!(node is MetadataFileNode)) return;
            var fileNode = node as MetadataFileNode;

            // Generators receive the folder that holds the .csproj as their project root.
            string projectFolder = Path.GetDirectoryName(project.FullName);
            var toBeAddedFiles = generateFunction(fileNode, projectFolder);
            // In regenerate state the node's last write time is updated after generation, whatever
            // files came back.
            if (_isRegenerateState)
                (node as MetadataFileNode).SetLastWriteTime();

            //确保生成的所有对应源文件都添加到工程中有
            //在确保Resource类型资源文件添加正确依赖关系后，
            //相应的.Readonly.cs类型文件要作为.Readonly.cs类型文件的子项添加到工程中
            //保证在工程中的显示正常
            List<string> readFilePaths = new List<string>();
            foreach (var file in toBeAddedFiles)
            {
                // Paths already in the project are skipped, so a file that is only rewritten does
                // not cause a new item to be added.
                if (!project.ProjectItems.HasProjectItemByFile(file))
                {
                    //.Readonly.cs作为二级依赖文件单独添加，而不是直接添加到工程中
                    if (file.IndexOf(".Readonly.") >= 0)
                    {
                        // Deferred until all plain files have been added, so a parent returned in
                        // the same batch already exists as a project item.
                        readFilePaths.Add(file);
                    }
                    else
                    {
                        project.ProjectItems.AddFromFile(file);
                        if (project.Name.EndsWith(BIZ_POSTFIX)
                            && file.EndsWith(RESOURCE_POSTFIX))
                        {
                            var item = project.ProjectItems.FindProjectItemByFile(file);
                            // Sets two properties of the new .resx item, addressed by position in
                            // its Properties collection.
                            item.Properties.Item(8).Value = 1;
                            item.Properties.Item(6).Value = 0;
                        }
                    }
                }
            }

            foreach (var file in readFilePaths)
            {
                // The parent is the same path without the ".Readonly" part; for example,
                // "Order.Readonly.cs" gives "Order.cs".
                var parentFile = file.Replace(".Readonly.", ".");
                var parentProjectItem = project.ProjectItems.FindProjectItemByFile(parentFile);
                // A parent missing from the project is added when it exists on disk. Otherwise an
                // exception is thrown, which ends the whole command through CommandExecute.
                if (parentProjectItem == null)
                {
                    if (File.Exists(parentFile))
                    {
                        var msg = string.Format("{0}在磁盘上已经存在，添加后生成代码！",
                                                Path.GetFileNameWithoutExtension(parentFile));
                        ShowProcessInfo(msg);
                        parentProjectItem = project.ProjectItems.AddFromFile(parentFile);
                    }
                    else
                    {
                        throw new Exception(string.Format("{0}生成代码异常!", parentFile));
                    }
                }
                // Adding through the parent item's ProjectItems nests the read-only file under it.
                parentProjectItem.ProjectItems.AddFromFile(file);
            }
        }


        /// <summary>
        /// Biz项目中各类型节点生成代码调度
        /// </summary>
        /// <param name="fileNode"></param>
        /// <param name="projectFolder"></param>
        /// <returns></returns>
        protected string[] BizProjectGenerate(MetadataFileNode fileNode, string projectFolder)
        {
            // Chooses and runs the Biz-side generator for one node's object type. Outside
            // regenerate state, each type runs only when IsNeedRegenerate approves the generator's
            // list of existing output files. It returns the paths produced, or an empty array when
            // nothing ran.
            var metaObject = StudioContext.Engine.GetObject(fileNode.MetadataFullName);
            // User-defined objects produce nothing on the Biz side, except pages.
            if (metaObject.IsUserDefine && metaObject.ObjectType != RootObjectType.Page)
                return new string[0];
            string projectRelativePath = HierarchyNodeExtension.GetRelativePath(fileNode);
            // Output mirrors the node's folder inside the metadata project; a node in "Orders"
            // writes to <Biz project folder>\Orders.
            var folder = Path.Combine(projectFolder, projectRelativePath);

            var generators = new List<string>();
            switch (metaObject.ObjectType)
            {
                case RootObjectType.Entity:
                    // Only a non-abstract persistent entity, and only the first one of this run,
                    // supplies the values for the templates copied later.
                    if (_firstEntity && metaObject is IPersistentEntityInfo &&
                        !(metaObject as IPersistentEntityInfo).IsAbstracted)
                    {
                        _variables["Entity"] = metaObject.Name;
                        _variables["EntityNamespace"] = metaObject.Namespace;
                        _variables["Service"] = "I" + metaObject.Name + "Service";
                        _firstEntity = false;
                    }
                    // In regenerate state the entity and its service are both generated, without
                    // the per-node service setting checked in the branch below.
                    if (_isRegenerateState)
                    {
                        generators.AddRange(_entityGenerator.GenerateEntity(metaObject as IEntityInfo, folder));
                        generators.AddRange(_entityGenerator.GenerateService(metaObject as IEntityInfo, folder));
                    }
                    else
                    {
                        // This branch runs only when the regenerate flag is false, so the
                        // timestamp check always decides here.
                        var isNeedRegenerate = _isRegenerateState;
                        if (!isNeedRegenerate)
                        {
                            var files = _entityGenerator.GetGeneratedEntityFiles(metaObject as IEntityInfo, folder);
                            isNeedRegenerate = fileNode.IsNeedRegenerate(files, false);
                        }
                        if (isNeedRegenerate)
                            generators.AddRange(_entityGenerator.GenerateEntity(metaObject as IEntityInfo, folder));

                        // The service is considered only when the entity itself needed
                        // regeneration; the result of GenerateService must then also pass the
                        // file timestamp check.
                        var isNeedRegenerateService = isNeedRegenerate;
                        if (isNeedRegenerateService)
                        {
                            // The node's own service setting must allow it before the service
                            // files' timestamps are checked.
                            isNeedRegenerateService = HierarchyNodeExtension.GenerateService(fileNode);
                            var serviceFiles = _entityGenerator.GetGeneratedServiceFiles(metaObject as IEntityInfo, folder);
                            isNeedRegenerateService = isNeedRegenerateService && fileNode.IsNeedRegenerate(serviceFiles, true);
                        }
                        if (isNeedRegenerateService)
                            generators.AddRange(_entityGenerator.GenerateService(metaObject as IEntityInfo, folder));
                    }
                    break;
                case RootObjectType.EntityVO:
                    // Value objects generate only entity code; no service is produced for them.
                    if (_isRegenerateState || fileNode.IsNeedRegenerate(_entityGenerator.GetGeneratedEntityFiles(metaObject as IEntityInfo, folder), true))
                        generators.AddRange(_entityGenerator.GenerateEntity(metaObject as IEntityInfo, folder));
                    break;
                case RootObjectType.Service:
                    if (_isRegenerateState ||
                        fileNode.IsNeedRegenerate(_serviceGenerator.GetGeneratedFiles(metaObject as IServiceInfo, folder), true))
                        generators.AddRange(_serviceGenerator.Generate(metaObject as IServiceInfo, folder));
                    break;
                case RootObjectType.Enum:
                    if (_isRegenerateState ||
                        fileNode.IsNeedRegenerate(_enumGenerator.GetGeneratedFiles(metaObject as IEnumInfo, folder), true))
                        generators.AddRange(_enumGenerator.Generate(metaObject as IEnumInfo, folder));
                    break;
                // The Biz side produces only the page controller, and only when the node enables
                // controller generation. Outside regenerate state, the controller's output files
                // must also pass the timestamp check.
                case RootObjectType.Page:
                    if (!_isRegenerateState)
                    {
                        if (!HierarchyNodeExtension.GenerateController(fileNode))
                            break;
                        // The existing controller files are listed against the project root, while
                        // new ones are written into the node's mirrored folder.
                        var files = _pageGenerator.GetGeneratedServiceFiles(metaObject as IPageInfo, projectFolder);
                        if (!fileNode.IsNeedRegenerate(files, false))
                            break;
                    }
                    else if (!HierarchyNodeExtension.GenerateController(fileNode))
                        break;
                    generators.AddRange(_pageGenerator.GenerateController(metaObject as IPageInfo, folder));
                    break;
                case RootObjectType.NamedSql:
                    if (_isRegenerateState || fileNode.IsNeedRegenerate(_namedsqlGenerator.GetGeneratedFiles(metaObject as INamedSqlInfo, folder), true))
                        generators.AddRange(_namedsqlGenerator.Generate(metaObject as INamedSqlInfo, folder));
                    break;
                case RootObjectType.Resource:
                    // Server resources are listed and written relative to the project root, not
                    // the node's folder.
                    if (_isRegenerateState || fileNode.IsNeedRegenerate(_serverResourceGenerator.GetGeneratedFiles(metaObject as IResourceInfo, projectFolder), true))
                        generators.AddRange(_serverResourceGenerator.Generate(metaObject as IResourceInfo, projectFolder));
                    break;
                case RootObjectType.BinClassFile:
                    if (_isRegenerateState || fileNode.IsNeedRegenerate(_pocoCodeGenerator.GetGeneratedFiles(metaObject as IEntityInfo, folder), true))
                        generators.AddRange(_pocoCodeGenerator.Generate(metaObject as IEntityInfo, folder));
                    break;
                // These types produce no Biz code.
                case RootObjectType.UIHandler:
                case RootObjectType.BizComponent:
                case RootObjectType.BizGraphic:
                default:
                    break;
            }

            return generators.ToArray();
        }

        #endregion

        #region Web层代码

        /// <summary>
        /// Web-side counterpart of BizProjectGenerate, handling only Resource and Page nodes.
        /// User-defined objects are not filtered out here.
        /// </summary>
        protected string[] WebProjectGenerate(MetadataFileNode fileNode, string projectFolder)
        {
            var metaObject = StudioContext.Engine.GetObject(fileNode.MetadataFullName);
            var generators = new List<string>();
            switch (metaObject.ObjectType)
            {
                case RootObjectType.Resource:
                    // Client resources are written relative to the WebSite project root.
                    if (_isRegenerateState || fileNode.IsNeedRegenerate(_clientResourceGenerator.GetGeneratedFiles(metaObject as IResourceInfo, projectFolder), true))
                        generators.AddRange(_clientResourceGenerator.Generate(metaObject as IResourceInfo, projectFolder));
                    break;
                case RootObjectType.Page:
                    if (!_isRegenerateState)
                    {
                        // Pages are generated only when the node enables page generation. Outside
                        // regenerate state, the client files must also pass the timestamp check.
                        if (!HierarchyNodeExtension.GeneratePage(fileNode))
                            break;
                        var files = _pageGenerator.GetGeneratedClientFiles(metaObject as IPageInfo, projectFolder,
                                                                           HierarchyNodeExtension.GetSeperatePageAndJs(fileNode));
                        if (!fileNode.IsNeedRegenerate(files, true))
                            break;
                    }
                    // UI validation runs in both states. Any non-empty message is shown and the
                    // node yields no files, while later nodes still run.
                    var validator = new PageUIValidator(metaObject as IPageInfo, StudioContext);
                    var msg = validator.Validate();
                    if (msg != "")
                    {
                        UIUtils.ShowError(msg);
                        return new string[0];
                    }
                    //生成代码时如果某一文件冲突了，把无效文件记下来，在最后一个文件生成完毕后，把CSProj文件中的无效节点剔除
                    generators.AddRange(_pageGenerator.GenerateWebResource(metaObject as IPageInfo, projectFolder,
                                                                            HierarchyNodeExtension.SeperatePageAndJs(fileNode),
                                                                            fullPaths => RemoveWebInvalidNode(fullPaths)));
                    // GenerateWebResource may call back with conflicting paths, which
                    // RemoveWebInvalidNode deletes from the WebSite project.
                    break;
                default:
                    break;
            }
            return generators.ToArray();
        }

        /// <summary>
        /// 删除WebSite工程中无效的文件节点
        /// </summary>
        /// <param name="invalidNodeFullPath"></param>
        protected virtual void RemoveWebInvalidNode(string[] invalidNodeFullPath)
        {
            // Nothing happens before the WebSite project is known. Paths that are not items in the
            // project are ignored, and each item found is removed with ProjectItem.Delete.
            if (_webProject != null)
                Array.ForEach(invalidNodeFullPath, file =>
                                                       {
                                                           var projItem = _webProject.ProjectItems.FindProjectItemByFile(file);
                                                           if (projItem != null)
                                                               projItem.Delete();
                                                       });
        }


        /// <summary>
        /// Finds or creates the WebSite project. A newly created one gets references to the
        /// metadata and Biz projects and becomes the startup project. Every node then goes through
        /// WebProjectGenerate, after which module references are filled in.
        /// </summary>
        protected virtual void GenerateWebSiteProject(MetadataFileNode[] fileNodes)
        {
            _webProject = UIHierarchyExtension.FindChildProject(_solutionItem, _webProjectName);
            if (_webProject == null)
            {
                _webProject = AddProjectByTemplate("WebSite", _webProjectName);
                _newCreateProject = true;

                ShowProcessInfo("正在给WebSite项目添加引用");
                (_webProject.Object as VSProject2).References.AddProject(_metaProject);
                (_webProject.Object as VSProject2).References.AddProject(_bizProject);

                UIHierarchyItem webSitePrj = UIHierarchyExtension.FindChildProjectItem(_solutionItem, _webProjectName);
                if (webSitePrj != null)
                {
                    webSitePrj.Select(vsUISelectionType.vsUISelectionTypeSelect);
                    Package.DTE2.ExecuteCommand("Project.SetasStartUpProject", "");
                }
            }

            string projectFolder = Path.GetDirectoryName(_webProject.FullName);
            var count = (uint)fileNodes.Length;
            for (var i = 0; i < count; i++)
            {
                var fileNode = fileNodes[i];
                var msg = string.Format("正在生成Web项目 {1}/{2}: {0}", fileNode.MetadataFullName, i + 1, count);
                Package.ShowProcessInStatusBar((uint)i + 1, count, msg);
                // GenerateFileNode works out its own project folder from _webProject.
                GenerateFileNode(fileNode, _webProject, WebProjectGenerate);
            }
            // Runs after the Biz stage, so references that AddBizProjectBizRef just added to the
            // Biz project can be copied from there.
            AddWebProjectMetadataRefAndBizRef(_webProject);
            Package.ShowProcessInStatusBar(0, 0, "");
        }
        #endregion


        /// <summary>
        /// Only creates the Test project when it is missing, with references and startup selection;
        /// no per-node code is generated into it. When WebSite and Test are both created in one
        /// run, Test becomes the startup project because it is handled last.
        /// </summary>
        void GenerateTestProject()
        {
            _testProject = UIHierarchyExtension.FindChildProject(_solutionItem, _testProjectName);
            if (_testProject == null)
            {
                _testProject = AddProjectByTemplate("Test", _testProjectName);
                _newCreateProject = true;

                ShowProcessInfo("正在给Test项目添加引用");
                (_testProject.Object as VSProject2).References.AddProject(_metaProject);
                (_testProject.Object as VSProject2).References.AddProject(_bizProject);

                UIHierarchyItem testPrj = UIHierarchyExtension.FindChildProjectItem(_solutionItem, _testProjectName);
                if (testPrj != null)
                {
                    testPrj.Select(vsUISelectionType.vsUISelectionTypeSelect);
                    Package.DTE2.ExecuteCommand("Project.SetasStartUpProject", "");
                }
            }
        }

        /// <summary>
        /// For each reference of the metadata project whose caption ends with META_POSTFIX, the Biz
        /// project gets the matching ".Biz" module. It uses a project reference when that project
        /// is in the solution, otherwise a DLL beside the referenced metadata assembly if one
        /// exists. Any exception is swallowed, so references added before a failure stay.
        /// </summary>
        private void AddBizProjectBizRef(Project bizProject)
        {
            // Missing projects or a missing project manager end the method quietly.
            if (bizProject == null || bizProject.Object == null
                || TargetNode == null || TargetNode.ProjectMgr == null)
                return;
            try
            {
                VSLangProj.VSProject bizVsLangProj = (VSLangProj.VSProject)bizProject.Object;
                if (TargetNode.ProjectMgr is MetadataProjectNode)
                {
                    MetadataProjectNode metaProjectNode = TargetNode.ProjectMgr as MetadataProjectNode;
                    IReferenceContainer referenceContainer = metaProjectNode.GetReferenceContainer();
                    if (referenceContainer != null)
                    {
                        ReferenceNode[] refs = referenceContainer.EnumReferences().ToArray();
                        foreach (ReferenceNode reference in refs)
                        {
                            string refName = reference.Caption;
                            if (refName.EndsWith(GenerateCodeCmd.META_POSTFIX))
                            {
                                // "Common.Metadata" has its last 9 characters removed and
                                // BIZ_POSTFIX appended, giving "Common.Biz".
                                string relatedBizRefName = refName.Remove(refName.Length - GenerateCodeCmd.META_POSTFIX.Length) + GenerateCodeCmd.BIZ_POSTFIX;
                                if (!bizVsLangProj.IsExistReference(relatedBizRefName))
                                {
                                    Project existProject = UIHierarchyExtension.FindChildProject(this._solutionItem, relatedBizRefName);
                                    if (existProject != null)
                                        bizVsLangProj.References.AddProject(existProject);
                                    else
                                    {
                                        // For a metadata reference at
                                        // "...\bin\Common.Metadata.dll", the file looked for is
                                        // "...\bin\Common.Biz.dll".
                                        var bizModuleAssemblyPath = Path.Combine(Path.GetDirectoryName(reference.Url), relatedBizRefName + ".dll");
                                        if (File.Exists(bizModuleAssemblyPath))
                                            bizVsLangProj.References.Add(bizModuleAssemblyPath);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }

        }

        /// <summary>
        /// 补充Web工程下缺失的模块元数据及Biz代码工程的项目对象及依赖项
        /// </summary>
        /// <param name="webProject"></param>
        private void AddWebProjectMetadataRefAndBizRef(Project webProject)
        {
            // Same scan as AddBizProjectBizRef, but for the WebSite project. For each ".Metadata"
            // module reference it ensures references to the module's Biz code and to the metadata
            // module itself, and then to this module's own metadata and Biz projects. All
            // exceptions are swallowed.
            if (webProject == null || webProject.Object == null
                || TargetNode == null || TargetNode.ProjectMgr == null)
                return;
            try
            {
                VSLangProj.VSProject webVsLangProj = (VSLangProj.VSProject)webProject.Object;
                if (TargetNode.ProjectMgr is MetadataProjectNode)
                {
                    MetadataProjectNode metaProjectNode = TargetNode.ProjectMgr as MetadataProjectNode;
                    IReferenceContainer referenceContainer = metaProjectNode.GetReferenceContainer();
                    if (referenceContainer != null)
                    {
                        ReferenceNode[] refs = referenceContainer.EnumReferences().ToArray();
                        foreach (ReferenceNode reference in refs)
                        {
                            string refName = reference.Caption;
                            if (refName.EndsWith(GenerateCodeCmd.META_POSTFIX))
                            {
                                string relatedBizRefName = refName.Remove(refName.Length - GenerateCodeCmd.META_POSTFIX.Length) + GenerateCodeCmd.BIZ_POSTFIX;
                                if (!webVsLangProj.IsExistReference(relatedBizRefName))
                                {
                                    Project existProject = UIHierarchyExtension.FindChildProject(this._solutionItem, relatedBizRefName);
                                    if (existProject != null)
                                        webVsLangProj.References.AddProject(existProject);
                                    else if (_bizProject != null && _bizProject.Object != null)
                                    {
                                        // Copies the file path of the Biz project's reference with
                                        // the same name. When the Biz project exists but has no
                                        // such reference, the DLL lookup beside the metadata
                                        // assembly is not attempted.
                                        VSLangProj.Reference existRerference = ((VSLangProj.VSProject)(_bizProject.Object)).FindReference(relatedBizRefName);
                                        if (existRerference != null)
                                            webVsLangProj.References.Add(existRerference.Path);
                                    }
                                    else
                                    {
                                        var bizModuleAssemblyPath = Path.Combine(Path.GetDirectoryName(reference.Url), relatedBizRefName + ".dll");
                                        if (File.Exists(bizModuleAssemblyPath))
                                            webVsLangProj.References.Add(bizModuleAssemblyPath);
                                    }
                                }

                                // The metadata module itself is referenced as a project when it is
                                // in the solution, otherwise through the reference's Url.
                                if (!webVsLangProj.IsExistReference(refName))
                                {
                                    Project existProject = UIHierarchyExtension.FindChildProject(this._solutionItem, refName);
                                    if (existProject != null)
                                        webVsLangProj.References.AddProject(existProject);
                                    else
                                        webVsLangProj.References.Add(reference.Url);
                                }

                                // These two checks sit inside the loop, so they run only when the
                                // metadata project has at least one ".Metadata" reference.
                                if (_metaProject != null && !webVsLangProj.IsExistReference(_metaProject.Name))
                                    webVsLangProj.References.AddProject(_metaProject);

                                if (_bizProject != null && !webVsLangProj.IsExistReference(_bizProject.Name))
                                    webVsLangProj.References.AddProject(_bizProject);
                            }
                        }
                    }
                }
            }
            catch
            {
            }

        }

        /// <summary>
        /// 消息输出
        /// </summary>
        /// <param name="msg"></param>
        protected virtual void ShowProcessInfo(string msg)
        {
            // Messages go to the progress dialog when one was passed as the command parameter,
            // otherwise to the status bar.
            if (CommandParam != null && CommandParam is ProgressDialog)
                (CommandParam as ProgressDialog).SetMessage(msg);
            else
                Package.ShowPromptInStatusBar(msg);
        }
        #endregion
    }
}
