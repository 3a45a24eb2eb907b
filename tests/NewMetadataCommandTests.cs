/*
 * Tests the node commands that add metadata by running text scripts through a Host and checking
 * what it prints (windows, messages, tree lines, dialog fields) and the files it leaves on disk.
 * The Kinds table drives the main test: each row's command is run on the project root with
 * namespace Demo.Sales, and the test checks the file, its model class, namespace, name, project
 * entry and tree node both before and after the solution is reopened. The other tests cover
 * packages, the checks of the name and package dialogs, biz-form name uniqueness, and commands
 * offered only while Shift or Alt is held. Each test builds its own Host and script.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Designer.Tests
{
    /// <summary>
    /// The node commands that add metadata (C: 257–293): name dialog → object → file added to the project → editor opened.
    /// </summary>
    public class NewMetadataCommandTests
    {
        // command id, name typed, file extension, model class written into the file
        private static readonly string[][] Kinds =
        {
            new[] { "257", "Order", "entity", "PersistentEntityInfo" },
            new[] { "258", "OrderService", "service", "ServiceInfo" },
            new[] { "259", "OrderQuery", "query", "QueryEntityInfo" },
            new[] { "260", "T_ORDER", "table", "DataTableInfo" },
            new[] { "261", "OrderState", "enum", "EnumInfo" },
            new[] { "262", "OrderPage", "page", "PageInfo" },
            new[] { "263", "OrderSql", "namedsql", "NamedSqlInfo" },
            new[] { "265", "OrderText", "resource", "ResourceInfo" },
            new[] { "272", "OrderVo", "poco", "EntityInfo" },
            new[] { "274", "Region", "bizdim", "BizDimensionInfo" },
            new[] { "275", "Dict", "datadict", "DataDictInfo" },
            new[] { "277", "OrderForm", "bizform", "BizFormInfo" },
            new[] { "288", "OrderDiagram", "diagram", "EntityDiagram" },
        };

        [Fact]
        public void EachNewMetadataCommandWritesItsFileAddsTheNodeAndOpensTheEditor()
        {
            var host = new Host();
            // "answer no" declines the start-up prompt, so the General page's library and resource
            // folders are not set for these projects.
            var script = new List<string> { "answer no", "new $work Demo" };
            foreach (string[] kind in Kinds)
            {
                // Every kind is made on the root with namespace Demo.Sales, so each file goes to
                // the Sales folder; for example, row 258 gives Sales/OrderService.service.
                script.AddRange(new[] { "node root " + kind[0], "set Namespace Demo.Sales", "set Name_ " + kind[1], "ok" });
            }
            // A namespace holding the root's text further on (Demo.DemoData), and one not under the folder it is made from
            // (Demo.Purchase from folder 257 Sales): each in the folder of its own namespace.
            script.AddRange(new[] { "node root 257", "set Namespace Demo.DemoData", "set Name_ Cust", "ok",
                "node 257 257", "set Namespace Demo.Purchase", "set Name_ Bill", "ok" });
            // The first tree shows the nodes as they are made and the second shows them read back
            // from disk; the final call locates Cust by its full name.
            script.AddRange(new[] { "tree", "saveall", "closesolution", "open $work/Demo.sln", "tree", "call MetadataLocateByNameCmd metadata:Demo.DemoData.Cust" });
            string output = host.Run(script.ToArray());
            // Output before "> open" belongs to the first session and output after it to the
            // reopened one. The assert guards the Substring calls below, since IndexOf returns -1
            // when the marker is missing.
            int reopened = output.IndexOf("> open");
            Assert.True(reopened > 0, output);
            string project = File.ReadAllText(host.Path_("Demo.Metadata/Demo.Metadata.mdproj"));
            foreach (string[] kind in Kinds)
            {
                // Name column plus extension column, e.g. "OrderState" and "enum" give
                // "OrderState.enum".
                string file = kind[1] + "." + kind[2];
                Assert.Contains("[window] " + file, output);
                string path = host.Path_("Demo.Metadata/Sales/" + file);
                Assert.True(File.Exists(path), kind[0] + " wrote no " + file + "\n" + output);
                string text = File.ReadAllText(path);
                // The model class must appear as the last segment of a quoted type name, e.g.
                // ".EnumInfo\"".
                Assert.Contains("." + kind[3] + "\"", text);
                Assert.Contains("<Namespace>Demo.Sales</Namespace>", text);
                Assert.Contains("<Name>" + kind[1] + "</Name>", text);
                Assert.Contains(@"Sales\" + file, project);
                // in the tree when made, and again when the project is read back from its files
                Assert.Contains(" " + kind[1] + "\n", output.Substring(0, reopened));
                Assert.Contains(" " + kind[1] + "\n", output.Substring(reopened));
            }
            // Each file goes to the folder of its own namespace: Cust is not under Sales or at the
            // top, and Bill is not under the Sales folder it was made from.
            Assert.True(File.Exists(host.Path_("Demo.Metadata/DemoData/Cust.entity")), output);
            Assert.True(File.Exists(host.Path_("Demo.Metadata/Purchase/Bill.entity")), output);
            // No project path may nest a namespace folder under Sales, as Sales\DemoData or
            // Sales\Demo... would.
            Assert.DoesNotContain(@"Sales\Demo", project);
            // Only output after the last call is searched, so this window comes from locating Cust
            // and not from creating it.
            Assert.Contains("[window] Cust.entity", output.Substring(output.LastIndexOf("> call")));
            // the table gets its key column and primary key from its name
            Assert.Contains("<Name>PK_T_ORDER</Name>", File.ReadAllText(host.Path_("Demo.Metadata/Sales/T_ORDER.table")));
        }

        [Fact]
        public void NewPackageMakesTheFolderAndKeepsItsAliasInThePackagesFile()
        {
            var host = new Host();
            // The package alias goes into the project's Packages file, which exists once the project has been saved.
            string output = host.Run("answer no", "new $work Demo", "saveall", "closesolution", "open $work/Demo.sln",
                "node root 273", "set txtFolderName Finance", "set zh-CN 财务", "ok", "tree");
            // The package becomes a real folder, a Folder item in the project and a node in the
            // tree.
            Assert.True(Directory.Exists(host.Path_("Demo.Metadata/Finance")), output);
            Assert.Contains(@"<Folder Include=""Finance\"">", File.ReadAllText(host.Path_("Demo.Metadata/Demo.Metadata.mdproj")));
            Assert.Contains(" Finance\n", output.Substring(output.LastIndexOf("> tree")));
            string packages = File.ReadAllText(host.Path_("Demo.Metadata/Packages.Packages"));
            Assert.Contains("<FullName>Demo.Finance</FullName>", packages);
            Assert.Contains("财务", packages);
            // a command on the package starts from the package's namespace
            string id = Regex.Match(host.Run("answer no", "open $work/Demo.sln", "tree"), @"(\d+) Finance\n").Groups[1].Value;
            // Accepting the dialog unchanged keeps its default name, which is why the file checked
            // below is NewEntity.entity.
            output = host.Run("answer no", "open $work/Demo.sln", "node " + id + " 257", "ok");
            Assert.Contains("Namespace (TextBox) = 'Demo.Finance'", output);
            Assert.Contains("<Namespace>Demo.Finance</Namespace>", File.ReadAllText(host.Path_("Demo.Metadata/Finance/NewEntity.entity")));
        }

        [Fact]
        public void PackageDialogKeepsOkOffForATakenOrEmptyName()
        {
            var host = new Host();
            // "sales" differs from the existing "Sales" only in case and is still refused. Each
            // refused ok leaves the dialog open with its tip, which is why cancel follows.
            string output = host.Run("answer no", "new $work Demo", "node root 273", "set txtFolderName Sales", "ok",
                "node root 273", "set txtFolderName sales", "fields", "ok", "set txtFolderName ", "fields", "ok", "cancel", "tree");
            Assert.Contains("lblTipInfo (Label) = '节点\"sales\"已存在.'", output);
            Assert.Contains("lblTipInfo (Label) = '包名称不能为空.'", output);
            // Apart from Properties, only one folder exists; the comparison is lower-cased so the
            // Properties folder is excluded in any case.
            Assert.Single(Directory.GetDirectories(host.Path_("Demo.Metadata")), d => Path.GetFileName(d).ToLower() != "properties");
            // The pattern accepts either case and must match exactly one tree line, so no second
            // folder was added.
            Assert.Single(Regex.Matches(output.Substring(output.LastIndexOf("> tree")), " [Ss]ales\n").Cast<Match>());
        }

        [Fact]
        public void NameDialogRefusesAnEmptyInvalidOrTakenNameAndCancelAddsNothing()
        {
            var host = new Host();
            // With no namespace set, Order is made as Demo.Order. The second dialog tries an empty
            // name, an invalid name and the taken one, then cancels.
            string output = host.Run("answer no", "new $work Demo",
                "node root 257", "set Name_ Order", "ok",
                "node root 257", "set Name_ ", "ok", "set Name_ 1abc", "ok", "set Name_ Order", "ok", "cancel",
                // a name is taken across kinds: an enum may not reuse the entity's full name
                "node root 261", "set Name_ Order", "ok", "cancel",
                "tree");
            Assert.Contains("[message] 错误: 名称不能为空", output);
            Assert.Contains("[message] 错误: 名称 [1abc] 不合法", output);
            // Split length minus one counts the occurrences: one from the entity dialog and one
            // from the enum dialog, giving 2.
            Assert.Equal(2, output.Split(new[] { "[message] 错误: 元数据 [Demo.Order] 已经存在" }, System.StringSplitOptions.None).Length - 1);
            // Only Order.entity is written at the project's top, apart from the project file and
            // MetadataAssemblyInfo.xml, so the refused and cancelled dialogs left no files.
            Assert.Equal(new[] { "Order.entity" }, Directory.GetFiles(host.Path_("Demo.Metadata"), "*.*")
                .Select(Path.GetFileName).Where(f => f != "Demo.Metadata.mdproj" && f != "MetadataAssemblyInfo.xml").ToArray());
            // Exactly one editor window opened, the one for the first Order.
            Assert.Equal(1, output.Split(new[] { "[window] " }, System.StringSplitOptions.None).Length - 1);
        }

        [Fact]
        public void BizFormNameIsUniqueInTheSolutionForItsKind()
        {
            var host = new Host();
            // The second biz form differs only in namespace and is refused; an entity with the
            // same name in that namespace is accepted, so uniqueness is per kind across the
            // solution.
            string output = host.Run("answer no", "new $work Demo",
                "node root 277", "set Namespace Demo.Sales", "set Name_ OrderForm", "ok",
                "node root 277", "set Namespace Demo.Other", "set Name_ OrderForm", "ok", "cancel",
                "node root 257", "set Namespace Demo.Other", "set Name_ OrderForm", "ok");
            Assert.Contains("[message] 错误: 解决方案中已有名为 [OrderForm] 的业务表单", output);
            Assert.False(File.Exists(host.Path_("Demo.Metadata/Other/OrderForm.bizform")), output);
            Assert.True(File.Exists(host.Path_("Demo.Metadata/Other/OrderForm.entity")), output);
        }

        // 278, 279, 293 are offered only while Shift is held and 280, 281, 289, 290 only while Alt is held (Control.ModifierKeys in
        // their QueryCommandStatus): `node` takes a trailing shift|alt word.
        [Fact]
        public void WithShiftHeldTemplatesAndBizDataTypesAreMade()
        {
            var host = new Host();
            // Command 293's dialog uses the fields InitNamespace and MetaDataName instead of
            // Namespace and Name_.
            string output = host.Run("answer no", "new $work Demo",
                "node root 278 shift", "set Namespace Demo.Sales", "set Name_ BillTemplate", "ok",
                "node root 279 shift", "set Namespace Demo.Sales", "set Name_ BillDetail", "ok",
                "node root 293 shift", "set InitNamespace Demo.Sales", "set MetaDataName Money", "ok", "tree");
            // Each row gives name, file extension and model class.
            foreach (string[] kind in new[]
            {
                new[] { "BillTemplate", "bizformtemplate", "BizFormTemplateInfo" },
                new[] { "BillDetail", "bizformdetailtemplate", "BizFormDetailTemplateInfo" },
                new[] { "Money", "bizdatatype", "BizDataTypeInfo" },
            })
            {
                string file = kind[0] + "." + kind[1];
                Assert.Contains("[window] " + file, output);
                Assert.Contains(" " + kind[0] + "\n", output);
                string text = File.ReadAllText(host.Path_("Demo.Metadata/Sales/" + file));
                Assert.Contains("." + kind[2] + "\"", text);
                Assert.Contains("<Namespace>Demo.Sales</Namespace>", text);
                Assert.Contains("<Name>" + kind[0] + "</Name>", text);
            }
        }

        [Fact]
        public void WithAltHeldBIDimensionsAndThemesAreMadeAndTheCubeIsBuiltFromTheThemes()
        {
            var host = new Host();
            // Running 289 before any theme exists gives the "no BI theme" error; the theme's
            // FactTableName is then set in its editor and saved.
            string first = host.Run("answer no", "new $work Demo", "node root 289 alt",
                "node root 280 alt", "set Namespace Demo.BI", "set Name_ SalesDim", "ok",
                "node root 281 alt", "set Namespace Demo.BI", "set Name_ Sales", "ok", "set FactTableName F_SALES", "save");
            Assert.Contains("[message] 错误: 没有BI主题", first);
            Assert.Contains("[window] SalesDim.bidim", first);
            Assert.Contains("<Name>SalesDim</Name>", File.ReadAllText(host.Path_("Demo.Metadata/BI/SalesDim.bidim")));
            Assert.Contains("[window] Sales.bitheme", first);
            string theme = host.Path_("Demo.Metadata/BI/Sales.bitheme");
            Assert.Contains("<FactTableName>F_SALES</FactTableName>", File.ReadAllText(theme));
            // a measure, as the theme editor's collection editor would add it
            File.WriteAllText(theme, File.ReadAllText(theme).Replace("<Measures />",
                "<Measures><Item><Name>Amount</Name><ColumnName>AMOUNT</ColumnName></Item></Measures>"));
            // A new session reads the edited theme: 289 builds the cube, and 290 gets as far as
            // generating the script.
            string second = host.Run("answer no", "open $work/Demo.sln", "node root 289 alt", "node root 290 alt");
            Assert.Contains("[status] 多维数据库创建成。", second);
            // The data warehouse script is built; the GSQL tool window that shows it is WPF (GSQLCtrl), which Mono lacks.
            Assert.Contains("[status] 正在生成数据仓库脚本...", second);
            // PresentationCore is the WPF assembly whose absence ends command 290's run.
            Assert.Contains("PresentationCore", second);
        }

        [Fact]
        public void CommandsAreNotOfferedWhereTheCodeHidesThem()
        {
            var host = new Host();
            // 278, 279, 293 want Shift held and 280, 281, 289, 290 want Alt held as the menu opens; 291 and 292 are never shown;
            // a package is offered on the project, folders and references, not on a metadata file.
            string output = host.Run("answer no", "new $work Demo", "node root 257", "ok",
                "node root 278", "node root 279", "node root 293", "node root 280", "node root 281", "node root 289",
                "node root 290", "node root 291", "node root 292", "node 257 273");
            foreach (string id in new[] { "278", "279", "293", "280", "281", "289", "290", "291", "292", "273" })
            {
                // Each refused command is reported by the host instead of being run.
                Assert.Contains("[host] node command " + id + " is not enabled on this node", output);
            }
            // The package dialog never opened, so 273 was refused on the entity node before any
            // dialog was shown.
            Assert.DoesNotContain("[dialog] 包名称输入框", output);
        }
    }
}
