/*
 * Starts a debug session against a web platform site hosted on the local IIS, as a Visual Studio
 * menu command. When run, it checks the configured install path, address and port, and writes
 * debug settings into the site's biz config. It then builds solution projects whose outputs are
 * stale and copies their dll and pdb files into either the biz assembly folder or the web bin
 * folder. Next it finds the IIS worker process serving the site and attaches the debugger to it,
 * and finally it watches website projects for file changes. Watcher callbacks record changes in a
 * dictionary shared under a lock, and a one-second timer copies or deletes those items under the
 * web folder while a debug session is running.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Timers;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.Shell.Interop;
using VALRELIO.Studio.Common.Utils;
using VALRELIO.Studio.VSExtension.Designer.Options;
using Process = EnvDTE.Process;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.MenuCommands
{
    /// <summary>
    /// The command object outlives a single run: the path fields and project list are recomputed on
    /// every execute, while the sync dictionary, watchers and timer are created once and reused.
    /// </summary>
    internal class TDebugCmd : MenuCommandBase
    {
        /// <summary>
        /// These two runtime assemblies are sent to the web bin folder even though their names end
        /// with the suffixes that otherwise route a project to the biz assembly folder.
        /// </summary>
        private const string RUNTIME_METADATA = "VALRELIO.Runtime.Metadata";
        private const string RUNTIME_BIZ = "VALRELIO.Runtime.Biz";

        /// <summary>
        /// Lowercase folder names matched as whole path segments. They are skipped when scanning
        /// sources in NeedBuild and when mapping watched paths to sync targets.
        /// </summary>
        public static readonly string[] ESCAPE_FOLDERS 
            = new string[] { ".svn", "_svn", "bin", "obj" };

        /// <summary>
        /// Compared against the end of a lowercased path, so both build checks and file sync ignore
        /// files with these endings.
        /// </summary>
        public static readonly string[] ESCAPE_FILE_EXT 
            = new string[] { ".dll", ".user", ".tmp", ".temp", ".cache" };   //add newly file extention here

        /// <summary>
        /// First-level folders under a website project whose contents are never synced to the web
        /// folder.
        /// </summary>
        public static readonly string[] APP_FOLDERS
            = new string[] { "org", "auth", "portal", "workflow", "services" };

        private OutputWindowPane _outputWindowPane;

        private string _bizAssemblyPath;
        private string _webPath;
        private string _webUrl;
        private string _bizConfig;
        /// <summary>
        /// Filled by CopyFiles, then read by SyncFiles and by GetSyncItemCopyPath on watcher
        /// threads.
        /// </summary>
        private List<DebugProject> _debugProjects;

        private bool _syncInited = false;
        private System.Timers.Timer _fileSyncTimer;
        /// <summary>
        /// Keyed by the full source path as the watcher reports it. The dictionary is also the lock
        /// shared between watcher callbacks and the timer thread. It is never cleared, so entries
        /// from earlier runs remain.
        /// </summary>
        private Dictionary<string, SyncItem> _syncItems;
        private List<FileSystemWatcher> _fileWatchers;

        /// <summary>
        /// Set only after every start step has succeeded, so the timer does nothing during a failed
        /// or partial start.
        /// </summary>
        private bool _tDebuging = false;

        protected override uint GetCommandID()
        {
            return PkgCmdIDList.cmdidTDebug;
        }

        protected override bool CommandVisible()
        {
            // Shown only when the open solution has at least one project.
            return DTE2.Solution.Projects.Count > 0;
        }

        protected override bool CommandEnabled()
        {
            // Enabled only in design mode, so it cannot be started while a debug session is
            // already running.
            return DTE2.Debugger.CurrentMode == dbgDebugMode.dbgDesignMode;
        }

        protected override void CommandExecute()
        {
            string appInstallPath = Package.AppOptions.AppInstallPath;
            string appAddress = Package.AppOptions.Address;
            string appPort = Package.AppOptions.Port;

            // Invalid settings open the options page and return before any field is changed.
            if (VerifyConfig(appInstallPath, appAddress, appPort) == false)
            {
                Package.ShowOptionPage(typeof(AppOptions));
                return;
            }

            _debugProjects = new List<DebugProject>();
            _bizAssemblyPath = Path.Combine(appInstallPath, "applications\\valrelio-default\\Biz\\Assembly\\System");
            _webPath = Path.Combine(appInstallPath, @"applications\valrelio-default\web");
            _webUrl = string.Format("http://{0}:{1}", appAddress, appPort);
            _bizConfig = Path.Combine(appInstallPath, @"applications\valrelio-default\Biz\biz.config");

            _outputWindowPane = Package.GetOutputWindow(false, "T平台调试");
            _outputWindowPane.Clear();
            try
            {
                OutputMessage("正在启动T平台调试");
                OutputMessage("Web地址: {0}", _webUrl);
                OutputMessage("Web目录: {0}", _webPath);

                // Saving first puts editor changes on disk, so NeedBuild sees their new timestamps
                // and the watched website files match what the user sees.
                DTE2.Documents.SaveAll();

                // The order matters: CopyFiles fills _debugProjects, which SyncFiles and
                // GetSyncItemCopyPath need. Attaching after the copy means the worker process
                // loads the freshly deployed files.
                CheckAppDebugMode();
                CopyFiles();
                AttachToW3WP();
                SyncFiles();

                _tDebuging = true;
                OutputMessage("\nT平台调试成功启动");
            }
            catch (Exception ex)
            {
                UIUtils.ShowError(ex.Message);
                OutputMessage(Environment.NewLine + ex.Message);
                OutputMessage("T平台调试失败");
                // A failure after the attach has succeeded leaves the debugger out of design mode.
                // In that case Break pauses the attached session.
                if (DTE2.Debugger.CurrentMode != dbgDebugMode.dbgDesignMode)
                {
                    DTE2.Debugger.Break(true);
                }
            }
        }

        /// <summary>
        /// Returns quietly when the biz config is missing or has no appSettings element. A prompt
        /// is shown only when an existing debug value disagrees with the option. All four settings
        /// are then added or updated.
        /// </summary>
        private void CheckAppDebugMode()
        {
            if (!File.Exists(_bizConfig))
                return;

            XDocument xdoc = XDocument.Load(_bizConfig);
            const string rootPath = @"n:application/n:system/n:appSettings";
            const string xpath = @"n:application/n:system/n:appSettings/n:appSetting[@name=""debug""]";

            // The config elements live in a default namespace, so every XPath uses the prefix n
            // bound to it. Unprefixed paths would match nothing.
            XmlNamespaceManager nsManager = new XmlNamespaceManager(xdoc.CreateReader().NameTable);
            nsManager.AddNamespace("n", "http://www.vendor.example/valrelio/6.0/xsd");

            XElement settingsRoot = xdoc.XPathSelectElement(rootPath, nsManager);
            if (settingsRoot == null)
            {
                return;
            }

            XElement debugNode = xdoc.XPathSelectElement(xpath, nsManager);

            // With no debug entry and the option off, the file is left untouched, so turning
            // debugging off never adds these settings.
            if (debugNode == null && !Package.TDebugOptions.AppDebugMode)
                return;

            if (debugNode != null)
            {
                if (Package.TDebugOptions.AppDebugMode && debugNode.Value.ToLower() != "true")
                {
                    string message = "平台站点将被设为Debug模式运行，Web服务器将被重启" + "\n" +
                            "要想改变此设置，请访问 [ 工具 -> 选项 -> T平台插件 -> 调试 ]";
                    UIUtils.ShowPrompt(message);
                }
                else if (!Package.TDebugOptions.AppDebugMode && debugNode.Value.ToLower() == "true")
                {
                    string message = "平台站点将被取消Debug模式，Web服务器将被重启" + "\n" +
                            "要想改变此设置，请访问 [ 工具 -> 选项 -> T平台插件 -> 调试 ]";
                    UIUtils.ShowPrompt(message);
                }
            }

            //debug:
            bool changed = false;
            string debugValue = Package.TDebugOptions.AppDebugMode ? "true" : "false";
            string debugUserID = Package.TDebugOptions.AppDebugUserID;
            string debugUserCode = Package.TDebugOptions.AppDebugUserCode;
            string debugUserName = Package.TDebugOptions.AppDebugUserName;

            // Each call runs separately and not inside one combined condition, so all four
            // settings are written even after the first reports a change.
            if (AddAppSetting(settingsRoot, "debug", debugValue, nsManager))
                changed = true;
            if (AddAppSetting(settingsRoot, "debugUserID", debugUserID, nsManager))
                changed = true;
            if (AddAppSetting(settingsRoot, "debugUserCode", debugUserCode, nsManager))
                changed = true;
            if (AddAppSetting(settingsRoot, "debugUserName", debugUserName, nsManager))
                changed = true;

            // The file is saved only when a value was added or changed, so an unchanged config is
            // not rewritten.
            if (changed)
                xdoc.Save(_bizConfig);
        }

        /// <summary>
        /// Returns true when it created the element or changed its text. For example, an existing
        /// debug entry holding "false", given "true", is updated and returns true. The comparison
        /// here is case-sensitive, unlike the lowercased check in CheckAppDebugMode.
        /// </summary>
        private bool AddAppSetting(XElement parent, string name, string value, XmlNamespaceManager namespaceManager)
        {
            XElement xnode = parent.XPathSelectElement(string.Format(@"n:appSetting[@name=""{0}""]", name), namespaceManager);
            if (xnode == null)
            {
                XNamespace ns = "http://www.vendor.example/valrelio/6.0/xsd";
                // The new element is created in the config's namespace so that later lookups with
                // prefix n find it.
                xnode = new XElement(ns + "appSetting", value);
                xnode.SetAttributeValue("name", name);
                parent.Add(xnode);

                return true;
            }

            if (xnode.Value != value)
            {
                xnode.Value = value;
                return true;
            }

            return false;
        }

        /// <summary>
        /// The worker process may not exist until the site gets a request. So it sends an
        /// asynchronous request and polls up to 10 times, 100 ms apart (about one second), and
        /// throws if no matching process is found.
        /// </summary>
        private void AttachToW3WP()
        {
            OutputMessage("\n正在挂接IIS进程w3wp.exe...");

            int processID = GetW3WPProcessID();

            for (int i = 0; ((processID == -1) && (i < 10)); ++i)
            {
                WebClient webClient = new WebClient();
                // The response is never read; the request only makes IIS start a worker process
                // for the site.
                webClient.DownloadStringAsync(new Uri(_webUrl), null);
                System.Threading.Thread.Sleep(100);

                processID = GetW3WPProcessID();
            }

            if (processID == -1)
            {
                throw new Exception(string.Format("无法启动T平台调试，找不到指定的的平台站点对应的w3wp进程" + 
                    "\n" + "Web地址: {0}" + "\n" + "Web目录: {1}", _webUrl, _webPath));
            }

            // attach to the process identified by the processID.
            EnvDTE80.Debugger2 debugger = DTE2.Debugger as Debugger2;
            // The transport and the two debug engines are looked up by the display names given in
            // these strings, and the process is attached with both engines.
            Transport transport = debugger.Transports.Item("默认值");
            Engine[] engines = new Engine[] { transport.Engines.Item(@"托管(4.0 版)"), transport.Engines.Item("T-SQL") };
            Processes processes = debugger.GetProcesses(transport, "");

            EnvDTE80.Process2 process2;
            // Only the process whose ID was found is attached. If it is not in the list, nothing
            // is attached and no message is written.
            foreach (Process process in processes)
            {
                process2 = (Process2)process;
                if (process2.ProcessID == processID)
                {
                    process2.Attach2(engines);
                    OutputMessage("挂接IIS进程w3wp.exe成功, 进程ID: {0}", processID);
                    break;
                }
            }
        }

        /// <summary>
        /// Queries WMI for all w3wp.exe processes. From each command line it reads the config path
        /// given after -h, and it returns the first process whose config hosts _webPath, or -1 if
        /// none does.
        /// </summary>
        private int GetW3WPProcessID()
        {
            int processID = -1;

            // connect to the management scope of \\root\cimv2
            SelectQuery selector = new SelectQuery("select CommandLine, ProcessId from Win32_Process where name = 'w3wp.exe'");
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(selector))
            {
                foreach (ManagementObject queryObj in searcher.Get())
                {
                    string commandLine = Convert.ToString(queryObj.Properties["CommandLine"].Value);
                    if (!string.IsNullOrEmpty(commandLine))
                    {
                        int index = commandLine.IndexOf("-h \"");
                        if (index != -1)
                        {
                            // Skips the four characters -h, space and quote. For a command line
                            // containing -h "C:\x\applicationHost.config", the substring runs up
                            // to the next quote and yields C:\x\applicationHost.config.
                            index += 4;

                            int index2 = commandLine.IndexOf("\"", index);
                            string configPath = commandLine.Substring(index, index2 - index);
                            if (ConfigContainsWebsite(configPath, _webPath))
                            {
                                processID = int.Parse(queryObj.Properties["ProcessId"].Value.ToString());
                                break;
                            }
                        }
                    }
                }
            }

            return processID;
        }

        /// <summary>
        /// Loads the given IIS config and looks for any root virtual directory of a site's root
        /// application whose physicalPath equals webPath. The comparison is on the whole string and
        /// ignores case.
        /// </summary>
        private bool ConfigContainsWebsite(string configPath, string webPath)
        {
            if (!File.Exists(configPath))
            {
                return false;
            }

            XDocument xdoc = XDocument.Load(configPath);
            const string xpath = @"configuration/system.applicationHost/sites/site/application[@path=""/""]/virtualDirectory[@path=""/""]";

            bool ret = false;
            foreach (XElement xe in xdoc.XPathSelectElements(xpath))
            {
                XAttribute xa = xe.Attribute("physicalPath");
                if (xa != null)
                {
                    string path = xa.Value;
                    if (string.Compare(path, webPath, true) == 0)
                    {
                        ret = true;
                        break;
                    }
                } 
            }
            return ret;
        }

        /// <summary>
        /// Handles every solution project that has a file path. It works out the output dll and
        /// pdb, picks a target by name, builds when NeedBuild says so, and copies files that
        /// differ. Each such project is added to _debugProjects, whether or not a copy happened.
        /// </summary>
        private void CopyFiles()
        {
            OutputMessage("\n正在部署dll和pdb到调试服务器...");

            IVsSolution solution = Package.GetVSService(typeof(IVsSolution)) as IVsSolution;
            EnvDTE.Project[] projects = solution.GetProjects();

            string name;
            string targetFolder;
            DebugProject dp;

            foreach (EnvDTE.Project project in projects)
            {
                // Projects with no full name have no project file to take outputs from, so they
                // are skipped.
                if (string.IsNullOrEmpty(project.FullName))
                    continue;

                name = Path.GetFileNameWithoutExtension(project.FullName);
                targetFolder = Path.GetFullPath(project.GetOutputPath());

                dp = new DebugProject();
                dp.Name = name;
                dp.ProjectPath = Path.GetDirectoryName(project.FullName);
                dp.Dll = Path.Combine(targetFolder, name + ".dll");
                dp.Pdb = Path.Combine(targetFolder, name + ".pdb");

                // For example, Foo.Biz and Foo.Metadata go to the biz assembly folder. Foo.Web, or
                // either of the two runtime assemblies, go to the web bin folder.
                if ((name.EndsWith(".Metadata") || name.EndsWith(".Biz")) && name != RUNTIME_BIZ && name != RUNTIME_METADATA)
                {
                    dp.DllCopyTo = Path.Combine(_bizAssemblyPath, name + ".dll");
                    dp.PdbCopyTo = Path.Combine(_bizAssemblyPath, name + ".pdb");
                }
                else
                {
                    dp.DllCopyTo = Path.Combine(_webPath, "bin", name + ".dll");
                    dp.PdbCopyTo = Path.Combine(_webPath, "bin", name + ".pdb");
                }

                if (dp.NeedBuild())
                {
                    OutputMessage("正在编译项目 [{0}]", name);

                    // The old dll is deleted before building. If it is locked, the failure is
                    // reported as a file-in-use error instead of a build failure.
                    if (File.Exists(dp.Dll))
                    {
                        try
                        {
                            File.Delete(dp.Dll);
                        }
                        catch (Exception)
                        {
                            throw new Exception(string.Format("编译失败，目标文件被占用: [{0}]", dp.Dll));
                        }
                    }

                    if (project.Build() == false)
                    {
                        throw new Exception(string.Format("编译失败，无法启动T平台调试"));
                    }
                }

                // IsSameFile compares only size and last write time, so an unchanged output is not
                // copied again on the next run.
                if (File.Exists(dp.Dll) && !IsSameFile(dp.Dll, dp.DllCopyTo))
                {
                    OutputMessage("复制文件 [{0}] 到 [{1}]", dp.Dll, dp.DllCopyTo);
                    File.Copy(dp.Dll, dp.DllCopyTo, true);
                }
                if (File.Exists(dp.Pdb) && !IsSameFile(dp.Pdb, dp.PdbCopyTo))
                {
                    OutputMessage("复制文件 [{0}] 到 [{1}]", dp.Pdb, dp.PdbCopyTo);
                    File.Copy(dp.Pdb, dp.PdbCopyTo, true);
                }

                _debugProjects.Add(dp);
            }

            OutputMessage("部署dll和pdb成功");
        }

        /// <summary>
        /// On the first run it creates the dictionary, the watcher list and the one-second timer.
        /// Later runs reuse them and only rebuild the watchers for the current website projects.
        /// </summary>
        private void SyncFiles()
        {
            OutputMessage("\n正在启用WebSite项目中的文件同步...");

            if (!_syncInited)
            {
                _syncItems = new Dictionary<string, SyncItem>();
                _fileWatchers = new List<FileSystemWatcher>();

                // Elapsed runs on a thread-pool thread, which is why _syncItems is read and
                // written under a lock.
                _fileSyncTimer = new System.Timers.Timer(1000);
                _fileSyncTimer.Elapsed += new ElapsedEventHandler(_fileSyncTimer_Elapsed);
                _fileSyncTimer.Start();

                _syncInited = true;
            }

            //existed watchers
            foreach (FileSystemWatcher fsw in _fileWatchers)
            {
                fsw.EnableRaisingEvents = false;
                fsw.Dispose();
            }
            _fileWatchers.Clear();

            //new watchers
            foreach (DebugProject dp in _debugProjects)
            {
                if (dp.IsWebSiteProject)
                {
                    // One recursive watcher per website project folder. All four events go to one
                    // handler.
                    FileSystemWatcher watcher = new FileSystemWatcher(dp.ProjectPath);
                    watcher.Changed += new FileSystemEventHandler(watcher_Changed);
                    watcher.Deleted += new FileSystemEventHandler(watcher_Changed);
                    watcher.Created += new FileSystemEventHandler(watcher_Changed);
                    watcher.Renamed += new RenamedEventHandler(watcher_Changed);

                    watcher.IncludeSubdirectories = true;
                    watcher.EnableRaisingEvents = true;
                    _fileWatchers.Add(watcher);

                    OutputMessage("[{0}] 项目中的文件将被同步", dp.Name);
                }
            }
            if (_fileWatchers.Count == 0)
            {
                OutputMessage("没有需要同步的WebSite项目");
            }

            OutputMessage("启用WebSite项目中的文件同步成功");
        }

        /// <summary>
        /// Runs on watcher threads. A rename is recorded as a delete of the old path plus a change
        /// at the new path.
        /// </summary>
        private void watcher_Changed(object sender, FileSystemEventArgs e)
        {           
            lock (_syncItems)
            {
                if (e.ChangeType == WatcherChangeTypes.Renamed)
                {
                    string oldPath = (e as RenamedEventArgs).OldFullPath;
                    MarkDirty(oldPath, true);
                    MarkDirty(e.FullPath, false);
                }
                else
                {
                    MarkDirty(e.FullPath, e.ChangeType == WatcherChangeTypes.Deleted);
                }
            }
        }

        /// <summary>
        /// The caller holds the lock. A path gets an entry only if GetSyncItemCopyPath gives it a
        /// target; later events update that entry in place. Several events for one path before a
        /// timer tick collapse into its latest state. The type is sampled now, so a deleted path
        /// becomes Unknown.
        /// </summary>
        private void MarkDirty(string fullPath, bool deleted)
        {
            SyncItem item = null;
            _syncItems.TryGetValue(fullPath, out item);
            if (item == null)
            {
                string copyPath = GetSyncItemCopyPath(fullPath);
                if (string.IsNullOrEmpty(copyPath))
                {
                    return;
                }

                item = new SyncItem();
                item.SrcPath = fullPath;
                item.DestPath = copyPath;
                _syncItems[fullPath] = item;
            }

            item.ItemType = GetSyncItemType(fullPath);
            item.Deleted = deleted;
            item.IsDirty = true;
        }

        private SyncItemType GetSyncItemType(string fullPath)
        {
            if (File.Exists(fullPath))
            {
                return SyncItemType.File;
            }
            else if (Directory.Exists(fullPath))
            {
                return SyncItemType.Directory;
            }
            else
            {
                return SyncItemType.Unknown;
            }
        }

        /// <summary>
        /// Processes every dirty item. Any exception for an item is caught and ignored, and the
        /// item is still marked clean, so it is tried again only after another change event.
        /// </summary>
        private void _fileSyncTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (!_tDebuging)
                return;
            // The timer keeps firing after a session ends; this flag stops all syncing once the
            // debugger returns to design mode, and the next command run sets it again.
            _tDebuging = DTE2.Debugger.CurrentMode != dbgDebugMode.dbgDesignMode;
            if (!_tDebuging)
            {
                OutputMessage("T平台调试结束");
                return;
            }
 
            string path;
            lock (_syncItems)
            {
                foreach (SyncItem item in _syncItems.Values)
                {
                    if (item.IsDirty)
                    {
                        if (item.Deleted)
                        {
                            try
                            {
                                // A deleted source removes the matching target, recursively when
                                // it is a directory. A target that is already gone is left alone.
                                if (Directory.Exists(item.DestPath))
                                {
                                    Directory.Delete(item.DestPath, true);
                                    OutputMessage("文件同步: 已删除目录 [{0}]", item.DestPath);
                                }
                                else if (File.Exists(item.DestPath))
                                {
                                    File.Delete(item.DestPath);
                                    OutputMessage("文件同步: 已删除文件 [{0}]", item.DestPath);
                                }
                            }
                            catch (Exception ex) { }
                        }
                        else
                        {
                            try
                            {
                                // For a directory this only makes sure the target exists. Its
                                // files arrive through their own change events.
                                if (item.ItemType == SyncItemType.Directory)
                                {
                                    if (!Directory.Exists(item.DestPath))
                                    {
                                        Directory.CreateDirectory(item.DestPath);
                                        OutputMessage("文件同步: 已创建目录 [{0}]", item.DestPath);
                                    }
                                }
                                else
                                {
                                    // The parent folder is created first, since a file may sit in
                                    // a folder that has not been synced yet. Items of Unknown type
                                    // also take this branch.
                                    path = Path.GetDirectoryName(item.DestPath);
                                    if (!Directory.Exists(path))
                                    {
                                        Directory.CreateDirectory(path);
                                        OutputMessage("文件同步: 已创建目录 [{0}]", path);
                                    }

                                    File.Copy(item.SrcPath, item.DestPath, true);
                                    OutputMessage("文件同步: 已同步文件 [{0}]", item.DestPath);
                                }
                            }
                            catch (Exception ex) { }
                        }

                        item.IsDirty = false;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the target path under _webPath, or an empty string meaning "do not sync". Paths
        /// are filtered by extension, by escaped folder segments, by website project, by top-level
        /// file and by first-level app folder, in that order.
        /// </summary>
        private string GetSyncItemCopyPath(string fullPath)
        {
            string path = fullPath.ToLower();

            //escape文件类型
            foreach (string ext in ESCAPE_FILE_EXT)
            {
                if (path.EndsWith(ext))
                {
                    return "";
                }
            }

            //escape特定目录
            path = fullPath.ToLower() + Path.DirectorySeparatorChar;
            foreach (string folder in ESCAPE_FOLDERS)
            {
                if (
                    path.Contains(Path.DirectorySeparatorChar + folder + Path.DirectorySeparatorChar))
                {
                    return "";
                }
            }

            //web项目
            foreach (DebugProject dp in _debugProjects)
            {
                if (!dp.IsWebSiteProject)
                    continue;

                // This is a case-sensitive substring test on the project folder path, not a prefix
                // check.
                if (fullPath.Contains(dp.ProjectPath))
                {
                    // For example, with project folder C:\src\MyWebSite, the file
                    // C:\src\MyWebSite\css\a.css gives subPath css\a.css, and the target becomes
                    // _webPath\css\a.css.
                    string subPath = fullPath.Replace(dp.ProjectPath, "").TrimStart(Path.DirectorySeparatorChar).TrimEnd(Path.DirectorySeparatorChar);
                    
                    if (!subPath.Contains(Path.DirectorySeparatorChar))
                    {
                        // Entries at the project's top level are skipped when they are existing
                        // files or contain a dot, for example web.config. A top-level folder such
                        // as css still passes.
                        if (File.Exists(fullPath) || subPath.Contains("."))
                        {
                            return "";
                        }
                    }

                    path = subPath.ToLower();
                    // Only the first segment is checked. For example, org\page.aspx gives org,
                    // which is in APP_FOLDERS, so the file is not synced.
                    string path1 = path.Split(Path.DirectorySeparatorChar).FirstOrDefault();
                    foreach (string folder in APP_FOLDERS)
                    {
                        if (path1 == folder)
                        {
                            return "";
                        }
                    }

                    return Path.Combine(_webPath, subPath);
                }
            }

            return "";
        }

        /// <summary>
        /// Runs the checks in order and stops at the first failure with a prompt: required values
        /// present, local address, rooted non-UNC path, existing folder, and folder writable.
        /// </summary>
        private bool VerifyConfig(string appInstallPath, string appAddress, string appPort)
        {
            if (string.IsNullOrEmpty(appInstallPath) || string.IsNullOrEmpty(appAddress) || string.IsNullOrEmpty(appPort))
            {
                string message = "运行T平台调试之前必须设置 [平台站点]";
                UIUtils.ShowPrompt(message);
                return false;
            }

            if (!IsLocalAddress(appAddress))
            {
                string message = string.Format(
                    "您设置的平台站点地址为: {0}" + "\n" +
                    "目前T平台调试只支持本机调试，无法启动", appAddress);
                UIUtils.ShowPrompt(message);
                return false;
            }

            // UNC paths start with \\ and count as rooted, so they need their own test.
            if (!Path.IsPathRooted(appInstallPath) || appInstallPath.StartsWith(@"\\"))
            {
                string message = string.Format(
                    "您设置的平台站点安装路径为: {0}" + "\n" +
                    "必须配置为本机的绝对路径才能启动调试", appInstallPath);
                UIUtils.ShowPrompt(message);
                return false;
            }

            if (!Directory.Exists(appInstallPath))
            {
                string message = string.Format(
                    "您设置的平台站点安装路径为: {0}" + "\n" +
                    "此目录不存在，无法启动调试", appInstallPath);
                UIUtils.ShowPrompt(message);
                return false;
            }

            // Writability is tested by creating and deleting a randomly named subfolder, which
            // cannot clash with an existing one.
            string tempDir = Path.Combine(appInstallPath, Path.GetRandomFileName());
            try
            {
                Directory.CreateDirectory(tempDir);
                Directory.Delete(tempDir);
            }
            catch (Exception ex)
            {
                string message = string.Format(
                    "您设置的平台站点安装路径为: {0}" + "\n" +
                    "此目录没有写入权限，无法启动调试", appInstallPath);
                UIUtils.ShowPrompt(message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes to the output pane and the status bar. It uses the pane set in CommandExecute,
        /// including when called from the timer thread.
        /// </summary>
        private void OutputMessage(string msg, params object[] args)
        {
            _outputWindowPane.OutputString(string.Format(msg, args) + Environment.NewLine);
            Package.ShowPromptInStatusBar(string.Format(msg, args));
        }

        private bool IsLocalAddress(string appAddress)
        {
            if (appAddress == "127.0.0.1" || string.Compare(appAddress, "localhost", true) == 0)
                return true;

            string localName = Dns.GetHostName();
            if (string.Compare(appAddress, localName, true) == 0)
                return true;

            //检查本地IP 
            IPAddress[] ips = Dns.GetHostAddresses(localName);
            foreach (IPAddress ip in ips)
            {
                if (ip == IPAddress.Loopback)
                    continue;
                if (ip.AddressFamily != AddressFamily.InterNetwork)
                    continue;

                if (appAddress == ip.ToString())
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Treats files as the same when they have equal length and equal last write time; contents
        /// are not read. It returns false if either file is missing, so a missing target is always
        /// copied.
        /// </summary>
        private bool IsSameFile(string sourceFile, string destFile)
        {
            if (!File.Exists(sourceFile) || !File.Exists(destFile))
                return false;

            FileInfo fi1 = new FileInfo(sourceFile);
            FileInfo fi2 = new FileInfo(destFile);
            if (fi1.Length == fi2.Length)
            {
                if (fi1.LastWriteTime.Equals(fi2.LastWriteTime))
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Holds one solution project's folder, its output files and their copy targets, and decides
    /// whether it needs a build.
    /// </summary>
    internal class DebugProject
    {
        public string Name { get; set; }
        public string ProjectPath { get; set; }

        public string Dll { get; set; }

        public string Pdb { get; set; }

        public string DllCopyTo { get; set; }

        public string PdbCopyTo { get; set; }

        /// <summary>
        /// Returns true if the dll or pdb is missing, or if any project file outside escaped
        /// folders and extensions is newer than the dll. For example, a dll changed at 10:00 and a
        /// source saved at 10:05 gives true.
        /// </summary>
        public bool NeedBuild()
        {
            if (string.IsNullOrEmpty(Dll) || !File.Exists(Dll))
            {
                return true;
            }

            if (string.IsNullOrEmpty(Pdb) || !File.Exists(Pdb))
            {
                return true;
            }

            DateTime dllLastChanged = GetFileLastChangeTime(Dll);
            foreach (string file in GetFilesToCheck(ProjectPath))
            {
                if (GetFileLastChangeTime(file) > dllLastChanged)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Uses the later of creation time and write time, so a file whose creation time is newer
        /// than its write time still counts as changed.
        /// </summary>
        private DateTime GetFileLastChangeTime(string file)
        {
            DateTime ctime = File.GetCreationTime(file);
            DateTime wtime = File.GetLastWriteTime(file);
            return ctime > wtime ? ctime : wtime;
        }

        /// <summary>
        /// Case-insensitive suffix test; for example, MyWebSite gives true.
        /// </summary>
        public bool IsWebSiteProject
        {
            get
            {
                return Name.ToLower().EndsWith("website");
            }
        }

        /// <summary>
        /// Recurses into subfolders, skipping any folder whose lowercased name is in ESCAPE_FOLDERS
        /// at any level, then drops files with escaped extensions.
        /// </summary>
        private IEnumerable<string> GetFilesToCheck(string path)
		{
            List<string> ret = new List<string>();
            ret.AddRange(Directory.EnumerateFiles(path, "*.*", SearchOption.TopDirectoryOnly));

            string folderName;
            bool escaped;
            foreach (string dir in Directory.EnumerateDirectories(path, "*", SearchOption.TopDirectoryOnly))
            {
                folderName = Path.GetFileName(dir).ToLower();
                escaped = false;
                foreach (string folder in TDebugCmd.ESCAPE_FOLDERS)
                {
                    if (folderName == folder)
                    {
                        escaped = true;
                        break;
                    }
                }
                if (!escaped)
                {
                    ret.AddRange(GetFilesToCheck(dir));
                }
            }

            return ret.Where(file =>
            { 
                string fileName = file.ToLower();
                foreach (string ext in TDebugCmd.ESCAPE_FILE_EXT)
                {
                    if (fileName.EndsWith(ext))
                    {
                        return false;
                    }
                }
                return true;
            });
        }        
    }

    /// <summary>
    /// The pending sync state of one watched source path. Watcher callbacks set IsDirty, and the
    /// timer clears it after acting on the item.
    /// </summary>
    internal class SyncItem
    {
        public SyncItemType ItemType { get; set; }
        public string SrcPath { get; set; }
        public string DestPath { get; set; }
        public bool Deleted { get; set; }

        public bool IsDirty { get; set; }
    }
}
