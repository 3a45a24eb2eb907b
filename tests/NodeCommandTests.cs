using System.Data.Common;
using System.IO;
using System.Linq;
using Xunit;

namespace Designer.Tests
{
    /// <summary>
    /// The node commands other than "new metadata" (jobs C 304–338, 2457), each run from the project tree through the host.
    /// </summary>
    public class NodeCommandTests
    {
        // A new project Demo with the entity Demo.Sales.Order: tree ids root, 257 = folder Sales, 258 = Order.
        private static readonly string[] NewProjectWithOrder =
        {
            "new $work Demo", "node root 257", "set Namespace Demo.Sales", "set Name_ Order", "ok", "save",
        };

        // The page Demo.Sales.Home beside Order (259), which generates its own UI controller (a node property).
        private static readonly string[] PageWithController =
        {
            "node root 262", "set Namespace Demo.Sales", "set Name_ Home", "ok", "properties 259", "set GenerateController True",
        };

        /// <summary>
        /// IStudio: Order and Home generated (304 on the folder Sales) into the Biz and WebSite projects, which Demo.sln lists
        /// after Demo.Metadata (ids 1/258 Order, 1/259 Home). Their generated files are then located in TPlatform mode.
        /// </summary>
        internal static Host GeneratedSolution()
        {
            var host = new Host(iStudio: true);
            host.Run(NewProjectWithOrder.Concat(PageWithController).Concat(new[] { "node 257 304", "ok", "saveall" }).ToArray());
            return host;
        }

        private static string RunTPlatform(Host host, params string[] lines)
        {
            return host.Run(new[] { "answer no" }.Concat(NewProjectWithOrder).Concat(lines).ToArray());
        }

        private static string RunIStudio(Host host, params string[] lines)
        {
            return host.Run(NewProjectWithOrder.Concat(lines).ToArray());
        }

        [Fact]
        public void GenerateCodeAndRegenerateCreateTheBizProjectFromItsTemplate()
        {
            // IStudio mode only. The Biz project is made from the package's template (variables replaced) and added to the
            // solution; the entity's class and service interface are generated into its Sales folder (Entities, Services,
            // the generated members in the .Readonly.cs part under the class), the page's UI controller into Controllers,
            // its .aspx and .js into the WebSite project, all listed in the .csproj files (saved by Save All). Then the
            // generated part is edited outside: 341 asks, then rewrites it (regenerate mode).
            var host = new Host(iStudio: true);
            string order = host.Path_("Demo.Biz/Sales/Entities/Order.Readonly.cs");
            string csproj = null, generated = null;
            string output = host.Run(NewProjectWithOrder.Concat(PageWithController).Concat(new[] { "node 257 304", "ok", "saveall" }).ToArray(), () =>
            {
                csproj = File.ReadAllText(host.Path_("Demo.Biz/Demo.Biz.csproj"));
                generated = File.ReadAllText(order);
                File.WriteAllText(order, "// edited");
                File.WriteAllText(Path.Combine(Directory.CreateDirectory(host.Path_("Demo.WebSite/bin")).FullName, "Demo.Biz.dll"), "built");
            }, "node 1/258 341", "answer yes", "ok", "saveall", "node 1/root 882 std97"); // 304 selected the WebSite project: 1/258 is Order
            Assert.Contains("[dialog] 代码生成选项", output);
            Assert.Contains("[status] 正在创建Biz工程", output);
            Assert.Contains("<RootNamespace>Demo</RootNamespace>", csproj);
            Assert.Contains("<AssemblyName>Demo.Biz</AssemblyName>", csproj);
            Assert.Contains("<Compile Include=\"Sales\\Entities\\Order.cs\" />", csproj);
            Assert.Contains("<Compile Include=\"Sales\\Entities\\Order.Readonly.cs\">", csproj);
            Assert.Contains("<DependentUpon>Order.cs</DependentUpon>", csproj);
            Assert.Contains("<Compile Include=\"Sales\\Services\\OrderService.Readonly.cs\">", csproj);
            Assert.Contains("<DependentUpon>OrderService.cs</DependentUpon>", csproj);
            Assert.Contains("<Compile Include=\"Sales\\Controllers\\HomeUIController.cs\" />", csproj);
            Assert.Contains("public partial class Order", generated);
            Assert.Contains("public partial class Order", File.ReadAllText(host.Path_("Demo.Biz/Sales/Entities/Order.cs")));
            Assert.Contains("Order GetOrder(object id);", File.ReadAllText(host.Path_("Demo.Biz/Sales/Services/OrderService.Readonly.cs")));
            Assert.Contains("public const string PageName = \"Demo.Sales.Home\";", File.ReadAllText(host.Path_("Demo.Biz/Sales/Controllers/HomeUIController.cs")));
            string web = File.ReadAllText(host.Path_("Demo.WebSite/Demo.WebSite.csproj"));
            Assert.Contains("<Content Include=\"Demo\\Sales\\Home\\Home.aspx\" />", web);
            Assert.Contains("<Content Include=\"Demo\\Sales\\Home\\Home.js\" />", web);
            Assert.Contains("<script src=\"Home.js\"></script>", File.ReadAllText(host.Path_("Demo.WebSite/Demo/Sales/Home/Home.aspx")));
            Assert.Contains("其余代码(*.aspx、*.jsx、*.Readonly.cs)都将被覆盖", output);
            Assert.Equal(generated, File.ReadAllText(order));
            // The files already in the project are not added again.
            Assert.Equal(csproj, File.ReadAllText(host.Path_("Demo.Biz/Demo.Biz.csproj")));
            // A solution build (its build events) moves the web project's output assemblies into its Workspace.
            Assert.Equal("built", File.ReadAllText(host.Path_("Demo.WebSite/Workspace/Biz/Assembly/System/Demo.Biz.dll")));
            Assert.False(File.Exists(host.Path_("Demo.WebSite/bin/Demo.Biz.dll")), output);
        }

        [Fact]
        public void GenerateCodeRefusesMetadataThatFailsValidation()
        {
            // The folder holds the entity's table, which has no columns: validation (305, run by 304) fails.
            var host = new Host(iStudio: true);
            string output = RunIStudio(host, "node 258 308", "node 257 304", "ok", "fields");
            Assert.Contains("[window] 元数据校验错误列表", output);
            Assert.Contains("Error | 表 [Demo.Sales.OrderTable] 没有列", output);
            Assert.Contains("元数据校验未通过，不允许生成代码", output);
            Assert.False(Directory.Exists(host.Path_("Demo.Biz")), output);
        }

        [Fact]
        public void EntityToTableThenTableToEntityAndValidateShowsTheErrors()
        {
            var host = new Host();
            string output = RunTPlatform(host, "node 258 308",
                "node 259 307", "ok", "answer ok",
                "node 259 307", "set tbFullName Demo.Purchase.OrderEntity", "ok",
                "node 259 305", "fields");
            // 308: the entity's table, beside it.
            string table = File.ReadAllText(host.Path_("Demo.Metadata/Sales/OrderTable.table"));
            Assert.Contains("<DbTableName>OrderTable</DbTableName>", table);
            Assert.Contains("<Namespace>Demo.Sales</Namespace>", table);
            // 307: the dialog refuses a full name that exists (the table's own); a new one gives the entity, in the folder
            // of its own namespace.
            Assert.Contains("元数据 [Demo.Sales.OrderTable] 已存在", output);
            string entity = File.ReadAllText(host.Path_("Demo.Metadata/Purchase/OrderEntity.entity"));
            Assert.DoesNotContain(@"Sales\Demo", File.ReadAllText(host.Path_("Demo.Metadata/Demo.Metadata.mdproj")));
            Assert.Contains("<Name>OrderEntity</Name>", entity);
            // 305: the table has no columns: the validation window lists the error.
            Assert.Contains("[window] 元数据校验错误列表", output);
            Assert.Contains("Error | 表 [Demo.Sales.OrderTable] 没有列", output);
            Assert.Contains("[status] 元数据校验失败", output);
        }

        [Fact]
        public void ImportTableOpensTheImportWindowBesideServerExplorer()
        {
            // The window takes tables dragged from a database connection in Server Explorer (SQL Server: not here), or
            // lists the tables of a data source of the options to tick and import: here an SQLite file (Mono's provider).
            var host = new Host();
            string db = host.Path_("shop.db");
            using (DbConnection connection = DbProviderFactories.GetFactory("Mono.Data.Sqlite").CreateConnection())
            {
                connection.ConnectionString = "Data Source=" + db;
                connection.Open();
                DbCommand command = connection.CreateCommand();
                command.CommandText = "create table Customer (Id integer, Name varchar(40)); create table Stock (Id integer)";
                command.ExecuteNonQuery();
            }
            string output = host.Run(new[] { "answer no", "options DataSource", "click btnAdd", "set tbName Local", "set cbProvider Mono.Data.Sqlite",
                "set tbConnectionString Data Source=" + db, "ok", "ok" }.Concat(NewProjectWithOrder)
                .Concat(new[] { "node root 306", "click btnConnect", "set clbTables Customer", "fields", "click btnImport" }).ToArray());
            Assert.Contains("[window] 导入数据表", output);
            Assert.Contains("[window] 服务器资源管理器", output);
            Assert.Contains("clbTables (CheckedListBox) = '' of [Customer, Stock] ticked [Customer]", output);
            // The ticked table only, with the database's columns.
            Assert.Contains("[status] 已导入 1 个数据表", output);
            string table = File.ReadAllText(host.Path_("Demo.Metadata/Customer.table"));
            Assert.Contains("<DbTableName>Customer</DbTableName>", table);
            Assert.Contains("<Name>Name</Name>\n      <DbType>VarChar</DbType>\n      <Length>40</Length>", table.Replace("\r", ""));
            Assert.False(File.Exists(host.Path_("Demo.Metadata/Stock.table")), output);
        }

        [Fact]
        public void GenerateSqlOffersTheTablesAndRefusesInvalidOnes()
        {
            // The script goes to the GSQL tool window, which is WPF (not on Mono): the run is checked up to there.
            string output = RunTPlatform(new Host(), "node 258 308", "node root 260", "set Namespace Demo.Sales", "set Name_ Stock", "ok",
                "node 257 309", "ok", "answer yes");
            Assert.Contains("[dialog] 生成建库脚本", output);
            Assert.Contains("Demo.Sales.OrderTable (CheckBox) = True", output);
            Assert.Contains("Demo.Sales.Stock (CheckBox) = True", output);
            // The entity's table has no columns: only the other table goes on.
            Assert.Contains("下表未通过校验,将无法生成脚本：\nDemo.Sales.OrderTable\n是否继续生成脚本?", output.Replace("\r", ""));
            Assert.Contains("GenerateSQLCmd]时发生错误", output);
            Assert.Contains("PresentationCore", output);
        }

        [Fact]
        public void RefreshRebuildIndexAndSearchOnTheProject()
        {
            string output = RunTPlatform(new Host(), "close", "node root 310", "node root 324",
                "node root 311", "set Search Demo.Sales.Nothing", "ok", "answer ok", "set Search Demo.Sales.Order", "ok");
            Assert.Contains("刷新成功.", output);
            Assert.Contains("[status] 重建索引成功.", output);
            Assert.Contains("Demo.Sales.Order | Entity", output);
            Assert.Contains("请选择一个元数据", output);
            // The chosen metadata opens in its editor.
            Assert.Contains("[window] Order.entity", output.Substring(output.IndexOf("> node root 311")));
        }

        [Fact]
        public void CopyNewMakesACopyAndCopyFullNameReachesTheClipboard()
        {
            var host = new Host();
            string output = RunTPlatform(host, "node 258 312", "ok", "save", "node 258 312", "set Namespace Demo.DemoData", "set Name_ Archived", "ok",
                "node 258 313");
            Assert.Contains("[window] Order_Copy.entity", output);
            Assert.Contains("<Name>Order_Copy</Name>", File.ReadAllText(host.Path_("Demo.Metadata/Sales/Order_Copy.entity")));
            // A copy into another namespace goes to that namespace's folder.
            Assert.Contains("<Namespace>Demo.DemoData</Namespace>", File.ReadAllText(host.Path_("Demo.Metadata/DemoData/Archived.entity")));
            // 313 puts the full name on the WPF clipboard (System.Windows.Clipboard), which Mono lacks.
            Assert.Contains("CopyFullNameCmd]时发生错误", output);
            Assert.Contains("PresentationCore", output);
        }

        [Fact]
        public void RenamePackageRefactorsTheNamespaces()
        {
            // The package holds several files: each file's project item follows, and the project opens again.
            var host = new Host();
            string output = RunTPlatform(host, "node 257 257", "set Name_ Customer", "ok", "node 257 260", "set Name_ Stock", "ok", "saveall",
                "node 257 325", "set txtFolderName Trade", "set zh-CN 贸易", "click btnOk", "answer ok", "saveall",
                "closesolution", "open $work/Demo.sln", "tree");
            Assert.Contains("Demo.Sales.Order/FullName: Demo.Sales.Order -> Demo.Trade.Order", output);
            Assert.Contains("Demo.Sales.Stock/FullName: Demo.Sales.Stock -> Demo.Trade.Stock", output);
            Assert.Contains("<Namespace>Demo.Trade</Namespace>", File.ReadAllText(host.Path_("Demo.Metadata/Trade/Order.entity")));
            Assert.Contains("<Namespace>Demo.Trade</Namespace>", File.ReadAllText(host.Path_("Demo.Metadata/Trade/Stock.table")));
            Assert.False(Directory.Exists(host.Path_("Demo.Metadata/Sales")));
            string project = File.ReadAllText(host.Path_("Demo.Metadata/Demo.Metadata.mdproj"));
            foreach (string file in new[] { "Customer.entity", "Order.entity", "Stock.table" })
            {
                Assert.Contains(@"Include=""Trade\" + file + @"""", project);
            }
            Assert.DoesNotContain(@"Sales\", project);
            Assert.Contains("    257 Trade\n      259 Customer\n      258 Order\n      260 Stock\n",
                output.Substring(output.LastIndexOf("> tree", System.StringComparison.Ordinal)).Replace("\r", ""));
        }

        [Fact]
        public void MaintainPackagesInfoOpensThePackagesFile()
        {
            var host = new Host();
            string output = RunTPlatform(host, "node root 326");
            Assert.Contains("[window] Packages.Packages", output);
            Assert.True(File.Exists(host.Path_("Demo.Metadata/Packages.Packages")), output);
        }

        [Fact]
        public void LocateGeneratedFileOffersTheEntitysFiles()
        {
            string output = RunTPlatform(new Host(), "node 258 327", "ok");
            Assert.Contains("[dialog] 选择生成的文件", output);
            Assert.Contains("OrderService.Readonly.cs", output);
            // Nothing was generated: the Biz project is not in the solution.
            Assert.Contains("目标文件：Order.cs 不存在，无法定位！", output);
            // Generated: the Biz and WebSite projects of the solution hold the files, and the chosen one opens.
            Host generated = GeneratedSolution();
            output = new Host().Run("answer no", "open " + generated.Path_("Demo.sln"), "node 1/258 327", "ok", "node 1/259 327", "ok");
            Assert.Contains("[solution] Demo.sln (3 projects)", output);
            string entity = output.Substring(output.IndexOf("> node 1/258 327", System.StringComparison.Ordinal));
            Assert.Contains("    Order.Readonly.cs | Visual C# Source File", entity);
            Assert.Contains("[window] Order.cs", entity);
            // A page: its controller, .aspx and .js.
            string page = output.Substring(output.IndexOf("> node 1/259 327", System.StringComparison.Ordinal));
            Assert.Contains("    Home.aspx | ASP.NET Server Page", page);
            Assert.Contains("    Home.js | JScript", page);
            Assert.Contains("[window] HomeUIController.cs", page);
            // Neither an error nor "not found": the opened file's window is activated.
            Assert.DoesNotContain("[message]", output.Substring(output.IndexOf("> open", System.StringComparison.Ordinal)));
        }

        [Fact]
        public void MoveMetadataMovesTheFileToTheChosenNamespace()
        {
            var host = new Host(iStudio: true);
            string output = RunIStudio(host, "node 258 329", "set DestItem Demo", "ok");
            Assert.Contains("[dialog] 移动元数据", output);
            Assert.False(File.Exists(host.Path_("Demo.Metadata/Sales/Order.entity")), output);
            Assert.Contains("<Namespace>Demo</Namespace>", File.ReadAllText(host.Path_("Demo.Metadata/Order.entity")));
            string project = File.ReadAllText(host.Path_("Demo.Metadata/Demo.Metadata.mdproj"));
            Assert.Contains("<EmbeddedResource Include=\"Order.entity\">", project);
            Assert.DoesNotContain(@"Sales\Order.entity", project);
        }

        [Fact]
        public void UpdatePageMetadataSavesTheCheckedPages()
        {
            string output = RunTPlatform(new Host(), "node root 262", "set Namespace Demo.Sales", "set Name_ Home", "ok",
                "node root 337", "set Demo.Sales.Home False", "ok", "answer ok", "set Demo.Sales.Home True", "ok");
            Assert.Contains("请至少选择一个页面", output);
            Assert.Contains("已更新 1 个页面", output);
        }

        [Fact]
        public void CommandsAreOfferedOnlyWhereTheCodeSays()
        {
            // TPlatform: 304/329 are IStudio commands; 308 needs an entity, 307 a table; 310/324 the project, 325 a
            // folder; 336 (activity) and 2457 (experimental hive) no node here has; 338 is offered on metadata files, not folders.
            string output = RunTPlatform(new Host(), "node 258 304", "node 258 329", "node 257 308", "node 258 307",
                "node 257 310", "node 258 324", "node 258 325", "node 258 336", "node 257 338", "node 258 2457", "node 258 338",
                "node root 277", "set Name_ OrderForm", "ok", "fields", "click 测试运行");
            foreach (string id in new[] { "304", "329", "308", "307", "310", "324", "325", "336", "338", "2457" })
            {
                Assert.Contains("node command " + id + " is not enabled on this node", output);
            }
            // On the entity 338 runs: it asks for the App folder first.
            Assert.Contains("[message] 提示: 无法部署：App安装路径为空。", output.Substring(output.IndexOf("> node 258 338")));
            // The biz-form editor's toolbar button 测试运行 runs 336 on the form's node all the same: it saves, validates
            // and stops at the new form's missing default activity.
            Assert.Contains("TestRun (ToolStripButton) = '测试运行'", output);
            Assert.Contains("测试运行业务表单 \"OrderForm\" 发生异常结束。\n详细信息：没有默认活动页面，不能运行！", output.Replace("\r", ""));
            // IStudio: 305, 312 and 313 are TPlatform commands.
            output = RunIStudio(new Host(iStudio: true), "node 258 305", "node 258 312", "node 258 313");
            foreach (string id in new[] { "305", "312", "313" })
            {
                Assert.Contains("node command " + id + " is not enabled on this node", output);
            }
        }
    }
}
