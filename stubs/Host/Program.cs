// Stands in for Visual Studio (the host): loads DesignerPackage, serves its services and runs typed commands.
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.Win32;

namespace StudioHost
{
    internal static class Program
    {
        private const string PackageAssembly = "VALRELIO.Studio.VSExtension.Designer";
        private const string PackageTypeName = "VALRELIO.Studio.VSExtension.Designer.DesignerPackage";

        internal static ServiceProvider Services = new ServiceProvider();
        internal static object Package;
        internal static Type PackageType;
        internal static Shell Shell = new Shell();
        internal static Solution Solution = new Solution();
        private static TextReader _input;
        private static readonly Stack<string> _pushedBack = new Stack<string>();
        internal static readonly Queue<MethodInvoker> Posted = new Queue<MethodInvoker>();
        private static bool _quit;
        private static bool _busy;
        private static bool _loaded;

        [STAThread]
        public static int Main(string[] args)
        {
            Session(args.Length > 0 ? new StreamReader(args[0]) : Console.In);
            Environment.Exit(0);
            return 0;
        }

        /// <summary>The IDE's session: the typed commands read from input, until they end or quit.</summary>
        internal static void Session(TextReader input)
        {
            _input = input;
            Application.EnableVisualStyles();

            // The keys Visual Studio itself has; the package adds its own under them.
            Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\VisualStudio\10.0").Close();
            Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\VisualStudio\10.0_Config").Close();

            Shell.AddServices(Services);
            Solution.AddServices(Services);
            Dte.AddServices(Services);
            Hooks.Install();

            // The IDE's message loop: each tick runs the next typed command, or, while a modal dialog is open
            // (whoever opened it), applies the next line to that dialog.
            Nest(Application.Run);
        }

        /// <summary>
        /// Runs an action with a timer of its own ticking Step: a WinForms timer does not tick again while its own
        /// tick runs, so each action that may block in a modal dialog brings the timer for that dialog's loop.
        /// </summary>
        internal static void Nest(MethodInvoker action)
        {
            using (var timer = new Timer { Interval = 10 })
            {
                timer.Tick += delegate { Step(); };
                timer.Start();
                try
                {
                    action();
                }
                finally
                {
                    timer.Stop();
                }
            }
        }

        private static void Step()
        {
            if (Dialogs.Tick() || _busy)
            {
                return;
            }
            _busy = true;
            try
            {
                if (!_loaded)
                {
                    _loaded = true;
                    Nest(LoadPackage);
                    return;
                }
                if (Posted.Count > 0)
                {
                    Nest(Posted.Dequeue());
                    return;
                }
                string line = _quit ? null : NextLine();
                if (line == null)
                {
                    Application.ExitThread();
                    return;
                }
                Echo(line);
                Nest(delegate { Run(line); });
            }
            finally
            {
                _busy = false;
            }
        }

        private static void LoadPackage()
        {
            try
            {
                Assembly assembly = Assembly.Load(PackageAssembly);
                PackageType = assembly.GetType(PackageTypeName, false);
                if (PackageType == null)
                {
                    Console.WriteLine("[host] {0} holds no DesignerPackage: nothing loaded", PackageAssembly);
                    return;
                }
                Package = Activator.CreateInstance(PackageType);
                Shell.ReadRegistration(PackageType);
                // SetSite runs the package's Initialize.
                ((IVsPackage)Package).SetSite(Services);
                Console.WriteLine("[host] package {0} loaded", PackageType.Name);
            }
            catch (Exception e)
            {
                Console.WriteLine("[host] package failed to load: {0}", Describe(e));
            }
        }

        internal static Exception Inner(Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null)
            {
                e = e.InnerException;
            }
            return e;
        }

        /// <summary>An error as the IDE reports it: type and message, and where it came from (the first frames).</summary>
        internal static string Describe(Exception e)
        {
            return string.Join(Environment.NewLine, Inner(e).ToString().Split('\n').Take(6).Select(l => l.TrimEnd('\r')));
        }

        internal static string NextLine()
        {
            if (_pushedBack.Count > 0)
            {
                return _pushedBack.Pop();
            }
            string line;
            while ((line = _input.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length > 0 && !line.StartsWith("#"))
                {
                    return line;
                }
            }
            return null;
        }

        /// <summary>Shows the line the user typed, once it is acted on.</summary>
        internal static void Echo(string line)
        {
            Console.WriteLine("> " + line);
        }

        internal static void PushBack(string line)
        {
            _pushedBack.Push(line);
        }

        /// <summary>A message box: prints it and takes the answer from the next line ("answer yes"), else the default button.</summary>
        internal static string Ask(string title, string text, string[] buttons, int defaultButton)
        {
            Console.WriteLine("[message] {0}{1} [{2}]", string.IsNullOrEmpty(title) ? "" : title + ": ", text, string.Join("/", buttons));
            string line = NextLine();
            if (line != null && line.StartsWith("answer ", StringComparison.OrdinalIgnoreCase))
            {
                Echo(line);
                string answer = line.Substring(7).Trim().ToLowerInvariant();
                if (buttons.Contains(answer))
                {
                    return answer;
                }
                Console.WriteLine("[host] no button '{0}'", answer);
            }
            else if (line != null)
            {
                PushBack(line);
            }
            return buttons[Math.Min(defaultButton, buttons.Length - 1)];
        }

        private static void Run(string line)
        {
            string[] words = line.Split(new[] { ' ' }, 2);
            string verb = words[0].ToLowerInvariant();
            string rest = words.Length > 1 ? words[1].Trim() : "";
            try
            {
                switch (verb)
                {
                    case "open":
                        Solution.Open(Path.GetFullPath(rest));
                        break;
                    case "new":
                        NewProject(rest);
                        break;
                    case "closesolution":
                        Solution.Close();
                        break;
                    case "tree":
                        Solution.PrintTree();
                        break;
                    case "select":
                        Solution.Select(rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
                        break;
                    case "node":
                        NodeCommand(rest);
                        break;
                    case "menu":
                        MenuCommand(uint.Parse(rest));
                        break;
                    case "addin":
                        AddinOpenCommand(rest);
                        break;
                    case "call":
                        CallByName(rest);
                        break;
                    case "edit":
                        Shell.Edit(rest);
                        break;
                    case "save":
                        Shell.Save(rest);
                        break;
                    case "saveall":
                        Solution.SaveSolutionElement(0, null, 0);
                        break;
                    case "close":
                        Shell.Close(rest);
                        break;
                    case "toolwindow":
                        ShowToolWindow(rest);
                        break;
                    case "navtree":
                        Navigator.PrintTree();
                        break;
                    case "navaction":
                        Navigator.Action(rest);
                        break;
                    case "rename":
                        // F2 on a node: rename [<item>] <new name> (the selected node when no item is given).
                        string[] parts = rest.Split(new[] { ' ' }, 2);
                        if (parts.Length == 2)
                        {
                            Solution.Select(new[] { parts[0] });
                        }
                        // As VS: only a node that gives an edit label can be renamed.
                        object label;
                        int labelled = Solution.SelectedHierarchy.GetProperty(Solution.SelectedItems[0], (int)__VSHPROPID.VSHPROPID_EditLabel, out label);
                        if (labelled < 0 || label == null)
                        {
                            // E_INVALIDARG: the hierarchy has no such item.
                            Console.WriteLine(labelled == unchecked((int)0x80070057) ? "[host] rename: no node {0}" : "[host] rename: node {0} cannot be renamed", parts.Length == 2 ? parts[0] : "selected");
                            break;
                        }
                        Shell.ErrorCheck(Solution.SelectedHierarchy.SetProperty(Solution.SelectedItems[0], (int)__VSHPROPID.VSHPROPID_EditLabel, parts[parts.Length - 1]));
                        break;
                    case "properties":
                        Shell.ShowProperties(rest);
                        break;
                    case "options":
                        Shell.ShowOptions(rest);
                        break;
                    case "set":
                    case "click":
                    case "fields":
                        // On the window last shown (an editor or a tool window), as the user types into it.
                        if (Shell.LastShown == null)
                        {
                            Console.WriteLine("[host] no window is open");
                        }
                        else if (verb == "fields")
                        {
                            Dialogs.PrintFields(Shell.LastShown.Form);
                        }
                        else
                        {
                            Dialogs.Apply(Shell.LastShown.Form, line);
                        }
                        break;
                    case "ok":
                    case "cancel":
                    case "answer":
                        Console.WriteLine("[host] no dialog or message box is open");
                        break;
                    case "quit":
                        // As the IDE closes: the solution (asking to save), then the package.
                        if (Solution.Close())
                        {
                            if (Package != null)
                            {
                                ((IVsPackage)Package).Close();
                            }
                            _quit = true;
                        }
                        break;
                    default:
                        Console.WriteLine("[host] unknown command '{0}' (open, new, closesolution, tree, select, node, menu, addin, call, edit, save, saveall, close, toolwindow, navtree, navaction, options, properties, rename, fields, set, click, ok, cancel, answer, quit)", verb);
                        break;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("[host] {0}: {1}", verb, Describe(e));
            }
            Application.DoEvents();
            Shell.Idle();
        }

        private static void NewProject(string rest)
        {
            // new <folder> <name>: a project from the template the package registered, in <folder>\<name>.
            string[] words = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length != 2 || Shell.ProjectTemplates.Count == 0)
            {
                Console.WriteLine("[host] usage: new <folder> <name> (needs a registered project template)");
                return;
            }
            var template = Shell.ProjectTemplates.First();
            string folder = Path.Combine(Path.GetDirectoryName(PackageType.Assembly.Location), template.Value.Replace('\\', Path.DirectorySeparatorChar));
            string file = Directory.Exists(folder) ? Directory.GetFiles(folder, "*." + Shell.ProjectExtension(template.Key)).FirstOrDefault() : null;
            if (file == null)
            {
                Console.WriteLine("[host] no project template in {0}", folder);
                return;
            }
            // As VS's new project dialog: location <folder>\<name>\ and the name with the template's extension.
            string location = Path.Combine(Path.GetFullPath(words[0]), words[1]) + Path.DirectorySeparatorChar;
            Solution.CreateFromTemplate(template.Key, file, location, words[1] + Path.GetExtension(file));
        }

        private static void NodeCommand(string rest)
        {
            // node <item>[,<item>...] <cmdid> [std97|std2k|<group guid>]: selects the items and runs the command (the package's
            // node command set unless a group is given) through the hierarchy's IOleCommandTarget, as its context menu does.
            // A trailing shift|alt holds that key while the menu is opened and the command runs.
            string[] words = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string held = words.Last() == "shift" || words.Last() == "alt" ? words.Last() : null;
            if (held != null)
            {
                words = words.Take(words.Length - 1).ToArray();
                HoldKey(held == "shift" ? 0x10 : 0x12, true);
            }
            try
            {
                NodeCommand(words);
            }
            finally
            {
                if (held != null)
                {
                    HoldKey(held == "shift" ? 0x10 : 0x12, false);
                }
            }
        }

        /// <summary>Presses or releases a key in Mono's X11 keyboard state, which Control.ModifierKeys reads.</summary>
        private static void HoldKey(int virtualKey, bool down)
        {
            const BindingFlags any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
            object driver = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI").GetField("driver", any).GetValue(null);
            object keyboard = driver.GetType().GetField("Keyboard", any).GetValue(driver);
            ((byte[])keyboard.GetType().GetField("key_state_table", any).GetValue(keyboard))[virtualKey] = down ? (byte)0x80 : (byte)0;
        }

        private static void NodeCommand(string[] words)
        {
            Solution.Select(words[0].Split(','));
            Guid group = words.Length < 3 ? GuidOf("guidNodeCmdSet") : words[2] == "std97" ? new Guid("5efc7975-14bc-11cf-9b2b-00aa00573819")
                : words[2] == "std2k" ? new Guid("1496a755-94de-11d0-8c3f-00c04fc2aae2") : new Guid(words[2]);
            uint id = uint.Parse(words[1]);
            // std97 Build/Rebuild/Clean Solution (882/883/885): each project's own build (892/893/895, its context menu's),
            // all between the solution's build events; a project's build between its own, as VS raises them.
            bool std97 = group == new Guid("5efc7975-14bc-11cf-9b2b-00aa00573819");
            int solutionBuild = std97 ? Array.IndexOf(new uint[] { 882, 883, 885 }, id) : -1;
            int projectBuild = std97 ? Array.IndexOf(new uint[] { 892, 893, 895 }, id) : -1;
            if (solutionBuild >= 0)
            {
                Dte.BuildEventSource.Raise(EnvDTE.vsBuildScope.vsBuildScopeSolution, (EnvDTE.vsBuildAction)(solutionBuild + 1), () =>
                {
                    foreach (var project in Solution.Projects.OfType<IOleCommandTarget>().ToList())
                    {
                        project.Exec(ref group, new uint[] { 892, 893, 895 }[solutionBuild], 0, IntPtr.Zero, IntPtr.Zero);
                    }
                });
                return;
            }
            // A project that takes no commands of this group (the host's C# project) offers none of them.
            var target = Solution.SelectedHierarchy as IOleCommandTarget;
            var cmds = new[] { new OLECMD { cmdID = id } };
            // As the context menu asks: with an OLECMDTEXT (flags, cwActual, cwBuf, then the text) for a command that
            // gives its own text; the text, when one is given, is what the menu shows.
            const int textChars = 256;
            int textOffset = (int)System.Runtime.InteropServices.Marshal.OffsetOf(typeof(OLECMDTEXT), "rgwz");
            IntPtr cmdText = System.Runtime.InteropServices.Marshal.AllocHGlobal(textOffset + textChars * 2);
            string text;
            try
            {
                System.Runtime.InteropServices.Marshal.WriteInt32(cmdText, (int)OLECMDTEXTF.OLECMDTEXTF_NAME);
                System.Runtime.InteropServices.Marshal.WriteInt32(cmdText, 4, 0);
                System.Runtime.InteropServices.Marshal.WriteInt32(cmdText, 8, textChars);
                if (target != null)
                {
                    target.QueryStatus(ref group, 1, cmds, cmdText);
                }
                int actual = System.Runtime.InteropServices.Marshal.ReadInt32(cmdText, 4);
                text = actual > 1 ? System.Runtime.InteropServices.Marshal.PtrToStringUni(cmdText + textOffset, actual - 1) : null;
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.FreeHGlobal(cmdText);
            }
            if ((cmds[0].cmdf & (uint)OLECMDF.OLECMDF_ENABLED) == 0)
            {
                Console.WriteLine("[host] node command {0} is not enabled on this node", id);
                return;
            }
            if (text != null)
            {
                Console.WriteLine("[host] node command {0}: {1}", id, text);
            }
            int hr = 0;
            if (projectBuild >= 0)
            {
                Dte.BuildEventSource.Raise(EnvDTE.vsBuildScope.vsBuildScopeProject, (EnvDTE.vsBuildAction)(projectBuild + 1), () => hr = target.Exec(ref group, id, 0, IntPtr.Zero, IntPtr.Zero));
            }
            else
            {
                hr = target.Exec(ref group, id, 0, IntPtr.Zero, IntPtr.Zero);
            }
            if (hr < 0)
            {
                Console.WriteLine("[host] node command {0} failed: 0x{1:X8}", id, hr);
            }
        }

        private static void MenuCommand(uint id)
        {
            var mcs = ((System.IServiceProvider)Package).GetService(typeof(IMenuCommandService)) as IMenuCommandService;
            MenuCommand command = mcs == null ? null : mcs.FindCommand(new CommandID(GuidOf("guidMenuCmdSet"), (int)id));
            if (command == null)
            {
                Console.WriteLine("[host] no menu command {0}", id);
                return;
            }
            // The menu asks the command for its state before it is shown (OleMenuCommand's BeforeQueryStatus).
            int status = command.OleStatus;
            if ((status & (int)OLECMDF.OLECMDF_INVISIBLE) != 0 || (status & (int)OLECMDF.OLECMDF_ENABLED) == 0)
            {
                Console.WriteLine("[host] menu command {0} is not enabled", id);
                return;
            }
            command.Invoke();
        }

        /// <summary>
        /// addin &lt;open command&gt; [arg...]: what an add-in does with the studio environment it is handed
        /// (IStudioEnviroment.ExecuteOpenCommand). An arg is true/false (bool), StudioOptionType.&lt;name&gt;, files:a;b
        /// (FileInfo[]), dirs:a;b (List&lt;DirectoryInfo&gt;), or text ("…" for text with spaces).
        /// </summary>
        private static void AddinOpenCommand(string rest)
        {
            var words = System.Text.RegularExpressions.Regex.Matches(rest, "\"([^\"]*)\"|(\\S+)").Cast<System.Text.RegularExpressions.Match>()
                .Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToList();
            var args = words.Skip(1).Select(w => w == "true" || w == "false" ? bool.Parse(w)
                : w.StartsWith("StudioOptionType.") ? Enum.Parse(typeof(VALRELIO.Studio.Extensibility.StudioOptionType), w.Substring(17))
                : w.StartsWith("files:") ? w.Substring(6).Split(';').Select(f => new FileInfo(f)).ToArray()
                : w.StartsWith("dirs:") ? w.Substring(5).Split(';').Select(d => new DirectoryInfo(d)).ToList()
                : (object)w).ToArray();
            var environment = (VALRELIO.Studio.Extensibility.IStudioEnviroment)PackageType.GetProperty("StudioEnviroment", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(Package, null);
            VALRELIO.Studio.Extensibility.ExecuteCommandResult result = environment.ExecuteOpenCommand(words[0], args);
            Console.WriteLine("[addin] {0}: {1}", words[0], result.Success ? "ok " + result.ReturnValue : "failed " + result.ErrorMessage);
        }

        /// <summary>
        /// call &lt;name&gt; [arg]: a command the studio's controls run by name (VSExtensionCmdCall.Execute). The arg is text, or
        /// metadata:&lt;full name&gt; for a metadata object located in the selected project's context.
        /// </summary>
        private static void CallByName(string rest)
        {
            string[] words = rest.Split(new[] { ' ' }, 2);
            object arg = words.Length > 1 ? words[1] : null;
            if (words.Length > 1 && words[1].StartsWith("metadata:"))
            {
                object project = Solution.SelectedHierarchy;
                arg = new VALRELIO.Studio.Common.Context.MetadataLocatedInfo
                {
                    MetadataFullName = words[1].Substring(9),
                    MetadataContext = project == null ? null : (VALRELIO.Studio.Common.Context.StudioContext)project.GetType().GetProperty("StudioContext", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(project, null),
                };
            }
            Type call = PackageType.Assembly.GetType("VALRELIO.Studio.VSExtension.Designer.Commands.VSExtensionCmdCall");
            call.GetMethod("Execute").Invoke(null, new[] { words[0], arg });
        }

        private static void ShowToolWindow(string name)
        {
            Type type = Shell.ToolWindowTypes.FirstOrDefault(t => t.Name == name || t.FullName == name);
            if (type == null)
            {
                Console.WriteLine("[host] no tool window {0} ({1})", name, string.Join(", ", Shell.ToolWindowTypes.Select(t => t.Name)));
                return;
            }
            object pane = PackageType.GetMethod("FindToolWindow", new[] { typeof(Type), typeof(int), typeof(bool) }).Invoke(Package, new object[] { type, 0, true });
            var frame = pane == null ? null : pane.GetType().GetProperty("Frame").GetValue(pane, null) as IVsWindowFrame;
            if (frame == null)
            {
                Console.WriteLine("[host] tool window {0} could not be created", name);
                return;
            }
            frame.Show();
        }

        /// <summary>A command set guid of the package's GuidList (field or property, Guid or string).</summary>
        internal static Guid GuidOf(string name)
        {
            Type list = PackageType.Assembly.GetTypes().First(t => t.Name == "GuidList");
            MemberInfo member = list.GetMember(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).First();
            object value = member is FieldInfo ? ((FieldInfo)member).GetValue(null) : ((PropertyInfo)member).GetValue(null, null);
            return value is Guid ? (Guid)value : new Guid((string)value);
        }
    }
}
