using Xunit;

namespace Designer.Tests
{
    public class ToolWindowAndOptionTests
    {
        [Fact]
        public void ToolWindowsShowWhatTheirCommandsHandThem()
        {
            var host = new Host();
            string output = host.Run("answer no", "options DataSource", "click btnAdd", "set tbName Local",
                "set cbProvider System.Data.SqlClient", "set tbConnectionString Data Source=localhost", "ok", "ok",
                "new $work Demo", "node root 257", "ok", "set Name 1bad", "save", "menu 516", "fields",
                "node root 306", "fields", "toolwindow GSQLToolWindow");
            // Validation errors: saving an invalid entity validates it and lists the error.
            Assert.Contains("[window] 元数据校验错误列表", output);
            Assert.Contains("Error | 名称 [1bad] 只能由字母、数字和下划线组成，且不能以数字开头 | Demo.1bad | Entity", output);
            // Import table: opened on the project with the data sources of the options.
            Assert.Contains("[window] 导入数据表", output);
            Assert.Contains("lblTarget (Label) = '导入到: Demo.Metadata'", output);
            Assert.Contains("cbDataSource (ComboBox) = 'Local' of [Local]", output);
            // GSQL: its control (GSQLCtrl) uses WPF drag types and PresentationCore is not on Mono: it runs up to that control.
            Assert.Contains("GSQLToolWindow..ctor", output);
            Assert.Contains("PresentationCore", output);

            // Navigator (IStudio): shown by "show module solution" (769), its tree over the module solutions.
            output = new Host(iStudio: true).Run("menu 769", "fields");
            Assert.Contains("[window] 模块解决方案", output);
            Assert.Contains("NavigatorTree (TreeView)", output);
        }

        [Fact]
        public void OptionPagesPersistAcrossARestartAndReachTheirReaders()
        {
            var host = new Host();
            string bizConfig = host.Path_("applications/valrelio-default/Biz/biz.config");
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(bizConfig));
            System.IO.File.WriteAllText(bizConfig, "<application xmlns=\"http://www.vendor.example/valrelio/6.0/xsd\"><system><appSettings /></system></application>");
            string output = host.Run("answer yes", "set tbLibPath $work", "set txtSysRes $work", "set rbAlias True", "set tbCurrentCulture en", "ok",
                "options Validation", "set ValidateOnSave False", "ok",
                "options IDE", "set ShowCloseAllCommand False", "ok",
                "options TDebug", "set AppDebugUserCode tester", "ok",
                "options App", "set AppInstallPath $work", "set Address " + System.Net.Dns.GetHostName(), "set Port 8080", "ok",
                "options Publish", "set CreateTable True", "ok",
                "options DataSource", "click btnAdd", "set tbName Local", "set cbProvider System.Data.SqlClient",
                "set tbConnectionString Data Source=localhost", "ok", "ok",
                "menu 514", "new $work Demo", "node root 257", "ok", "set Name 1bad", "set Alias Order", "save", "menu 530");
            // The first start asks for the folders and shows the General page.
            Assert.Contains("[dialog] TPlatform - General", output);
            // IDE: the "close all" command is hidden; Validation: a save no longer validates.
            Assert.Contains("[host] menu command 514 is not enabled", output);
            Assert.Contains("[saved]", output);
            Assert.DoesNotContain("[status] 元数据校验", output);
            // App and TDebug: T-platform debugging (530) uses the site and writes the debug user into the site's config.
            Assert.Contains("Web地址: http://" + System.Net.Dns.GetHostName() + ":8080", output);
            Assert.Contains("<appSetting name=\"debugUserCode\">tester</appSetting>", System.IO.File.ReadAllText(bizConfig));
            // General: the current language is the one the editor's texts are typed in.
            Assert.Contains("<Value Culture=\"en\">Order</Value>", System.IO.File.ReadAllText(host.Path_("Demo.Metadata/1bad.entity")));

            // A restart in the same home: the folders are set (no prompt), and every page shows what was stored.
            output = host.Run("options General", "cancel", "options Validation", "cancel", "options IDE", "cancel",
                "options TDebug", "cancel", "options App", "cancel", "options Publish", "cancel", "options DataSource", "cancel",
                "menu 514");
            Assert.DoesNotContain("使用T平台插件之前", output);
            Assert.Contains("tbLibPath (TextBox) = '" + host.Work + "'", output);
            Assert.Contains("rbAlias (RadioButton) = True", output);
            Assert.Contains("tbCurrentCulture (TextBox) = 'en'", output);
            Assert.Contains("ValidateOnSave [元数据校验] = 'False'", output);
            Assert.Contains("ShowCloseAllCommand [IDE增强] = 'False'", output);
            Assert.Contains("AppDebugUserCode [T平台调试] = 'tester'", output);
            Assert.Contains("Port [平台站点] = '8080'", output);
            Assert.Contains("CreateTable [发布] = 'True'", output);
            Assert.Contains("Local | System.Data.SqlClient", output);
            Assert.Contains("[host] menu command 514 is not enabled", output);
        }
    }
}
