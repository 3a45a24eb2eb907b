using System.IO;
using Xunit;

namespace Designer.Tests
{
    public class PackageStartTests
    {
        [Fact]
        public void TPlatformStartAsksForTheFoldersAndLoadsThePackage()
        {
            string output = new Host().Run("answer no", "menu 514");
            Assert.Contains("使用T平台插件之前", output);
            Assert.Contains("[host] package DesignerPackage loaded", output);
            Assert.DoesNotContain("failed", output);
        }

        [Fact]
        public void IStudioStartAddsTheIStudioMenuCommands()
        {
            var host = new Host(iStudio: true);
            string output = host.Run("menu 775", "cancel");
            Assert.Contains("[host] package DesignerPackage loaded", output);
            Assert.DoesNotContain("使用T平台插件之前", output);
            Assert.Contains("[dialog]", output);
            Assert.DoesNotContain("not found", output);
        }
    }
}
