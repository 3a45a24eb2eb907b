/*
 * Registers a Visual Studio project package that supplies a metadata project type, one editor
 * factory for many metadata file extensions, a GSQL editor, several tool windows, option pages and
 * menu commands. The constructor stores the package in the static Instance property so other code
 * can reach its options, the DTE2 automation object, the output pane and the status bar helpers.
 * Initialize then runs its steps in a fixed order: project and editor factories, menu and named
 * commands, a solution listener, logging, the global context, and finally the add-in manager. Most
 * of that setup branches on CurrentEnv, which depends only on whether a ".IStudioEnv" flag file
 * sits beside the package assembly. Option pages are fetched lazily through GetAutomationObject
 * and cached, and tool window lookups are marshalled to the main UI thread.
 */
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Designer.Interfaces;
using Microsoft.VisualStudio.Project;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml;
using VALRELIO.Studio.Common;
using VALRELIO.Studio.Common.Context;
using VALRELIO.Studio.Common.Utils;
using VALRELIO.Studio.Controls.Common;
using VALRELIO.Studio.Controls.IStudio;
using VALRELIO.Studio.Extensibility;
using VALRELIO.Studio.VSExtension.Designer.Commands;
using VALRELIO.Studio.VSExtension.Designer.Commands.IStudio;
using VALRELIO.Studio.VSExtension.Designer.Commands.MenuCommands;
using VALRELIO.Studio.VSExtension.Designer.Editor;
using VALRELIO.Studio.VSExtension.Designer.Extensibility;
using VALRELIO.Studio.VSExtension.Designer.IStudio;
using VALRELIO.Studio.VSExtension.Designer.MetadataProject;
using VALRELIO.Studio.VSExtension.Designer.Options;
using VALRELIO.Studio.VSExtension.Designer.ToolWindow;
using VALRELIO.Studio.VSExtension.Designer.ToolWindow.IStudio;
using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.Common.Logging;
using CommandID = System.ComponentModel.Design.CommandID;

namespace VALRELIO.Studio.VSExtension.Designer
{
    #region Manifest Metadata

    // The two ProvideAutoLoad attributes load the package both when no solution is open and when
    // one exists, so Initialize runs early rather than waiting for a metadata file or project to
    // be opened.
    [Guid("7285a454-9625-4590-bf44-1fcf1d6c613c")]
    [PackageRegistration(UseManagedResourcesOnly = true)]
    [ProvideAutoLoad(UIContextGuids80.NoSolution)]
    [ProvideAutoLoad(UIContextGuids80.SolutionExists)]
    // This attribute is used to register the inforamtion needed to show the this package in the Help/About dialog of Visual Studio.
    [InstalledProductRegistration("#110", "#112", "1.0", IconResourceID = 400)]
    [ProvideToolWindow(typeof(NavigatorWindowPane),
        Orientation = ToolWindowOrientation.Left,
        Style = VsDockStyle.Tabbed,
        Window = ToolWindowGuids80.Toolbox
        )]
    [ProvideToolWindow(typeof(ValidationErrorToolWindow),
        Style = VsDockStyle.Tabbed,
        Window = ToolWindowGuids80.Outputwindow,
        Orientation = ToolWindowOrientation.Top,
        Transient = true)]
    [ProvideToolWindow(typeof(ImportTableToolWindow),
        Style = VsDockStyle.AlwaysFloat,
        Transient = true)]
    [ProvideToolWindow(typeof(GSQLToolWindow),
        Style = VsDockStyle.Tabbed,
        Window = "{387CB18D-6153-4156-9257-9AC3F9207BBE}",
        Orientation = ToolWindowOrientation.Top,
        MultiInstances = true,
        Transient = true)]
    [ProvideToolWindow(typeof(MetadataViewerToolWindow),
        Style = VsDockStyle.Tabbed,
        Window = "{387CB18D-6153-4156-9257-9AC3F9207BBE}",
        Orientation = ToolWindowOrientation.Top,
        Transient = true)]
    [ProvideOptionPage(typeof(GeneralOptions), "TPlatform", "General", 201, 202, true)]
    [ProvideOptionPage(typeof(ValidationOptions), "TPlatform", "Validation", 201, 203, true)]
    [ProvideOptionPage(typeof(IDEOptions), "TPlatform", "IDE", 201, 205, true)]
    [ProvideOptionPage(typeof(DataSourceOptions), "TPlatform", "DataSource", 201, 207, true)]
    [ProvideOptionPage(typeof(TDebugOptions), "TPlatform", "TDebug", 201, 208, true)]
    [ProvideOptionPage(typeof(AppOptions), "TPlatform", "App", 201, 206, true)]
    [ProvideOptionPage(typeof(PublishOptions), "TPlatform", "Publish", 201, 209, true)]
    [ProvideObject(typeof(GeneralPropertyPage))]
    [ProvideObject(typeof(UIResLibraryPage))]
    [ProvideMenuResource("Menus.ctmenu", 1)]
    [ProvideProjectFactory(typeof(MetadataProjectFactory),
        "GTP工程",
        "Metadata Project Files (*.mdproj);*.mdproj",
        "mdproj", "mdproj",
        @"Templates\Projects\MetadataProject",
        LanguageVsTemplate = "MetadataProject",
        NewProjectRequireNewFolderVsTemplate=false)]
    
    [ProvideEditorExtensionAttribute(typeof(MetadataEditorFactory), ".query", 50, NameResourceID = 102)]
    [ProvideEditorExtensionAttribute(typeof(MetadataEditorFactory), ".enum", 50, NameResourceID = 102)]
    [ProvideEditorExtensionAttribute(typeof(MetadataEditorFactory), ".entity", 50, NameResourceID = 102)]
    [ProvideEditorExtensionAttribute(typeof(MetadataEditorFactory), ".table", 50, NameResourceID = 102)]
    [ProvideEditorExtensionAttribute(typeof(MetadataEditorFactory), ".page", 50, NameResourceID = 102)]
    [ProvideEditorExtensionAttribute(typeof(MetadataEditorFactory), ".poco", 50, NameResourceID = 102)]
    [ProvideEditorExtensionAttribute(typeof(MetadataEditorFactory), ".bizform", 50, NameResourceID = 102)]
    [ProvideEditorExtensionAttribute(typeof(MetadataEditorFactory), ".service", 50, NameResourceID = 102)]
    [ProvideEditorExtensionAttribute(typeof(MetadataEditorFactory), ".namedsql", 50, NameResourceID = 102)]
    [ProvideEditorExtensionAttribute(typeof(MetadataEditorFactory), ".resource", 50, NameResourceID = 102)]
    [ProvideEditorExtensionAttribute(typeof(MetadataEditorFactory), ".Packages", 50, NameResourceID = 102)]
    [ProvideEditorExtensionAttribute(typeof(MetadataEditorFactory), ".diagram", 50)]
    [ProvideEditorExtensionAttribute(typeof(MetadataEditorFactory), ".bizdim", 50, NameResourceID = 102)]
    [ProvideEditorExtensionAttribute(typeof(MetadataEditorFactory), ".datadict", 50, NameResourceID = 102)]
    [ProvideEditorExtensionAttribute(typeof(MetadataEditorFactory), ".bizdatatype", 50, NameResourceID = 102)]
    [ProvideEditorExtensionAttribute(typeof(MetadataEditorFactory), ".bizformtemplate", 50, NameResourceID = 102)]
    [ProvideEditorExtensionAttribute(typeof(MetadataEditorFactory), ".bidim", 50, NameResourceID = 102)]
    [ProvideEditorExtensionAttribute(typeof(MetadataEditorFactory), ".bitheme", 50, NameResourceID = 102)]
    [ProvideEditorExtensionAttribute(typeof(MetadataEditorFactory), ".bizformdetailtemplate", 50, NameResourceID = 102)]

    [ProvideEditorExtensionAttribute(typeof(GSQLEditorFactory), ".gsql", 50, NameResourceID = 103)]

    [ProvideEditorLogicalView(typeof(MetadataEditorFactory), VSConstants.LOGVIEWID.Code_string)]
    [ProvideEditorLogicalView(typeof(GSQLEditorFactory), VSConstants.LOGVIEWID.Code_string)]

    #endregion Manifest Metadata
    public sealed partial class DesignerPackage : ProjectPackage
    {
        // Option page caches; each stays null until its property is first read, and is fetched
        // again on the next read if that fetch returned null.
        private GeneralOptions _generalOptions;
        private ValidationOptions _validationOptions;
        private IDEOptions _ideOptions;
        private AppOptions _appOptions;
        private DataSourceOptions _dataSourceOptions;
        private TDebugOptions _tDebugOptions;
        private PublishOptions _publishOptions;
        // Next instance id for GSQL tool windows, advanced on every GetGSQLToolWindow call so that
        // each call requests a window id not used before.
        private int _index;
        // Output pane cached by the first WriteLineOutput call and reused for all later writes.
        private OutputWindowPane _outputWindowPane;
        // Passed by ref to IVsStatusbar.Progress, so every update and the final clear must go
        // through this one field to reach the same bar.
        private uint pbCookie; //进度条cookie，用来标识当前正在运行的进度条实例
        private AddinManager _addinManager;
        private IStudioEnviroment _studioEnviroment;

        // Returned by reference through MetadataProjects, so callers add and remove entries on
        // this shared list directly.
        private List<MetadataProjectNode> _metadataProjects = new List<MetadataProjectNode>();

        // PackageFolder and Instance are set here, before Initialize, because CurrentEnv,
        // InitLogging and the IStudio paths all read the folder, and Initialize reads options
        // through Instance.
        public DesignerPackage()
        {

            this.PackageFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            VALRELIO.Runtime.Common.VALRELIOApplicationManager.IgnoreBizConfigNotExistError = true;
            Instance = this;
            EnviromentGuard.CheckEnviroment();
            Commands.NodeCommands.NodeCommandCenter.Initialize();
            Commands.OpenCommands.OpenCommandCenter.Initialize();
        }

        // Rewrites log4net.config in the package folder so that the appender child named "File"
        // writes to studio.log in a Studio folder beside the runtime library path. It then
        // configures log4net from that file. For example, RuntimeLibraryPath "C:\rt\lib" gives the
        // value "C:\rt\lib\..\Studio\studio.log", because Path.Combine does not resolve "..". Any
        // exception during the rewrite skips the save but is swallowed, so configuration still
        // runs with whatever the file holds.
        private void InitLogging()
        {
            var config = Path.Combine(this.PackageFolder, "log4net.config");
            try
            {
                var xmlDocument = new XmlDocument();
                xmlDocument.InnerXml = File.ReadAllText(config);
                // Only the first appender element is inspected; any later appender keeps its
                // original settings.
                var appender = xmlDocument.SelectSingleNode("/log4net/appender");
                if (appender != null)
                {
                    foreach (XmlNode childNode in appender.ChildNodes)
                    {
                        if (childNode.Attributes["name"] != null && childNode.Attributes["name"].Value == "File")
                        {
                            // A null RuntimeLibraryPath makes Path.Combine throw, which lands in
                            // the empty catch and leaves the file unsaved.
                            childNode.Attributes["value"].Value = Path.Combine(GeneralOptions.RuntimeLibraryPath, @"..\Studio", "studio.log");
                        }
                    }
                }
                xmlDocument.Save(config);
            }
            catch
            {
            }
            // Runs whether or not the rewrite succeeded, so log4net always gets the file in its
            // current state.
            log4net.Config.XmlConfigurator.Configure(new FileInfo(config));
        }

        #region Properties

        public override string ProductUserContext
        {
            get { return "MetadataProject"; }
        }

        /// <summary>
        /// 取得包实例
        /// </summary>
        internal static DesignerPackage Instance
        {
            get;
            private set;
        }

        // Assigned in Initialize and null before it; GetOutputWindow, and through it
        // WriteLineOutput, depend on it.
        internal DTE2 DTE2
        {
            get;
            private set;
        }

        // Directory of the executing assembly; the flag file, log4net.config and the IStudio
        // resource folder are all resolved against it.
        internal string PackageFolder
        {
            get;
            set;
        }

        internal List<MetadataProjectNode> MetadataProjects
        {
            get
            {
                return this._metadataProjects;
            }
        }

        // Checks the disk on every read with no caching. A package folder containing ".IStudioEnv"
        // yields IStudio, and one without it yields TPlatform.
        internal StudioEnv CurrentEnv
        {
            get
            {
                string runtimeModeFlagFile = Path.Combine(this.PackageFolder, ".IStudioEnv");
                if (!File.Exists(runtimeModeFlagFile)) //如果.IStudioEnv不存在，表示为T平台
                {
                    return StudioEnv.TPlatform;
                }
                else //如果.IStudioEnv存在，表示为IStudio平台
                {
                    return StudioEnv.IStudio;
                }
            }
        }

        /// <summary>
        /// 插件 Options
        /// </summary>
        internal GeneralOptions GeneralOptions
        {
            get
            {
                if (_generalOptions == null)
                {
                    // The name "TPlatform.General" matches the category and page names in the
                    // ProvideOptionPage attribute; the "as" cast leaves the field null if a
                    // different type comes back. String.Format gets no arguments here, so it
                    // returns the name unchanged.
                    _generalOptions = GetAutomationObject(String.Format(CultureInfo.InvariantCulture, "TPlatform.General")) as GeneralOptions;
                }
                return _generalOptions;
            }
        }

        /// <summary>
        /// 其他选项 Options
        /// </summary>
        internal ValidationOptions ValidationOptions
        {
            get
            {
                if (_validationOptions == null)
                {
                    _validationOptions = GetAutomationObject(String.Format(CultureInfo.InvariantCulture, "TPlatform.Validation")) as ValidationOptions;
                }
                return _validationOptions;
            }
        }

        /// <summary>
        /// IDE 选项
        /// </summary>
        internal IDEOptions IDEOptions
        {
            get
            {
                if (_ideOptions == null)
                {
                    _ideOptions = GetAutomationObject(String.Format(CultureInfo.InvariantCulture, "TPlatform.IDE")) as IDEOptions;
                }
                return _ideOptions;
            }
        }

        /// <summary>
        /// 应用默认选项
        /// </summary>
        internal AppOptions AppOptions
        {
            get
            {
                if (_appOptions == null)
                {
                    _appOptions = GetAutomationObject(String.Format(CultureInfo.InvariantCulture, "TPlatform.App")) as AppOptions;
                }
                return _appOptions;
            }
        }

        /// <summary>
        /// 数据选项
        /// </summary>
        internal DataSourceOptions DataSourceOptions
        {
            get
            {
                if (_dataSourceOptions == null)
                {
                    _dataSourceOptions = GetAutomationObject(String.Format(CultureInfo.InvariantCulture, "TPlatform.DataSource")) as DataSourceOptions;
                }
                return _dataSourceOptions;
            }
        }

        /// <summary>
        /// 调试选项
        /// </summary>
        internal TDebugOptions TDebugOptions
        {
            get
            {
                if (_tDebugOptions == null)
                {
                    _tDebugOptions = GetAutomationObject(String.Format(CultureInfo.InvariantCulture, "TPlatform.TDebug")) as TDebugOptions;
                }
                return _tDebugOptions;
            }
        }

        /// <summary>
        /// 发布选项
        /// </summary>
        internal PublishOptions PublishOptions
        {
            get
            {
                if (_publishOptions == null)
                {
                    // Same lazy pattern as the other option getters, keyed by the "Publish" page
                    // name.
                    _publishOptions = GetAutomationObject(String.Format(CultureInfo.InvariantCulture, "TPlatform.Publish")) as PublishOptions;
                }
                return _publishOptions;
            }
        }

        #endregion Properties

        // Exposes the package's protected GetService to code outside the package.
        public object GetVSService(Type serviceType)
        {
            return this.GetService(serviceType);
        }

        // Always uses instance 0, so repeated calls return the same window, created on first use.
        // A missing window or frame raises NotSupportedException instead of returning null.
        internal ValidationErrorToolWindow GetValidationErrorToolWindow()
        {
            var ret = DoFindToolWindow<ValidationErrorToolWindow>(0);
            if (ret == null || ret.Frame == null)
            {
                throw new NotSupportedException(Resources.CanNotCreateValidationWindow);
            }
            return ret;
        }

        // Single-instance lookup like the validation window, failing with NotSupportedException
        // when no window or frame is available.
        internal ImportTableToolWindow GetImportTableToolWindow()
        {
            var ret = DoFindToolWindow<ImportTableToolWindow>(0);
            if (ret == null || ret.Frame == null)
            {
                throw new NotSupportedException(Resources.CanNotCreateImportTableWindow);
            }
            return ret;
        }

        internal GSQLToolWindow GetGSQLToolWindow()
        {
            // Post-increment: the first call asks for id 0, the next for id 1, and so on. With
            // create set to true, each call produces a fresh GSQL window.
            var ret = DoFindToolWindow<GSQLToolWindow>(this._index++);
            if (ret == null || ret.Frame == null)
            {
                throw new NotSupportedException(Resources.CanNotCreateImportTableWindow);
            }
            return ret;
        }

        /// <summary>
        /// 查找或创建ToolWindow
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="id"></param>
        /// <returns></returns>
        private T DoFindToolWindow<T>(int id) where T : ToolWindowPane
        {
          
            // FindToolWindow is invoked on the main UI thread with create set to true, so callers
            // on other threads can use it. The result is cast to T and becomes null if the pane is
            // of another type.
            var ret = MainWindowUIThreadInvoker.Invoke(new Func<Type, int, bool, ToolWindowPane>(this.FindToolWindow),
               typeof(T), id, true) as ToolWindowPane;
          
            return ret as T;
        }

        /// <summary>
        /// 在Visual Stuido 状态栏显示信息
        /// </summary>
        /// <param name="msg"></param>
        internal void ShowPromptInStatusBar(string msg)
        {
            // Text is written only when IsFrozen reports 0, so a status bar frozen by someone else
            // keeps its current message.
            var statusBar = (IVsStatusbar)GetService(typeof(SVsStatusbar));
            int frozen;
            statusBar.IsFrozen(out frozen);

            if (frozen == 0)
            {
                statusBar.SetText(msg);
            }
        }

        // Obtains the pane with hide set to false, so the first write shows the Output window and
        // activates the pane; later writes reuse the cached pane without reactivating it. With
        // clear set to true, the pane is emptied before the line is appended.
        internal void WriteLineOutput(string msg, bool clear = false)
        {
            if (_outputWindowPane == null)
            {
                _outputWindowPane = GetOutputWindow(false);
            }

            if (clear)
            {
                _outputWindowPane.Clear();
            }

            _outputWindowPane.OutputString(msg + Environment.NewLine);
        }

        // Looks up the Output tool window through DTE2 and sets its visibility to the opposite of
        // hide. In IStudio it looks for the "生成" pane whatever paneName says. Item throws when the
        // pane is missing, and the catch then adds a pane named paneName. In TPlatform with
        // default arguments, this finds or creates a pane named "Studio" and leaves the window
        // hidden.
        internal OutputWindowPane GetOutputWindow(bool hide=true, string paneName = "Studio")
        {
            Window window = DTE2.Windows.Item(EnvDTE.Constants.vsWindowKindOutput);
            window.Visible = !hide;
            var output = (OutputWindow)window.Object;
            OutputWindowPane pane;
            try
            {
                if (CurrentEnv == StudioEnv.IStudio)
                {
                    pane = output.OutputWindowPanes.Item("生成");
                }
                else
                {
                    pane = output.OutputWindowPanes.Item(paneName);
                }
            }
            catch (Exception)
            {
                pane = output.OutputWindowPanes.Add(paneName);
            }

            // The pane is activated only when the window is being shown.
            if (!hide)
            {
                pane.Activate();
            }
            return pane;
        }

        // A total of 0 turns the progress bar off. Any other total shows label with complete out
        // of total; for example, 3 of 10 fills about 30 percent. Nothing changes while the status
        // bar is frozen.
        internal void ShowProcessInStatusBar(uint complete, uint total, string label = "")
        {
            var statusBar = (IVsStatusbar)GetService(typeof(SVsStatusbar));
            int frozen;
            statusBar.IsFrozen(out frozen);

            if (frozen == 0)
            {
                if (total == 0)
                {
                    statusBar.Progress(ref pbCookie, 0, "", 0, 0);
                }
                else
                {
                    statusBar.Progress(ref pbCookie, 1, label, complete, total);
                }
            }
        }

        // Thin wrapper over the protected CreateToolWindow; unlike DoFindToolWindow, it runs on
        // the caller's thread.
        internal WindowPane CreateNewToolWindow(Type toolWindowType, int id)
        {
            return CreateToolWindow(toolWindowType, id);
        }

        #region Overridden methods + Initialized method

        /// <summary>
        /// Performs project package initialization.
        /// </summary>
        protected override void Initialize()
        {
            // Runs before base.Initialize, ahead of every other setup step in the package.
            StudioMetadataSerializationSink.RegistToRuntime();
            base.Initialize();
            // Must run before any DoFindToolWindow call, because tool window lookups are
            // marshalled through this invoker.
            MainWindowUIThreadInvoker.Initialize();

            // Stored for later output window access; everything after this point can rely on DTE2
            // being set.
            DTE2 = this.GetService(typeof(DTE)) as DTE2;

            this.RegisterProjectFactory(new MetadataProjectFactory(this));
            this.RegisterEditorFactory(new MetadataEditorFactory());
            this.RegisterEditorFactory(new GSQLEditorFactory());

            // The shared commands are added only when the command service is available.
            OleMenuCommandService mcs = GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
            if (null != mcs)
            {
                mcs.AddCommand(new LocateSolutionItemCmd());
                mcs.AddCommand(new CloseAllDocumentsCmd());
                mcs.AddCommand(new CollapseToProjectCmd());
                mcs.AddCommand(new ShowValidationErrorCmd());
                mcs.AddCommand(new NewGSQLQueryCmd());
                mcs.AddCommand(new RefreshSlnMetadatasCmd());
                mcs.AddCommand(new AddUnitHeaderCmd());
                mcs.AddCommand(new SearchSolutionItemCmd());
                mcs.AddCommand(new ShowModuleSolutionCmd());
                mcs.AddCommand(new TDebugCmd());
                mcs.AddCommand(new LocateJsFromUIControllerCmd());
                mcs.AddCommand(new LocateUIControllerFromJsCmd());
            }

            #region 二次研发的相关操作
            // TPlatform relies on user-set paths and offers to open the General page when either
            // path is empty. IStudio instead forces both paths to locations inside the package
            // folder and adds extra commands.
            if (CurrentEnv == StudioEnv.TPlatform)
            {
                //未设置全局属性，弹窗提示
                if (string.IsNullOrEmpty(Instance.GeneralOptions.ResourcePath) ||
                    string.IsNullOrEmpty(Instance.GeneralOptions.RuntimeLibraryPath))
                {
                    string message = "使用T平台插件之前，需要设置 [运行期类库目录] 和 [资源目录]，希望现在就设置吗?";
                    if (UIUtils.ConfirmYesNo(message))
                    {
                        ShowOptionPage(typeof(GeneralOptions));
                    }
                }
            }
            else
            {
                string resourcePath = Path.Combine(PackageFolder, "IStudioResource");
                Instance.GeneralOptions.ResourcePath = resourcePath;
                Instance.GeneralOptions.RuntimeLibraryPath = PackageFolder;

                // The command service is used here without the null check applied above.
                mcs.AddCommand(new CreateSolutionCmd());
                mcs.AddCommand(new ImportModuleCmd());
                mcs.AddCommand(new GenerateCodeAndBuildCmd());
                mcs.AddCommand(new OpenMetadataProjectCmd());
                mcs.AddCommand(new DeployToImplementFolderCmd());
                mcs.AddCommand(new MaintainOptionCmd());
                mcs.AddCommand(new CreateMetadataProjectCmd());
            }
            #endregion

            // These commands are registered by string name with VSExtensionCmdCall, so they are
            // reached by name rather than through the menu command service.
            VSExtensionCmdCall.CommandRegister("MetadataLocateByNameCmd", new MetadataLocateByNameCmd());
            VSExtensionCmdCall.CommandRegister("NamedSqlTestByGsqlCmd", new NamedSqlTestByGsqlCmd());
            VSExtensionCmdCall.CommandRegister("RemoveMetadataByNameCmd", new RemoveMetadataByNameCmd());

            // The listener is added to SolutionListeners before Init is called on it.
            MetadataSolutionListener rp = new MetadataSolutionListener(this);
            this.SolutionListeners.Add(rp);
            rp.Init();


            #region 初始化Log4net

            // Logging is set up after the environment branch, so in IStudio the log path is built
            // from the RuntimeLibraryPath assigned just above. log4net is configured before the
            // runtime log manager is initialized.
            this.InitLogging();
            VALRELIOLogManager.Initialize();

            #endregion

            #region Studio 全局上下文初始化
            InitGlobalContext();
            #endregion

            IStudioInitialize.Instance.Init();
           
            // Created last, so AddinManager stays null and GetStudioAddinCommandID fails until
            // Initialize has finished.
            this._addinManager = new AddinManager();
            this._addinManager.Load();
        }

        // Copies CurrentEnv and the General, IDE, DataSource and App pages into
        // StudioGlobalContext. The Validation, TDebug and Publish pages are not included. A null
        // page from a failed fetch would throw at AssignToGlobalContext.
        private void InitGlobalContext()
        {
            //环境变量
            StudioGlobalContext.CurrentEnv = this.CurrentEnv;
            AbstractStudioOptionPage[] studioPages = new AbstractStudioOptionPage[] { GeneralOptions, IDEOptions, DataSourceOptions, AppOptions };
            foreach (var page in studioPages)
            {
                page.AssignToGlobalContext();
            }
        }
        #endregion

        #region IStudioInitialize

        internal AddinManager AddinManager
        {
            get
            {
                return this._addinManager;
            }
        }

        internal IStudioEnviroment StudioEnviroment
        {
            get {
                // Created on first access and then reused for every later read.
                return this._studioEnviroment??(this._studioEnviroment=new StudioEnviroment());
            }
        }

        // Passes the lookup straight to the add-in manager loaded in Initialize.
        public uint GetStudioAddinCommandID(string ID)
        {
            return this._addinManager.GetStudioAddinCommandID(ID);
        }

        // Builds the command object but does not add it to any command service; the caller has to
        // register it for it to take effect.
        public OleMenuCommand DefineCommandHandler(EventHandler handler,CommandID id) {
            return new OleMenuCommand(handler, id);
        }
        #endregion
    }
}
