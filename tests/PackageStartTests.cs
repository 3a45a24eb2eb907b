using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Designer.Tests
{
    /// <summary>The package's constructor and Initialize, in TPlatform mode and in IStudio mode.</summary>
    public class PackageStartTests
    {
        [Fact]
        public void TPlatformStartAsksForTheFoldersAndLoadsThePackage()
        {
            var host = new Host();
            string output = host.Run("answer no", "menu 514", "menu 770");
            Assert.Contains("使用T平台插件之前", output);
            Assert.Contains("[host] package DesignerPackage loaded", output);
            Assert.DoesNotContain("failed", output);
            // EnviromentGuard: the GSQL editor and its extension mapping in the user's registry (Mono keeps it under HOME).
            string registry = Path.Combine(host.Home, ".mono/registry/CurrentUser/software/microsoft/visualstudio");
            Assert.Contains("6474F68B-B832-4EC2-A171-D12B177D0CB0", File.ReadAllText(Path.Combine(registry, "10.0/default editors/gsql/values.xml")));
            Assert.True(File.Exists(Path.Combine(registry, "10.0_config/fileextensionmapping/{6474f68b-b832-4ec2-a171-d12b177d0cb0}/values.xml")));
            // The IStudio menu commands are added only in IStudio mode.
            Assert.Contains("[host] no menu command 770", output);
        }

        [Fact]
        public void TheReadmeStartExampleSetsTheFoldersToThePlatformStandInAndBuildsAProjectWithAPackage()
        {
            // The README's start example as written, from the repository's folder ($PWD), its project in the work folder.
            string repo = Path.GetFullPath(Path.Combine(Host.Platform, "../../.."));
            string readme = File.ReadAllText(Path.Combine(repo, "README.md"));
            string script = Regex.Match(readme, @"<<EOF\r?\n(.*?)\n    EOF", RegexOptions.Singleline).Groups[1].Value;
            string[] lines = script.Split('\n').Select(l => l.Trim().Replace("$PWD", repo).Replace("/tmp/demo", "$work")).ToArray();
            string log = Path.Combine(Host.Platform, "Studio/studio.log");
            File.Delete(log);
            var host = new Host();
            string output = host.Run(lines).Replace("\r", "");
            Assert.Contains("[dialog] TPlatform - General", output);
            Assert.DoesNotContain("failed", output);
            // log4net.config is pointed at <RuntimeLibraryPath>\..\Studio\studio.log before logging starts.
            Assert.True(File.Exists(log), output);
            // The new project references the platform's two metadata assemblies and has its Packages file, which keeps
            // the new package's alias; the project builds.
            Assert.Contains("[window] Order.entity", output);
            Assert.Contains("    256 引用\n      257 VALRELIO.AppFrame.Metadata\n      258 VALRELIO.Org.Metadata\n", output);
            string packages = File.ReadAllText(host.Path_("Demo.Metadata/Packages.Packages"));
            Assert.Contains("<FullName>Demo.Finance</FullName>", packages);
            Assert.Contains("<Value Culture=\"zh-CN\">财务</Value>", packages);
            Assert.Contains("========== Demo.Metadata Build: 成功 ==========", output);
            Assert.True(File.Exists(host.Path_("Demo.Metadata/bin/Demo.Metadata.dll")), output);
            // The folders are kept with the option page: the next start does not ask again.
            string again = host.Run("options General", "fields", "cancel");
            Assert.DoesNotContain("使用T平台插件之前", again);
            Assert.Contains("tbLibPath (TextBox) = '" + Path.Combine(Host.Platform, "Lib") + "'", again);
        }

        [Fact]
        public void IStudioStartAddsTheIStudioMenuCommandsAndSetsTheFolders()
        {
            var host = new Host(iStudio: true);
            string output = host.Run("menu 775", "cancel", "options General", "fields", "cancel");
            Assert.Contains("[host] package DesignerPackage loaded", output);
            Assert.DoesNotContain("使用T平台插件之前", output);
            Assert.Contains("[dialog] 维护选项", output);
            Assert.DoesNotContain("not found", output);
            // The resource and runtime library folders are the package's own folder.
            Assert.Matches(@"txtSysRes \(TextBox\) = '[^']*istudio-[0-9a-f]+/IStudioResource'", output);
            Assert.Matches(@"tbLibPath \(TextBox\) = '[^']*istudio-[0-9a-f]+'", output);
        }
    }
}
