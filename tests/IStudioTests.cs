using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Designer.Tests
{
    /// <summary>
    /// IStudio mode: the navigator (menu 769) over an IStudio solution (menu 770, opened as its .tsln), its context-menu
    /// actions (navaction) and the generated solutions/projects behind them.
    /// </summary>
    public class IStudioTests : IClassFixture<IStudioTests.AddinRun>
    {
        private readonly AddinRun _run;

        public IStudioTests(AddinRun run)
        {
            _run = run;
        }

        /// <summary>
        /// An installed App (options set to it, menu 775), a new IStudio solution Shop (prefix SP), the navigator shown,
        /// and the solution opened as its .tsln (the navigator follows it). The App's web bin holds the two base metadata
        /// assemblies every new metadata project references.
        /// </summary>
        internal static Host NewHost()
        {
            var host = new Host(iStudio: true);
            host.CopyPlatformLibrary("app/applications/valrelio-default/Web/Bin");
            File.WriteAllText(host.Path_("app/VALRELIO.config"), "<configuration />");
            return host;
        }

        internal static string[] Script(params string[] lines)
        {
            return new[]
            {
                "menu 775", "set ApplicationSetupDir $work/app", "set ApplicationUrl localhost:8080", "ok",
                "menu 770", "set SolutionName Shop", "set SolutionDir $work", "set ProjPrefixCode SP", "set ProjPrefixName 商店", "ok",
                "menu 769", "open $work/Shop/Shop.tsln",
                "navaction Shop/增强标准产品 新建/项目", "set Code Sales", "set DisplayName 销售", "ok",
            }.Concat(lines).ToArray();
        }

        /// <summary>The output of the first line that starts with the given command and of the dialog lines after it.</summary>
        internal static string After(string output, string command)
        {
            int start = output.IndexOf("> " + command, StringComparison.Ordinal);
            Assert.True(start >= 0, "no '" + command + "' in:\n" + output);
            var next = new System.Text.RegularExpressions.Regex(@"\n> (?!set |ok|cancel|answer |fields)");
            var end = next.Match(output, start + 2);
            return end.Success ? output.Substring(start, end.Index - start) : output.Substring(start);
        }

        /// <summary>One run through the add-in folder's actions; the tests below each check their own action in it.</summary>
        public sealed class AddinRun
        {
            internal readonly Host Host = NewHost();
            internal readonly string Output;
            // The saved .tsln opened again in a new start.
            internal readonly string Reopened;

            public AddinRun()
            {
                Output = Host.Run(Script(
                    "navtree",
                    "navaction Shop/增强标准产品 新建/项目", "set DisplayName 销售2", "ok", "set Code 销售2", "ok", "cancel",
                    "navaction Shop/增强标准产品 删除",
                    "navaction Shop/增强标准产品/销售/SP/Sales 新建/目录", "set zh-CN 订单", "ok", "navtree",
                    "navaction Shop/增强标准产品/销售/SP/Sales 新建/业务表单", "set Name_ Order", "set Alias 订单表", "ok", "close",
                    "navaction Shop/增强标准产品/销售 新建/业务表单", "set Name_ Bill", "set Alias 账单", "ok", "close",
                    "navaction Shop/增强标准产品/销售/SP/Sales 新建/业务查询",
                    "navaction Shop/增强标准产品/销售/SP/Sales 维护包信息",
                    "navaction Shop/增强标准产品/销售/SP/Sales/订单表 验证",
                    "navaction Shop/增强标准产品/销售 属性",
                    "navaction Shop/增强标准产品/销售 在Windows资源浏览器中打开文件夹",
                    "navaction Shop/增强标准产品/销售/SP/Sales/订单表 测试运行",
                    "navaction Shop/增强标准产品/销售 重命名", "set txtInput 零售", "ok",
                    "navaction Shop/增强标准产品/零售/SP/Sales/订单表 删除", "answer yes",
                    "navaction Shop/增强标准产品/零售/账单 删除", "answer yes",
                    "navaction Shop/增强标准产品/零售/SP/Sales/订单 删除", "answer yes",
                    "navaction Shop/增强标准产品/零售 维护包信息",
                    "navaction Shop/修改标准产品 新建/项目", "set Code Std", "set DisplayName 标准", "ok",
                    "navaction Shop/修改标准产品/标准 重命名",
                    "navaction Shop/增强标准产品/零售 导入业务组件",
                    "navaction Shop/修改标准产品/标准 导入业务组件", "cancel",
                    "navaction Shop/增强标准产品 新建/项目", "set Code Sales", "set DisplayName 零售", "ok", "tree",
                    "navtree", "saveall", "closesolution", "navtree"));
                Reopened = Host.Run("open $work/Shop/Shop.tsln", "menu 769", "navtree");
            }
        }

        [Fact]
        public void NavigatorShowsTheSolutionFoldersAndNewProjectMakesTheAddinProject()
        {
            Assert.Contains("  Shop\n    修改标准产品\n    增强标准产品\n      销售\n        SP\n          Sales", After(_run.Output, "navtree").Replace("\r", ""));
            // The saved .tsln keeps the IStudio header: opened again, the navigator shows it.
            Assert.Contains("  Shop\n    修改标准产品\n      标准\n    增强标准产品\n      零售", _run.Reopened.Replace("\r", ""));
            // Closing the solution empties the navigator.
            string closed = _run.Output.Substring(_run.Output.LastIndexOf("> closesolution", StringComparison.Ordinal));
            Assert.Equal("> navtree", After(closed, "navtree").Trim());
            string project = File.ReadAllText(_run.Host.Path_("Shop/SP.Sales.Metadata/SP.Sales.Metadata.mdproj"));
            Assert.Contains("<RootNamespace>SP.Sales</RootNamespace>", project);
            // A code used before takes the project made for it, not a second one.
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(After(_run.Output, "tree"), "root SP.Sales.Metadata"));
            Assert.DoesNotContain("[host] quit", _run.Output);
            // The root package takes the solution's prefix name.
            Assert.Matches("(?s)<FullName>SP</FullName>((?!</Item>).)*<Value Culture=\"zh-CN\">商店</Value>",
                File.ReadAllText(_run.Host.Path_("Shop/SP.Sales.Metadata/SP/Sales/Packages.Packages")));
        }

        [Fact]
        public void NewProjectRefusesAnEmptyOrChineseCode()
        {
            string wizard = _run.Output.Substring(_run.Output.IndexOf("> set DisplayName 销售2", StringComparison.Ordinal));
            Assert.Contains("[message] 错误: 项目编码不能为空", After(wizard, "set DisplayName 销售2"));
            Assert.Contains("[message] 错误: 项目编码不能有汉字.", After(wizard, "set Code 销售2"));
            Assert.False(Directory.Exists(_run.Host.Path_("Shop/SP.销售2.Metadata")), _run.Output);
        }

        [Fact]
        public void GeneratedSolutionFileNestsTheNewProjectInItsSolutionFolder()
        {
            // DynamicCreateProject adds the project to the folder; DynamicSynSolutionToFile writes the .sln from the open .tsln.
            string sln = File.ReadAllText(_run.Host.Path_("Shop/Shop.sln"));
            Assert.Contains("# Braletor TPlatform IStudio Solution File", sln);
            var project = System.Text.RegularExpressions.Regex.Match(sln, @"Project\(""\{B4F86300-037A-42D3-9A39-3E6628BB3C46\}""\) = ""SP.Sales.Metadata"", ""SP.Sales.Metadata[\\/]SP.Sales.Metadata.mdproj"", ""(\{[0-9A-F-]+\})""");
            Assert.True(project.Success, sln);
            Assert.Matches(@"NestedProjects\) = preSolution\r?\n\t\t" + project.Groups[1].Value + @" = \{[0-9A-F-]+\}", sln);
        }

        [Fact]
        public void NewPackageShowsUnderItsParentPackage()
        {
            // (It is deleted again further on: the tree right after it shows it.)
            string tree = _run.Output.Split(new[] { "> navtree" }, StringSplitOptions.None)[2].Replace("\r", "");
            Assert.Contains("          Sales\n            订单\n", tree);
        }

        [Fact]
        public void NewBizFormAddsTheFormAndOpensItsEditor()
        {
            Assert.Contains("[window] Order.bizform", After(_run.Output, "navaction Shop/增强标准产品/销售/SP/Sales 新建/业务表单"));
            Assert.Contains("[message] 提示: 暂时还未实现新建业务查询功能.", After(_run.Output, "navaction Shop/增强标准产品/销售/SP/Sales 新建/业务查询"));
        }

        [Fact]
        public void MaintainPackagesInfoIsOfferedOnProjectsOnly()
        {
            Assert.Contains("[host] no menu item 维护包信息", After(_run.Output, "navaction Shop/增强标准产品/销售/SP/Sales 维护包信息"));
            Assert.Contains("[window] Packages.Packages", After(_run.Output, "navaction Shop/增强标准产品/零售 维护包信息"));
        }

        [Fact]
        public void ValidatePassesTheNewBizForm()
        {
            Assert.Contains("[status] 校验通过", After(_run.Output, "navaction Shop/增强标准产品/销售/SP/Sales/订单表 验证"));
        }

        [Fact]
        public void PropertiesExplorerAndTestRunGoAsFarAsThisHostAllows()
        {
            Assert.Contains("[message] 提示: 暂时还未实现.", After(_run.Output, "navaction Shop/增强标准产品/销售 属性"));
            // No Windows explorer and no web browser here: both actions run up to starting them.
            Assert.Contains("ExplorerFolderAction.Run", After(_run.Output, "navaction Shop/增强标准产品/销售 在Windows资源浏览器中打开文件夹"));
            Assert.Contains("[message] 错误:", After(_run.Output, "navaction Shop/增强标准产品/销售/SP/Sales/订单表 测试运行"));
            Assert.DoesNotContain("应用Url获取失败", After(_run.Output, "navaction Shop/增强标准产品/销售/SP/Sales/订单表 测试运行"));
        }

        [Fact]
        public void RenameSetsTheAliasOfAnAddinProjectOnly()
        {
            Assert.Contains("<ProjectAlias>零售</ProjectAlias>", File.ReadAllText(_run.Host.Path_("Shop/SP.Sales.Metadata/SP.Sales.Metadata.mdproj")));
            Assert.Contains("[host] no menu item 重命名", After(_run.Output, "navaction Shop/修改标准产品/标准 重命名"));
        }

        [Fact]
        public void DeleteRemovesTheBizFormAndThePackage()
        {
            Assert.Contains("[host] no menu item 删除", After(_run.Output, "navaction Shop/增强标准产品 删除"));
            Assert.Contains("[message] 确认: 确定删除选择的节点?", After(_run.Output, "navaction Shop/增强标准产品/零售/SP/Sales/订单表 删除"));
            string last = After(_run.Output.Substring(_run.Output.LastIndexOf("> navaction", StringComparison.Ordinal)), "navtree");
            Assert.DoesNotContain("订单表", last);
            // A form made on the project sits in a virtual folder of its name: it leaves the navigator with that folder.
            Assert.Contains("[message] 确认: 确定删除选择的节点?", After(_run.Output, "navaction Shop/增强标准产品/零售/账单 删除"));
            Assert.DoesNotContain("账单", last);
            Assert.DoesNotContain("Bill", File.ReadAllText(_run.Host.Path_("Shop/SP.Sales.Metadata/SP.Sales.Metadata.mdproj")));
            Assert.Empty(Directory.GetFiles(_run.Host.Path_("Shop/SP.Sales.Metadata"), "*.bizform", SearchOption.AllDirectories));
            // A package goes with its folder.
            Assert.True(Directory.Exists(_run.Host.Path_("Shop/SP.Sales.Metadata/SP/Sales")), _run.Output);
            Assert.False(Directory.Exists(_run.Host.Path_("Shop/SP.Sales.Metadata/SP/Sales/DD")), _run.Output);
        }

        [Fact]
        public void ImportModuleIsOfferedOnModifyProjectsOnly()
        {
            Assert.Contains("[host] no menu item 导入业务组件", After(_run.Output, "navaction Shop/增强标准产品/零售 导入业务组件"));
            Assert.Contains("[dialog] 导入业务组件", After(_run.Output, "navaction Shop/修改标准产品/标准 导入业务组件"));
            Assert.True(File.Exists(_run.Host.Path_("Shop/Std.Metadata/Std.Metadata.mdproj")), _run.Output);
        }

        [Fact]
        public void PublishGeneratesAndBuildsTheProjectsAndDeleteRemovesThemWithTheProject()
        {
            var host = NewHost();
            string output = host.Run(Script("navaction Shop/增强标准产品/销售 发布...", "navaction Shop/增强标准产品/销售 删除", "answer yes", "navtree"));
            // DynamicGenerateCodeAndBuild: Biz and WebSite projects beside the metadata project, all three built.
            string publish = After(output, "navaction Shop/增强标准产品/销售 发布...");
            Assert.Contains("SP.Sales.Biz.csproj\" ：编译成功", publish);
            Assert.Contains("SP.Sales.WebSite.csproj\" ：编译成功", publish);
            // The publish itself is the publish add-in's node command 339 (no add-in here): it ends without an error.
            Assert.DoesNotContain("[message]", publish);
            // The project, its folder and its generated projects go.
            Assert.False(Directory.Exists(host.Path_("Shop/SP.Sales.Metadata")), output);
            Assert.False(Directory.Exists(host.Path_("Shop/SP.Sales.Biz")), output);
            Assert.DoesNotContain("SP.Sales.Metadata", File.ReadAllText(host.Path_("Shop/Shop.sln")));
            Assert.DoesNotContain("销售", After(output, "navtree"));
        }
    }
}
