using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Designer.Tests
{
    /// <summary>The metadata project (new, open, folders, references, property pages, move, build).</summary>
    public class MetadataProjectTests
    {
        // The start-up prompt answered yes: the General page gets the runtime library and resource folders.
        private static readonly string[] SetFolders =
        {
            "answer yes", "set tbLibPath $work/lib", "set txtSysRes $work/res", "ok",
        };

        // A new project Demo (references 257, 258 from the library folder), folder Sales (260) with folder Orders (261),
        // virtual folder 虚节点1 (262), entities Order in Orders and Customer in Sales; closed and opened again:
        // 259 Sales, 260 Orders, 261 虚节点1, 263 Order, 264 Customer.
        private static readonly string[] DemoWithFolders =
        {
            "new $work Demo", "node root 273", "set txtFolderName Sales", "ok", "node 260 273", "set txtFolderName Orders", "ok",
            "node 260 276", "node 261 257", "set Name_ Order", "ok", "node 260 257", "set Name_ Customer", "ok", "save",
            "closesolution", "open $work/Demo.sln", "tree",
        };

        /// <summary>A host whose runtime library folder holds the two platform metadata assemblies a new project references.</summary>
        private static Host HostWithLibrary()
        {
            var host = new Host();
            host.CopyPlatformLibrary("lib");
            return host;
        }

        private static string Run(Host host, string[] setup, params string[] lines)
        {
            return host.Run(SetFolders.Concat(setup).Concat(lines).ToArray()).Replace("\r", "");
        }

        private string Project(Host host)
        {
            return File.ReadAllText(host.Path_("Demo.Metadata/Demo.Metadata.mdproj"));
        }

        [Fact]
        public void NewProjectFromTheTemplateThenNewEntityOpensItsEditor()
        {
            var host = new Host();
            string output = host.Run("answer no", "new $work Demo", "node root 257",
                "set Namespace Demo.Sales", "set Name_ Order", "ok", "tree", "save");
            string project = host.Path_("Demo.Metadata/Demo.Metadata.mdproj");
            Assert.True(File.Exists(project), output);
            Assert.Contains("[window] Order.entity", output);
            Assert.True(File.Exists(host.Path_("Demo.Metadata/Sales/Order.entity")), output);
            Assert.Contains(@"Sales\Order.entity", File.ReadAllText(project));
        }

        [Fact]
        public void NewProjectGetsThePlatformReferencesAndMetadataAssemblyInfoFollowsThem()
        {
            var host = HostWithLibrary();
            string output = Run(host, new[] { "new $work Demo", "tree" }, "node 256 17 std97", "node 257 168 std97", "node 256 1113 std2k", "cancel");
            // B1: the template's files, the project named *.Metadata.mdproj, its guid filled in.
            Assert.DoesNotContain("$ProjectGuid$", Project(host));
            Assert.True(File.Exists(host.Path_("Demo.Metadata/Properties/AssemblyInfo.cs")), output);
            // B4: the two platform assemblies of the library folder are referenced by a new project.
            Assert.Contains("257 VALRELIO.AppFrame.Metadata", output);
            Assert.Contains("VALRELIO.Org.Metadata", output);
            // The references folder itself cannot be deleted; removing one reference takes it out of the project file and out
            // of MetadataAssemblyInfo.xml.
            Assert.Contains("[host] node command 17 is not enabled on this node", output);
            Assert.DoesNotContain("VALRELIO.AppFrame.Metadata", Project(host));
            Assert.Contains(@"<HintPath>..\lib\VALRELIO.Org.Metadata.dll</HintPath>", Project(host));
            Assert.Contains("<AssemblyReferences>VALRELIO.Org.Metadata</AssemblyReferences>", File.ReadAllText(host.Path_("Demo.Metadata/MetadataAssemblyInfo.xml")));
            // Add Reference opens the picker. Choosing an entry there ends in MetadataProjectNode.AddComponent's
            // Marshal.PtrToStructure of VSCOMPONENTSELECTORDATA, whose BSTR fields Mono cannot marshal: tested up to the picker.
            Assert.Contains("[dialog] 添加引用", output);
            // Its projects page lists the solution's other projects.
            host.Run("new $work Other");
            File.WriteAllText(host.Path_("Both.sln"), "\nMicrosoft Visual Studio Solution File, Format Version 11.00\n# Visual Studio 2010\n"
                + string.Concat(new[] { "Demo.sln", "Other.sln" }.SelectMany(s => File.ReadAllLines(host.Path_(s)).Where(l => l.StartsWith("Project(")).Select(l => l + "\nEndProject\n")))
                + "Global\nEndGlobal\n");
            output = host.Run("open $work/Both.sln", "node 1/256 1113 std2k", "cancel");
            Assert.Contains("lstProjects (ListBox) = '' of [Other.Metadata]", output);
        }

        [Fact]
        public void FoldersAndVirtualFoldersComeBackNestedWhenTheProjectIsOpened()
        {
            var host = HostWithLibrary();
            string output = Run(host, DemoWithFolders);
            string opened = output.Substring(output.LastIndexOf("> tree", StringComparison.Ordinal));
            Assert.Contains("  root Demo.Metadata\n    256 引用\n      257 VALRELIO.AppFrame.Metadata\n      258 VALRELIO.Org.Metadata\n"
                + "    259 Sales\n      260 Orders\n        263 Order\n      261 虚节点1\n      264 Customer\n", opened);
            Assert.Contains("<VirtualFolder Include=\"Sales\\\">\n      <LogicPath>Sales\\虚节点1\\</LogicPath>", Project(host).Replace("\r", ""));
            Assert.True(File.Exists(host.Path_("Demo.Metadata/Sales/Orders/Order.entity")), output);
            // The project file opened alone: the same tree; it keeps its guid and is not changed.
            string project = Project(host);
            output = host.Run("open $work/Demo.Metadata/Demo.Metadata.mdproj", "tree").Replace("\r", "");
            Assert.Contains("  root Demo.Metadata\n    256 引用\n      257 VALRELIO.AppFrame.Metadata\n", output);
            Assert.DoesNotContain("是否保存对以下各项的更改", output);
            Assert.Equal(project, Project(host));
        }

        [Fact]
        public void FoldersAreRenamedAndDeletedAndANewFolderMustNotExistYet()
        {
            var host = HostWithLibrary();
            string output = Run(host, DemoWithFolders, "rename 261 Views", "rename 260 Archive", "node 260 325", "set txtFolderName Archive", "ok", "answer ok",
                "node root 273", "set txtFolderName Sales", "fields", "cancel");
            // A folder (a package) is not renamed in place but by its command (325), which asks before it refactors the
            // namespaces of the metadata under it, then moves them.
            Assert.Contains("[host] rename: node 260 cannot be renamed", output);
            Assert.Contains("将 \"Orders\" 重构为 \"Archive\"", output);
            Assert.True(File.Exists(host.Path_("Demo.Metadata/Sales/Archive/Order.entity")), output);
            Assert.Contains(@"<EmbeddedResource Include=""Sales\Archive\Order.entity"">", Project(host));
            Assert.Contains(@"<LogicPath>Sales\Views\</LogicPath>", Project(host));
            // The package dialog refuses a name the project has already.
            Assert.Contains("节点\"Sales\"已存在.", output);
            // A virtual folder leaves only the project file; a folder is deleted with its files (to the recycle bin where
            // there is one).
            output = host.Run("open $work/Demo.sln", "tree", "node root 276", "rename 265 Misc", "node 261 17 std97", "node 260 17 std97", "tree");
            // A virtual folder at the project's top stands for the project folder (include "\").
            Assert.Contains("    265 Misc\n", output.Replace("\r", ""));
            Assert.Contains("<VirtualFolder Include=\"\\\">\n      <LogicPath>Misc\\</LogicPath>", Project(host).Replace("\r", ""));
            Assert.True(Directory.Exists(host.Path_("Demo.Metadata/Sales")), output);
            Assert.False(Directory.Exists(host.Path_("Demo.Metadata/Sales/Archive")), output);
            Assert.DoesNotContain("Views", Project(host));
            Assert.DoesNotContain("Order.entity", Project(host));
            Assert.Contains("Customer.entity", Project(host));
        }

        [Fact]
        public void PropertyPagesWriteTheProjectFileAndMetadataFilesShowTheirProperties()
        {
            var host = HostWithLibrary();
            string output = Run(host, DemoWithFolders, "properties root", "set PrefixCode XY", "set GenerateOnSave True", "ok",
                "properties 263", "fields");
            Assert.Contains("[dialog] Demo.Metadata 属性页", output);
            Assert.Contains("<PrefixCode>XY</PrefixCode>", Project(host));
            Assert.Contains("<GenerateOnSave>True</GenerateOnSave>", Project(host));
            // The entity's node properties: the file's build action and the entity's own GenerateService.
            Assert.Contains("GenerateService [高级] = 'True'", output);
            Assert.Contains("BuildAction [高级] = 'EmbeddedResource'", output);
        }

        [Fact]
        public void RootNamespaceChangeRenamesOnlyTheMetadataUnderTheOldRoot()
        {
            // DemoX.Sales only begins with the letters of the root Demo: it is not under it and is not renamed.
            var host = new Host();
            string output = host.Run("answer no", "new $work Demo", "node root 257", "set Namespace Demo.Sales", "set Name_ Order", "ok",
                "node root 257", "set Namespace DemoX.Sales", "set Name_ Item", "ok", "saveall",
                "properties root", "set RootNameSpace Shop", "answer yes", "answer ok", "ok");
            Assert.Contains("<Namespace>Shop.Sales</Namespace>", File.ReadAllText(host.Path_("Demo.Metadata/Sales/Order.entity")));
            Assert.DoesNotContain("Shop.X.", output);
            Assert.False(Directory.Exists(host.Path_("Demo.Metadata/X")), output);
        }

        [Fact]
        public void CutAndPasteMovesAMetadataFileAndTheProjectBuilds()
        {
            var host = HostWithLibrary();
            // Customer into Orders takes the folder's namespace; Order cut and pasted into its own folder stays.
            string output = Run(host, DemoWithFolders, "node 264 16 std97", "node 260 26 std97", "node 263 16 std97", "node 260 26 std97",
                "tree", "node root 892 std97");
            Assert.True(File.Exists(host.Path_("Demo.Metadata/Sales/Orders/Customer.entity")), output);
            Assert.False(File.Exists(host.Path_("Demo.Metadata/Sales/Customer.entity")), output);
            Assert.Contains(@"<LogicPath>Sales\Orders\Customer.entity</LogicPath>", Project(host));
            Assert.Contains("<Namespace>Demo.Sales.Orders</Namespace>", File.ReadAllText(host.Path_("Demo.Metadata/Sales/Orders/Customer.entity")));
            Assert.True(File.Exists(host.Path_("Demo.Metadata/Sales/Orders/Order.entity")), output);
            Assert.Contains(@"<LogicPath>Sales\Orders\Order.entity</LogicPath>", Project(host));
            Assert.Contains("========== Demo.Metadata Build: 成功 ==========", output);
            Assert.True(File.Exists(host.Path_("Demo.Metadata/bin/Demo.Metadata.dll")), output);
        }
    }
}
