using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using Xunit;

namespace Designer.Tests
{
    public class EditorTests
    {
        [Fact]
        public void MetadataEditorSavesAGridEditAndReloadsTheFileChangedOutside()
        {
            var host = new Host();
            string file = host.Path_("Demo.Metadata/Sales/Order.entity");
            string saved = null;
            string output = host.Run(new[] { "answer no", "new $work Demo", "node root 257", "set Namespace Demo.Sales", "set Name_ Order", "ok",
                "set TableName T_ORDER", "set Alias Orders", "save" },
                delegate
                {
                    // Changed outside the IDE while its editor is open.
                    saved = File.ReadAllText(file);
                    File.WriteAllText(file, saved.Replace("T_ORDER", "T_OUTSIDE"));
                },
                "node root 310", "edit 258", "fields",
                "node root 262", "set Namespace Demo.Sales", "set Name_ Base", "ok", "close",
                "node root 262", "set Namespace Demo.Sales", "set Name_ OrderPage", "set ParentPageName Demo.Sales.Base", "ok", "close",
                "edit 260", "set Name Base2", "answer ok", "save");
            Assert.Contains("[window] Order.entity", output);
            Assert.Contains("[saved] " + file, output);
            Assert.Contains("<TableName>T_ORDER</TableName>", saved);
            Assert.Contains(">Orders</Value>", saved);
            // Saving an entity with a table name brings its table model in step (SynTableOnEntitySave).
            Assert.Contains("<DbTableName>T_ORDER</DbTableName>", File.ReadAllText(host.Path_("Demo.Metadata/T_ORDER.table")));
            // The project's refresh (310) closes the open editors and drops the cached objects: the editor opened again
            // shows the file as changed outside.
            Assert.Contains("[window closed] Order.entity", output);
            Assert.Contains("TableName [Misc] = 'T_OUTSIDE'", output);
            // Renaming the object in its editor rewrites the objects that refer to it (found through the engine's
            // references) and saving the editor saves them too (SaveInflunceEditor).
            Assert.Contains("Demo.Sales.OrderPage/ParentPageName: Demo.Sales.Base -> Demo.Sales.Base2", output);
            Assert.Contains("<ParentPageName>Demo.Sales.Base2</ParentPageName>", File.ReadAllText(host.Path_("Demo.Metadata/Sales/OrderPage.page")));

            // A save that fails (the folder is now a file) is shown and the pane returns an error: not saved.
            output = host.Run(new[] { "answer no", "open $work/Demo.sln", "edit 258", "set Alias Other" }, delegate
            {
                Directory.Delete(host.Path_("Demo.Metadata/Sales"), true);
                File.WriteAllText(host.Path_("Demo.Metadata/Sales"), "");
            }, "save", "answer ok", "close", "answer yes", "answer ok", "fields", "close", "answer no");
            Assert.Contains("[message] 错误: 保存时出现异常", output);
            Assert.DoesNotContain("[saved]", output);
            // Nor does closing with Yes: the editor stays open with the edit.
            Assert.Contains("Alias [Misc] = 'Other'", output);
        }

        [Fact]
        public void SavingAPageWhileAPageDerivedFromItIsOpenAsksAndCancelSavesNothing()
        {
            var host = new Host();
            string output = host.Run("answer no", "new $work Demo", "node root 262", "set Namespace Demo.Sales", "set Name_ Base", "ok", "close",
                "node root 262", "set Namespace Demo.Sales", "set Name_ OrderPage", "set ParentPageName Demo.Sales.Base", "ok",
                "edit 258", "set Alias Declined", "save", "answer cancel", "close", "answer no");
            Assert.Contains("发现有此页面的派生页面正在编辑", output);
            Assert.DoesNotContain("Declined", File.ReadAllText(host.Path_("Demo.Metadata/Sales/Base.page")));
        }

        [Fact]
        public void ClosingADirtyEditorAsksToSaveAndNoDropsTheEdit()
        {
            var host = new Host();
            string output = host.Run("answer no", "new $work Demo", "node root 257", "set Namespace Demo.Sales", "set Name_ Order", "ok",
                "close",
                "edit 258", "set TableName T_ORDER", "close", "answer yes",
                "edit 258", "set TableName T_OTHER", "close", "answer no",
                "edit 258", "fields", "close");
            string file = host.Path_("Demo.Metadata/Sales/Order.entity");
            // A clean editor closes without asking; a dirty one asks, once per dirty close.
            Assert.Equal(2, output.Split(new[] { "是否保存对以下各项的更改?" }, System.StringSplitOptions.None).Length - 1);
            Assert.Contains("<TableName>T_ORDER</TableName>", File.ReadAllText(file));
            // "No" drops the edit from the engine too: the editor opened again shows the saved value.
            Assert.Contains("TableName [Misc] = 'T_ORDER'", output);
            Assert.DoesNotContain("T_OTHER", File.ReadAllText(file));
        }

        [Fact]
        public void ReferencedMetadataOpensInTheReadOnlyViewer()
        {
            var host = new Host();
            // A metadata assembly: its metadata files are embedded resources named by full name.
            string entity = "<?xml version=\"1.0\" encoding=\"utf-8\"?><Entity type=\"VALRELIO.Runtime.Metadata.Model.Entity.PersistentEntityInfo\">"
                + "<TableName>T_CUSTOMER</TableName><Properties /><Namespace>Demo.Ext</Namespace><SysVersion>1.0.0.0</SysVersion><Name>Customer</Name></Entity>";
            AssemblyBuilder assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("Demo.Ext"), AssemblyBuilderAccess.Save, host.Work);
            ModuleBuilder module = assembly.DefineDynamicModule("Demo.Ext", "Demo.Ext.dll");
            module.DefineManifestResource("Demo.Ext.Customer.entity", new MemoryStream(System.Text.Encoding.UTF8.GetBytes(entity)), ResourceAttributes.Public);
            assembly.Save("Demo.Ext.dll");

            host.Run("answer no", "new $work Demo");
            // The project references the assembly (as the project file holds a reference).
            string project = host.Path_("Demo.Metadata/Demo.Metadata.mdproj");
            File.WriteAllText(project, File.ReadAllText(project).Replace("  <Import ",
                "  <ItemGroup>\n    <Reference Include=\"Demo.Ext\">\n      <HintPath>..\\Demo.Ext.dll</HintPath>\n    </Reference>\n  </ItemGroup>\n  <Import "));
            string output = host.Run("answer no", "open $work/Demo.sln", "select root", "call MetadataLocateByNameCmd metadata:Demo.Ext.Customer", "fields",
                "set TableName T_OTHER", "fields");
            // Not in any project: located by name (521), it shows in the read-only viewer, not in an editor.
            Assert.Contains("[window] Entity: Customer", output);
            Assert.Contains("TableName [Misc] = 'T_CUSTOMER'", output);
            Assert.DoesNotContain("TableName [Misc] = 'T_OTHER'", output);
        }

        [Fact]
        public void GsqlFileOpensInTheGsqlEditorUpToItsWpfControl()
        {
            var host = new Host();
            File.WriteAllText(host.Path_("query.gsql"), "select 1");
            string output = host.Run("answer no", "edit $work/query.gsql");
            // The .gsql extension reaches GSQLEditorFactory and its pane; the pane's control (GSQLCtrl) uses WPF drag
            // types, and PresentationCore is not on Mono: the job runs up to creating that control.
            Assert.Contains("GSQLEditorPane.Initialize", output);
            Assert.Contains("PresentationCore", output);
        }
    }
}
