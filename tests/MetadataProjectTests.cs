using System.IO;
using Xunit;

namespace Designer.Tests
{
    public class MetadataProjectTests
    {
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
    }
}
