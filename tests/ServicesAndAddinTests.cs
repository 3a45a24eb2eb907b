using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using Microsoft.CSharp;
using Xunit;

namespace Designer.Tests
{
    /// <summary>
    /// Services handed to the maker's controls (I1), add-ins (I2), the solution listener (I3).
    /// </summary>
    public class ServicesAndAddinTests
    {
        // An add-in as a third party writes one: a class marked [StudioAddin] offering one node command, kept in a library
        // of its own in the runtime library folder. The command appends the full names of the metadata it is given to a
        // file (its path compiled in as OUTPUT), then what it reads of the studio through the add-in API: a setting, an
        // open command and the pinyin service.
        private const string AddinSource = @"
using VALRELIO.Studio.Extensibility;
using VALRELIO.Studio.Extensibility.Service;

[StudioAddin]
public class ExportAddin : IStudioAddin
{
    public IStudioNodeCommand[] QueryCommands() { return new IStudioNodeCommand[] { new ExportNames() }; }
    public IStudioServiceProvider GetServiceProvider() { return null; }
}";

        private const string CommandSource = @"
using System.IO;
using System.Linq;
using VALRELIO.Runtime.Metadata.Engine;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Studio.Extensibility;
using VALRELIO.Studio.Controls.IStudio.Services;
using VALRELIO.Studio.Extensibility.Service;

public class ExportNames : IStudioNodeCommand, IStudioEnviromentAware
{
    public static string Output = OUTPUT;
    private IStudioEnviroment _env;
    public void SetStudioEnviroment(IStudioEnviroment enviroment) { _env = enviroment; }
    public string ID { get { return ""Export""; } }
    public string Text { get { return ""导出全名""; } }
    public int Priority { get { return 0; } }
    public ExtenMetadataNodeType ExecuteNodeType { get; set; }
    public bool IsVisable(ExtenMetadataNodeType nodeType) { return nodeType == ExtenMetadataNodeType.Entity || nodeType == ExtenMetadataNodeType.ProjectNode; }
    public bool AccessNodeType(ExtenMetadataNodeType nodeType) { return nodeType == ExtenMetadataNodeType.Entity; }
    public void Execute(IRootMetadataObject[] rootObjects, IMetadataEngine engine, object param)
    {
        File.AppendAllText(Output, string.Join("","", rootObjects.Select(o => o.FullName).ToArray()) + ""|"" +
            string.Join("";"", _env.StudioConfig.ResourcePath) + ""|"" + _env.HasOpenCommand(StudioOpenCmdNames.DeployToFolderCmdName) + ""|"" +
            StudioServiceManager.GetService<IStudioPinyinService>().GetPascalStylePinyin(""订单"") + ""\n"");
    }
}";

        private static string HostFolder
        {
            get { return Path.GetDirectoryName(new Uri(typeof(Host).Assembly.CodeBase).LocalPath); }
        }

        private static void Compile(string output, string source, params string[] references)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(output));
            var options = new CompilerParameters(new[] { "System.dll", "System.Core.dll" }.Concat(references).ToArray(), output);
            CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(options, source);
            Assert.False(results.Errors.HasErrors, string.Join("\n", results.Errors.Cast<CompilerError>().Select(e => e.ToString())));
        }

        /// <summary>TPlatform start with the runtime library folder set to $work/lib (the option page, saved in the home).</summary>
        private static Host WithRuntimeLibrary()
        {
            var host = new Host();
            Directory.CreateDirectory(host.Path_("lib"));
            Directory.CreateDirectory(host.Path_("res"));
            host.Run("answer yes", "set tbLibPath $work/lib", "set txtSysRes $work/res", "ok");
            return host;
        }

        [Fact]
        public void TheBizFormWizardAsksTheStudiosServiceForNamesInTheSolution()
        {
            // The new biz form dialog (the maker's control) checks the name through IStudioBizNewWizardService, which
            // StudioInternalServiceProvider hands it: the same name in another namespace is refused.
            var host = new Host();
            string output = host.Run("answer no", "new $work Demo",
                "node root 277", "set Namespace Demo.Sales", "set Name_ Bill", "ok", "save",
                "node root 277", "set Namespace Demo.Trade", "set Name_ Bill", "ok", "answer ok", "set Name_ Bill2", "ok", "saveall");
            Assert.Contains("解决方案中已有名为 [Bill] 的业务表单", output);
            Assert.Contains("[window] Bill2.bizform", output);
            Assert.False(File.Exists(host.Path_("Demo.Metadata/Trade/Bill.bizform")), output);
        }

        [Fact]
        public void AnAddinsNodeCommandAppearsAndRunsOnTheMetadata()
        {
            var host = WithRuntimeLibrary();
            string exported = host.Path_("exported.txt");
            string standIn = Path.Combine(HostFolder, "VALRELIO.StandIn.dll");
            Compile(host.Path_("lib/Export.Commands.dll"), CommandSource.Replace("OUTPUT", "@\"" + exported + "\""), standIn);
            Compile(host.Path_("Studio/Addins/Export.Addin.dll"), AddinSource, standIn, host.Path_("lib/Export.Commands.dll"));
            // Add-ins are read from <runtime library>\..\Studio\Addins at start, the libraries they use also from the runtime
            // library folder; the first command gets 1025.
            string output = host.Run("new $work Demo", "node root 257", "set Namespace Demo.Sales", "set Name_ Order", "ok", "save",
                "node 258 1025", "node 257 1025", "node 258 308", "node root 1025");
            Assert.Contains("[host] node command 1025: 导出全名", output);
            // On the entity: that entity; on the project: the metadata of the kinds the add-in takes (not the table). The
            // add-in reads the resource folder option, finds the DeployToFolder open command and gets the pinyin (initials) of 订单.
            string read = "|" + host.Path_("res") + "|True|DD";
            Assert.Equal(new[] { "Demo.Sales.Order" + read, "Demo.Sales.Order" + read }, File.ReadAllLines(exported));
            // Not offered where the add-in says no (a folder).
            Assert.Contains("node command 1025 is not enabled on this node", output);
        }

        [Fact]
        public void OpeningANewProjectAddsTheDefaultReferencesAndThePackagesFile()
        {
            var host = WithRuntimeLibrary();
            host.CopyPlatformLibrary("lib");
            Directory.CreateDirectory(host.Path_("Demo"));
            string output = host.Run("new $work Demo", "tree", "closesolution");
            string project = File.ReadAllText(host.Path_("Demo.Metadata/Demo.Metadata.mdproj"));
            Assert.Contains("VALRELIO.AppFrame.Metadata", project);
            Assert.Contains("VALRELIO.Org.Metadata", project);
            // The packages file is made with the project's root namespace.
            Assert.Contains("<Namespace>Demo</Namespace>", File.ReadAllText(host.Path_("Demo.Metadata/Packages.Packages")));
            Assert.Contains("Packages", output.Substring(output.IndexOf("> tree")));
            // On close the empty folder beside the project (its name without ".Metadata") is removed.
            Assert.False(Directory.Exists(host.Path_("Demo")), output);
        }
    }
}
