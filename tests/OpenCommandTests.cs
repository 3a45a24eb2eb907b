/*
 * Drives the designer host through scripted command lines to check the open commands an add-in
 * runs by name. Each test builds a Host, runs a script and asserts on the text the host writes
 * back and on the files left in the work folder. DeployableSolution lays out a solution with two
 * built C# projects and a page script. Script joins fragments such as OpenAndUseTheProject and
 * SetAppFolder in the order the deploys need: the project must be open and made current, and the
 * App folder set, before a deploy succeeds.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Designer.Tests
{
    /// <summary>
    /// The open commands (OpenCommandCenter), run by name as an add-in does with the studio environment it is handed
    /// (IStudioEnviroment.ExecuteOpenCommand): the host's "addin" line.
    /// </summary>
    public class OpenCommandTests
    {
        /// <summary>
        /// Demo.Metadata (from the template) with its Demo.Biz and Demo.WebSite C# projects beside it in Demo.sln, their
        /// built assemblies in bin\Debug and a page script Demo.WebSite\Sales\Order.js. The metadata project is the
        /// solution's first project (1/...).
        /// </summary>
        private static Host DeployableSolution()
        {
            var host = new Host();
            host.Run("answer no", "new $work Demo");
            string sln = File.ReadAllText(host.Path_("Demo.sln"));
            foreach (string name in new[] { "Biz", "WebSite" })
            {
                Directory.CreateDirectory(host.Path_("Demo." + name + "/bin/Debug"));
                File.WriteAllText(host.Path_("Demo." + name + "/Demo." + name + ".csproj"),
                    "<Project ToolsVersion=\"4.0\" xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\"><PropertyGroup>"
                    + "<OutputPath>bin\\Debug\\</OutputPath><AssemblyName>Demo." + name + "</AssemblyName></PropertyGroup></Project>");
                File.WriteAllText(host.Path_("Demo." + name + "/bin/Debug/Demo." + name + ".dll"), name);
                // Each project entry, with a new upper-case GUID, goes ahead of "Global" text that
                // ends a line, so the template's metadata project stays first.
                sln = sln.Replace("Global" + Environment.NewLine, "Project(\"{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}\") = \"Demo." + name
                    + "\", \"Demo." + name + "\\Demo." + name + ".csproj\", \"{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}\""
                    + Environment.NewLine + "EndProject" + Environment.NewLine + "Global" + Environment.NewLine);
            }
            File.WriteAllText(host.Path_("Demo.sln"), sln);
            Directory.CreateDirectory(host.Path_("Demo.WebSite/Sales"));
            File.WriteAllText(host.Path_("Demo.WebSite/Sales/Order.js"), "var order;");
            // The app folder exists but becomes AppInstallPath only through SetAppFolder, so a
            // deploy run before that fails on the empty path.
            Directory.CreateDirectory(host.Path_("app"));
            return host;
        }

        // An add-in runs open commands from its node command on the project, which makes that the current metadata
        // project; here another node command on the project (310, refresh) does that.
        private static readonly string[] OpenAndUseTheProject = { "answer no", "open $work/Demo.sln", "node 1/root 310" };

        /// <summary>
        /// Opens the App option page, points AppInstallPath at the work folder's app directory and
        /// confirms with ok.
        /// </summary>
        private static readonly string[] SetAppFolder = { "options App", "set AppInstallPath $work/app", "ok" };

        /// <summary>
        /// Flattens the fragments in argument order, e.g. Script({"a","b"},{"c"}) gives a, b, c.
        /// </summary>
        private static string[] Script(params string[][] parts)
        {
            return parts.SelectMany(p => p).ToArray();
        }

        [Fact]
        public void WriteOutputWindowPaneWritesTheTextToTheStudioPane()
        {
            // The first call has a Chinese text argument, the second none and the third an unknown
            // command name, and the result line of each is checked.
            string output = new Host().Run("answer no", "addin WriteOutputWindowPane \"部署 完成\"", "addin WriteOutputWindowPane", "addin NoSuchCommand");
            Assert.Contains("[output:Studio] 部署 完成", output);
            Assert.Contains("[addin] WriteOutputWindowPane: ok", output);
            Assert.Contains("[addin] WriteOutputWindowPane: failed 执行命令WriteOutputWindowPane时出错，参数为空", output);
            Assert.Contains("[addin] NoSuchCommand: failed 命令[NoSuchCommand]不存在", output);
        }

        [Fact]
        public void ShowOptionPageShowsTheAppPageForTheExternalOption()
        {
            // The fully qualified enum name is accepted and the page it opens is cancelled; the
            // bare "App" is refused.
            string output = new Host().Run("answer no", "addin ShowOptionPage StudioOptionType.ExternalOption", "cancel",
                "addin ShowOptionPage App");
            Assert.Contains("[dialog] TPlatform - App", output);
            Assert.Contains("[addin] ShowOptionPage: ok", output);
            Assert.Contains("[addin] ShowOptionPage: failed 执行命令ShowOptionPage时出错，参数必须为StudioOptionType", output);
        }

        [Fact]
        public void DeployFileToAppCopiesTheFilesAndAssembliesIntoTheInstalledApp()
        {
            var host = DeployableSolution();
            // The first DeployFileToApp runs before SetAppFolder, hence the failure asserted
            // below; the second, run after it, copies the page and both assemblies.
            string output = host.Run(Script(OpenAndUseTheProject,
                new[] { "addin DeployFileToApp files:$work/Demo.WebSite/Sales/Order.js false" }, SetAppFolder,
                new[] { "addin DeployFileToApp files:$work/Demo.WebSite/Sales/Order.js true" }));
            Assert.Contains("[addin] DeployFileToApp: failed 执行命令DeployFileToApp时出错，App安装路径为空或不存在", output);
            Assert.Contains("[output:Studio] 已部署程序集", output);
            // The page lands under Web, keeping its path inside the web project (Sales/Order.js);
            // the Biz assembly goes to Biz/Assembly/System and the web assembly to Web/Bin.
            string app = "app/applications/valrelio-default/";
            Assert.Equal("var order;", File.ReadAllText(host.Path_(app + "Web/Sales/Order.js")));
            Assert.Equal("Biz", File.ReadAllText(host.Path_(app + "Biz/Assembly/System/Demo.Biz.dll")));
            Assert.Equal("WebSite", File.ReadAllText(host.Path_(app + "Web/Bin/Demo.WebSite.dll")));
        }

        [Fact]
        public void DeployToFolderPacksTheAssembliesAndWebFoldersIntoANewFolder()
        {
            var host = DeployableSolution();
            // The first DeployToFolder runs before node 1/root 310 makes the project current, so
            // it fails; the next two succeed and each prints its new folder after "ok".
            string output = host.Run(Script(new[] { "answer no", "open $work/Demo.sln", "addin DeployToFolder dirs:$work/Demo.WebSite/Sales true" },
                new[] { "node 1/root 310" }, SetAppFolder, new[] { "addin DeployToFolder dirs:$work/Demo.WebSite/Sales true" },
                new[] { "addin DeployToFolder nothing true" }));
            Assert.Contains("[addin] DeployToFolder: failed 执行命令DeployToFolder时出错，当前没有选中元数据工程", output);
            MatchCollection done = Regex.Matches(output, @"\[addin\] DeployToFolder: ok (.+)");
            // The failed call does not match the pattern, so exactly the two successful calls are
            // counted.
            Assert.True(done.Count == 2, output);
            string folder = done[0].Groups[1].Value.Trim(), next = done[1].Groups[1].Value.Trim();
            try
            {
                Assert.Equal("var order;", File.ReadAllText(Path.Combine(folder, "Web", "Sales", "Order.js")));
                Assert.Equal("Biz", File.ReadAllText(Path.Combine(folder, "Biz", "Assembly", "System", "Demo.Biz.dll")));
                Assert.Equal("WebSite", File.ReadAllText(Path.Combine(folder, "Web", "Bin", "Demo.WebSite.dll")));
                // The next call, without folders, packs the assemblies only.
                Assert.True(File.Exists(Path.Combine(next, "Biz", "Assembly", "System", "Demo.Biz.dll")), output);
                Assert.False(Directory.Exists(Path.Combine(next, "Web", "Sales")), output);
            }
            finally
            {
                // The packed folders are removed even when an assertion above fails.
                Directory.Delete(folder, true);
                Directory.Delete(next, true);
            }
        }
    }
}
