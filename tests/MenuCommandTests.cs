/*
 * Drives the designer package's menu commands, by number and by name, through scripted Host
 * sessions, then checks the output, the printed tree and the files on disk. Most tests start from
 * DemoWithOrder, append their own lines with Script, and cut the output with After before
 * matching. In tree lines, "  *" marks the selected node and "[expanded]" marks an open folder.
 * The IStudio tests first build an App folder with IStudioHost, then put MaintainOptions and
 * NewSolution in front so that each command runs with the options and a solution in place.
 */
using System;
using System.IO;
using Xunit;

namespace Designer.Tests
{
    /// <summary>The package's menu commands (command set GuidList.guidMenuCmdSet), run through the host's menu command service.</summary>
    public class MenuCommandTests
    {
        // A new project with the entity Demo.Sales.Order, whose editor is left open and active.
        private static readonly string[] DemoWithOrder =
        {
            "answer no", "new $work Demo", "node root 257", "set Namespace Demo.Sales", "set Name_ Order", "ok",
        };

        /// <summary>
        /// Copies start and then lines into a new array and leaves both inputs unchanged, so the
        /// static arrays can be reused. Nesting the calls, as in Script(MaintainOptions,
        /// Script(NewSolution, ...)), chains several prefixes in that order.
        /// </summary>
        private static string[] Script(string[] start, params string[] lines)
        {
            var all = new string[start.Length + lines.Length];
            start.CopyTo(all, 0);
            lines.CopyTo(all, start.Length);
            return all;
        }

        /// <summary>The text after the line "> what" (the output of that command and what follows).</summary>
        private static string After(string output, string what)
        {
            // Uses the last echo of the command, so where a line such as "tree" or "menu 530" runs
            // more than once, the final run is checked. The result runs to the end of the output,
            // so it also includes every later command's output.
            int at = output.LastIndexOf("> " + what, StringComparison.Ordinal);
            Assert.True(at >= 0, output);
            return output.Substring(at);
        }

        [Fact]
        public void LocateSolutionItemSelectsTheActiveDocumentsNodeExpandingItsFolders()
        {
            // The root is selected first, so a star on Order can only come from 513, and the root
            // must no longer carry one.
            string output = new Host().Run(Script(DemoWithOrder, "select root", "menu 513", "tree"));
            string tree = After(output, "tree");
            Assert.Matches(@"\d+ Order  \*", tree);
            Assert.Matches(@"\d+ Sales  \[expanded\]", tree);
            Assert.DoesNotContain("root Demo.Metadata  *", tree);
        }

        [Fact]
        public void CollapseToProjectFoldsEveryExpandedNode()
        {
            // 513 expands Sales first, so 515 has an expanded folder to fold; with no "[expanded]"
            // left in the last tree, every folder is folded.
            string output = new Host().Run(Script(DemoWithOrder, "select root", "menu 513", "menu 515", "tree"));
            string tree = After(output, "tree");
            Assert.Matches(@"\d+ Sales", tree);
            Assert.DoesNotContain("[expanded]", tree);
        }

        [Fact]
        public void CloseAllDocumentsClosesTheOpenEditors()
        {
            // DemoWithOrder leaves Order.entity open, so 514 has an editor to close.
            string output = new Host().Run(Script(DemoWithOrder, "menu 514"));
            Assert.Contains("[window closed] Order.entity", After(output, "menu 514"));
        }

        [Fact]
        public void ShowValidationErrorsShowsTheValidationWindow()
        {
            string output = new Host().Run("answer no", "menu 516");
            Assert.Contains("[window] 元数据校验错误列表", output);
        }

        [Fact]
        public void NewGsqlQueryReachesTheGsqlWindowWhichNeedsWpf()
        {
            // The GSQL window's control (GSQLCtrl) uses WPF drag types: PresentationCore is not on Mono, so creating the
            // window fails here. The command runs up to that point and reports it.
            string output = new Host().Run("answer no", "menu 517");
            Assert.Contains("[message] 错误: 执行命令[VALRELIO.Studio.VSExtension.Designer.Commands.MenuCommands.NewGSQLQueryCmd]", output);
        }

        [Fact]
        public void RefreshSolutionMetadataClosesMetadataEditorsAndReloads()
        {
            // The Order editor is still open, so the refresh has to close it; the success status
            // follows in the same output.
            string output = new Host().Run(Script(DemoWithOrder, "menu 518"));
            string after = After(output, "menu 518");
            Assert.Contains("[window closed] Order.entity", after);
            Assert.Contains("[status] 刷新解决方案元数据成功", after);
        }

        [Fact]
        public void RefreshSolutionMetadataIsDisabledWithoutAMetadataProject()
        {
            // No project exists here, so the command service reports 518 as disabled instead of
            // running it.
            string output = new Host().Run("answer no", "menu 518");
            Assert.Contains("[host] menu command 518 is not enabled", output);
        }

        [Fact]
        public void AddUnitHeaderInsertsTheHeaderAtTheTopOfTheActiveCodeFile()
        {
            var host = new Host();
            // The file is written with "\n" endings; the final check turns CRLF into "\n" so that
            // it holds whichever ending the inserted header uses.
            File.WriteAllText(host.Path_("Unit.cs"), "class A\n{\n}\n");
            string output = host.Run("answer no", "edit $work/Unit.cs", "menu 519", "save");
            string text = File.ReadAllText(host.Path_("Unit.cs"));
            Assert.StartsWith("/****", text);
            // The header carries the current user name and today's date, so the expected text is
            // built when the test runs.
            Assert.Contains(" * 创建：" + Environment.UserName + " " + DateTime.Now.ToString("yyyy-MM-dd"), text);
            Assert.Contains("Copyright (c) 1998-" + DateTime.Now.Year, text);
            Assert.EndsWith("*/\nclass A\n{\n}\n", text.Replace("\r\n", "\n"));
        }

        [Fact]
        public void AddUnitHeaderIsDisabledWithoutATextDocument()
        {
            // The unit header goes into the active text (code) document; a metadata editor is not one.
            string output = new Host().Run(Script(DemoWithOrder, "menu 519"));
            Assert.Contains("[host] menu command 519 is not enabled", output);
        }

        [Fact]
        public void SearchSolutionItemOpensThePickedMetadataAndSelectsItsNode()
        {
            // 514 closes the editor first, so the "[window] Order.entity" after 520 comes from the
            // search opening it. The search text is the full name, and the picked row reads
            // "Demo.Sales.Order | Entity".
            string output = new Host().Run(Script(DemoWithOrder, "menu 514", "select root", "menu 520", "set Search Demo.Sales.Order", "ok", "tree"));
            string after = After(output, "menu 520");
            Assert.Contains("Demo.Sales.Order | Entity", after);
            Assert.Contains("[window] Order.entity", after);
            Assert.Matches(@"\d+ Order  \*", After(output, "tree"));
        }

        [Fact]
        public void LocateMetadataByNameOpensTheProjectsMetadataOrSaysItIsNotFound()
        {
            // Run by name (VSExtensionCmdCall) with a MetadataLocatedInfo, as the studio's controls do.
            string output = new Host().Run(Script(DemoWithOrder, "menu 514", "select root",
                "call MetadataLocateByNameCmd metadata:Demo.Sales.Order", "tree", "call MetadataLocateByNameCmd metadata:Demo.Sales.None"));
            // The first call passes a known name and must open the editor and select Order in the
            // tree; the second passes a name that does not exist and gets the not-found text.
            Assert.Contains("[window] Order.entity", After(output, "call MetadataLocateByNameCmd metadata:Demo.Sales.Order"));
            Assert.Matches(@"\d+ Order  \*", After(output, "tree"));
            Assert.Contains("在设计期引擎中找不到元数据：Demo.Sales.None", After(output, "call MetadataLocateByNameCmd metadata:Demo.Sales.None"));
        }

        [Fact]
        public void NamedSqlTestByGsqlReachesTheGsqlWindowWhichNeedsWpf()
        {
            // Run by name with the query text; the GSQL window needs WPF (PresentationCore), not on Mono: it stops there.
            string output = new Host().Run("answer no", "call NamedSqlTestByGsqlCmd select * from Order");
            Assert.Contains("PresentationCore", output);
        }

        [Fact]
        public void RemoveMetadataByNameDeletesTheItemAndItsFile()
        {
            var host = new Host();
            // The editor is closed before the call, and the removal is then checked in three
            // places: the tree, the entity file and the project file's item list.
            string output = host.Run(Script(DemoWithOrder, "menu 514", "call RemoveMetadataByNameCmd Demo.Sales.Order", "tree"));
            Assert.DoesNotContain("Order", After(output, "tree"));
            Assert.False(File.Exists(host.Path_("Demo.Metadata/Sales/Order.entity")), output);
            Assert.DoesNotContain("Order.entity", File.ReadAllText(host.Path_("Demo.Metadata/Demo.Metadata.mdproj")));
        }

        [Fact]
        public void TDebugSetsTheSitesDebugModeThenStopsAtAttachingIis()
        {
            // Debugging writes the debug settings, builds the projects and copies their assemblies to the site, then
            // attaches to the site's IIS worker (w3wp, found through WMI): Mono's System.Management has no WMI, so it
            // stops there.
            var host = new Host();
            // biz.config starts with debug set to false, so a later true shows the command rewrote
            // it; the Assembly/System folder is where the built assembly is expected to be copied.
            string config = host.Path_("app/applications/valrelio-default/Biz/biz.config");
            Directory.CreateDirectory(host.Path_("app/applications/valrelio-default/Biz/Assembly/System"));
            File.WriteAllText(config, "<application xmlns=\"http://www.vendor.example/valrelio/6.0/xsd\"><system><appSettings>"
                + "<appSetting name=\"debug\">false</appSetting></appSettings></system></application>");
            // The first 530 runs before the App options exist and must stop with the message that
            // the platform site has to be set. The second runs with AppInstallPath and Address set
            // to this machine's host name.
            string output = host.Run("answer no", "new $work Demo", "menu 530", "options App", "set AppInstallPath $work/app",
                "set Address " + System.Net.Dns.GetHostName(), "ok", "menu 530");
            // Only the output before the options dialog is searched, so the message is tied to the
            // first 530.
            Assert.Contains("运行T平台调试之前必须设置 [平台站点]", output.Substring(0, output.IndexOf("> options App", StringComparison.Ordinal)));
            string run = After(output, "menu 530");
            Assert.Contains("[output:T平台调试] 正在启动T平台调试", run);
            Assert.Contains("[output:T平台调试] 正在编译项目 [Demo.Metadata]", run);
            Assert.Contains("[output:T平台调试] 部署dll和pdb成功", run);
            Assert.Contains("[output:T平台调试] 正在挂接IIS进程w3wp.exe...", run);
            Assert.Contains("[output:T平台调试] T平台调试失败", run);
            // The assembly has to exist both in the project's bin and in the site's
            // Assembly/System folder, which shows it was built and then deployed.
            Assert.True(File.Exists(host.Path_("Demo.Metadata/bin/Demo.Metadata.dll")), run);
            Assert.True(File.Exists(host.Path_("app/applications/valrelio-default/Biz/Assembly/System/Demo.Metadata.dll")), run);
            string written = File.ReadAllText(config);
            Assert.Contains("<appSetting name=\"debug\">true</appSetting>", written);
            Assert.Contains("<appSetting name=\"debugUserCode\">admin</appSetting>", written);
            // The site on this machine named localhost is local too.
            output = host.Run("answer no", "open $work/Demo.sln", "options App", "set Address localhost", "ok", "menu 530");
            Assert.Contains("[output:T平台调试] 正在启动T平台调试", output);
        }

        [Fact]
        public void LocateBetweenUIControllerAndJsOpensTheOtherFile()
        {
            // 531/532 jump between a .Biz project's UIController.cs and the WebSite's .js. With a metadata editor active
            // they are hidden.
            string output = new Host().Run(Script(DemoWithOrder, "menu 531", "menu 532"));
            Assert.Contains("[host] menu command 531 is not enabled", output);
            Assert.Contains("[host] menu command 532 is not enabled", output);
            // The page Demo.Sales.Home generated into the solution's C# projects: from its controller to its script and back,
            // each opened file selected in Solution Explorer, as 513 selects the active one. The C# project (last in the
            // solution, selected) offers none of the package's node commands.
            Host generated = NodeCommandTests.GeneratedSolution();
            string controller = generated.Path_("Demo.Biz/Sales/Controllers/HomeUIController.cs");
            output = new Host().Run("answer no", "open " + generated.Path_("Demo.sln"), "node root 310", "edit " + controller, "menu 531",
                "tree", "close " + controller, "menu 532", "tree", "select 1/root", "menu 513", "tree");
            Assert.Contains("[host] node command 310 is not enabled on this node", output);
            // Splitting on "> tree" gives four parts. The first holds 531's opened Home.js. The
            // second holds the tree with Home.js selected and the controller reopened by 532. The
            // third and fourth hold the trees after 532 and after 513 on 1/root, with the
            // controller still selected.
            string[] trees = output.Split(new[] { "> tree" }, StringSplitOptions.None);
            Assert.Contains("[window] Home.js", trees[0]);
            Assert.Contains(@"3/258 Demo\Sales\Home\Home.js  *", trees[1]);
            Assert.Contains("[window] HomeUIController.cs", trees[1]);
            Assert.Contains(@"2/261 Sales\Controllers\HomeUIController.cs  *", trees[2]);
            Assert.Contains(@"2/261 Sales\Controllers\HomeUIController.cs  *", trees[3]);
            Assert.DoesNotContain("1/root Demo.Metadata  *", trees[3]);
            // The text runs from the open to the end, so no message box appears anywhere in this
            // session.
            Assert.DoesNotContain("[message]", After(output, "open "));
        }

        [Fact]
        public void ShowModuleSolutionShowsTheNavigator()
        {
            string output = new Host().Run("answer no", "menu 769");
            Assert.Contains("[window] 模块解决方案", output);
        }

        // IStudio mode: an installed App folder (assemblies, web bin, IStudio server resources) and the options set to it.
        private static Host IStudioHost()
        {
            // Each file's content is just its own relative path, since the tests only check that
            // copies exist.
            var host = new Host(iStudio: true);
            foreach (string file in new[] { "app/applications/valrelio-default/Biz/Assembly/System/Sys.Biz.dll",
                "app/applications/valrelio-default/Web/Bin/Web.dll", "app/services/IStudioServer/Resource/Sys.res" })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(host.Path_(file)));
                File.WriteAllText(host.Path_(file), file);
            }
            return host;
        }

        private static readonly string[] MaintainOptions =
        {
            "menu 775", "set ApplicationSetupDir $work/app", "set ApplicationUrl localhost:8080", "ok",
        };

        private static readonly string[] NewSolution =
        {
            "menu 770", "set SolutionName Sln1", "set SolutionDir $work", "set ProjPrefixCode P", "set ProjPrefixName 前缀", "ok",
        };

        [Fact]
        public void MaintainOptionSavesTheAppFolderAndUrl()
        {
            var host = IStudioHost();
            // Options last across sessions on the same Host. The second session reopens 775 and
            // cancels it, and the dialog's field listing shows the saved values.
            host.Run(MaintainOptions);
            string output = host.Run("menu 775", "cancel");
            Assert.Contains("ApplicationSetupDir (TextBox) = '" + host.Path_("app") + "'", output);
            Assert.Contains("ApplicationUrl (TextBox) = 'localhost:8080'", output);
        }

        [Fact]
        public void CreateSolutionMakesTheSolutionFoldersAndCopiesTheAppsLibraries()
        {
            var host = IStudioHost();
            string output = host.Run(Script(MaintainOptions, Script(NewSolution, "tree")));
            Assert.Contains("  [修改标准产品]", After(output, "tree"));
            Assert.Contains("  [增强标准产品]", After(output, "tree"));
            Assert.True(File.Exists(host.Path_("Sln1/Sln1.sln")), output);
            Assert.Contains("ProjPrefixCode = P", File.ReadAllText(host.Path_("Sln1/Sln1.tsln")));
            // Sources map to the solution's Lib folder: Biz/Assembly/System goes to
            // Lib/Biz/Assembly/System, Web/Bin to Lib/Sys/Assembly, and the IStudio server's
            // Resource folder to Lib/Biz/Resources/System.
            Assert.True(File.Exists(host.Path_("Sln1/Lib/Biz/Assembly/System/Sys.Biz.dll")), output);
            Assert.True(File.Exists(host.Path_("Sln1/Lib/Sys/Assembly/Web.dll")), output);
            Assert.True(File.Exists(host.Path_("Sln1/Lib/Biz/Resources/System/Sys.res")), output);
        }

        [Fact]
        public void CreateSolutionAndOpenProjectNeedTheAppFolder()
        {
            // With no App folder set, 770 and 773 each report the error and open no dialog.
            string output = IStudioHost().Run("menu 770", "menu 773");
            Assert.Contains("[message] 错误: GTP安装目录不能为空", After(output, "menu 770"));
            Assert.Contains("[message] 错误: GTP安装目录不能为空", After(output, "menu 773"));
            Assert.DoesNotContain("[dialog]", output);
        }

        [Fact]
        public void ImportModuleOnlyPrompts()
        {
            string output = IStudioHost().Run("menu 771");
            Assert.Contains("[message] 提示: 导入模块！", output);
        }

        [Fact]
        public void DeployToImplementFolderAddsAMetadataProjectToTheModifyFolder()
        {
            var host = IStudioHost();
            // 774 shows its prompt, yet still adds a metadata project named by digits under the
            // modify folder and in the .sln.
            string output = host.Run(Script(MaintainOptions, Script(NewSolution, "menu 774", "tree")));
            Assert.Contains("[message] 提示: 前方施工，请绕行！", After(output, "menu 774"));
            Assert.Matches(@"\[修改标准产品\]\r?\n    root \d+\.Metadata", After(output, "tree"));
            Assert.Matches(@"\\\d+\.Metadata\.mdproj", File.ReadAllText(host.Path_("Sln1/Sln1.sln")));
        }

        [Fact]
        public void GenerateCodeAndBuildWritesTheSolutionsProjectsToTheIStudioSolutionFile()
        {
            var host = IStudioHost();
            // 774 adds the project first, so 772 has a project to write into the .tsln, nested
            // under its folder, and then to generate and build.
            string output = host.Run(Script(MaintainOptions, Script(NewSolution, "menu 774", "menu 772")));
            string tsln = File.ReadAllText(host.Path_("Sln1/Sln1.tsln"));
            Assert.Matches(@"Project\(""\{B4F86300-037A-42D3-9A39-3E6628BB3C46\}""\) = ""\d+\.Metadata""", tsln);
            Assert.Matches(@"GlobalSection\(NestedProjects\) = preSolution\r?\n\t\t\{[0-9A-F-]+\} = \{[0-9A-F-]+\}", tsln);
            Assert.Contains("[status] 解决方案文件保存成功", After(output, "menu 772"));
            // Then each metadata project is generated and built, with its Biz and WebSite projects.
            Assert.Matches(@"\d+\.Biz\.csproj"" ：编译成功", After(output, "menu 772"));
            Assert.Matches(@"\d+\.WebSite\.csproj"" ：编译成功", After(output, "menu 772"));
        }

        [Fact]
        public void OpenMetadataProjectOpensTheChosenProject()
        {
            var host = IStudioHost();
            // Demo is created in an earlier session; 773 then picks its .mdproj, and 772 writes
            // Demo.Metadata.tsln beside it, which is opened again after closesolution.
            host.Run("new $work Demo");
            string output = host.Run(Script(MaintainOptions, "menu 773", "set FileName $work/Demo.Metadata/Demo.Metadata.mdproj", "ok", "tree",
                "menu 772", "closesolution", "open $work/Demo.Metadata/Demo.Metadata.tsln"));
            Assert.Contains("[dialog] 打开项目", output);
            Assert.Contains("root Demo.Metadata", After(output, "tree"));
            // 772 writes the project at the top level of the .tsln as a project only, not also as a solution folder,
            // and the .tsln opens again.
            Assert.DoesNotContain("{2150E333-8FDC-42A3-9474-1A3956D46DE8}", File.ReadAllText(host.Path_("Demo.Metadata/Demo.Metadata.tsln")));
            Assert.Contains("[solution] Demo.Metadata.tsln (1 projects)", After(output, "open"));
        }

        [Fact]
        public void CreateMetadataProjectBuildsTheTemplateProjectInANewSolution()
        {
            var host = IStudioHost();
            // 1024 builds a metadata project from the template in a new solution. The checks show
            // the solution name used as the project's name prefix, the RootNamespace and the
            // assembly title, and no $ProjectGuid$ placeholder left in the project file.
            string output = host.Run("menu 1024", "set SolutionName Sales", "set SolutionDir $work", "set ProjPrefixCode P",
                "set ProjPrefixName 前缀", "ok", "tree");
            Assert.Contains("[status] 元数据工程创建成功", output);
            Assert.Contains("root Sales.Metadata", After(output, "tree"));
            string project = File.ReadAllText(host.Path_("Sales/Sales.Metadata/Sales.Metadata.mdproj"));
            Assert.Contains("<Name>Sales.Metadata</Name><RootNamespace>Sales</RootNamespace>", project);
            Assert.DoesNotContain("$ProjectGuid$", project);
            Assert.Contains("[assembly: AssemblyTitle(\"Sales\")]", File.ReadAllText(host.Path_("Sales/Sales.Metadata/Properties/AssemblyInfo.cs")));
            Assert.Contains("\"Sales.Metadata\\Sales.Metadata.mdproj\"", File.ReadAllText(host.Path_("Sales/Sales.sln")));
        }
    }
}
