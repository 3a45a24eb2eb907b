/*
 * Runs one host session inside a second AppDomain of the test process instead of through Host.Run,
 * then checks that the designer package loads, that node command 257 on a new project makes the
 * Order entity, and that menu 514 closes its editor. The test creates a domain based in the test
 * assembly's folder, unwraps an InProcessHost proxy there and passes Run a newline-joined script.
 * HOME points at the Host's home for the session and is put back after the domain unloads.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace Designer.Tests
{
    public class InProcessHostTests
    {
        /// <summary>Runs the stand-in IDE's session inside an application domain of the test's own process.</summary>
        public sealed class InProcessHost : MarshalByRefObject
        {
            public string Run(string script)
            {
                var output = new StringWriter();
                // Both streams go to one writer, so the returned text holds normal and error
                // output in the order the session wrote them.
                Console.SetOut(output);
                Console.SetError(output);
                Type program = Assembly.Load("StudioHost").GetType("StudioHost.Program");
                // Session is a non-public static method, so it is found by reflection and reads
                // the script from the reader. An exception it throws reaches the caller wrapped in
                // a TargetInvocationException.
                program.GetMethod("Session", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new StringReader(script) });
                return output.ToString();
            }
        }

        [Fact]
        public void TheHostLoadsThePackageOpensATemplateProjectAndRunsANodeAndAMenuCommand()
        {
            var host = new Host();
            // CodeBase is a file URI and LocalPath turns it into a path; its folder becomes the
            // new domain's ApplicationBase so that "StudioHost" loads by name there.
            string bin = Path.GetDirectoryName(new Uri(typeof(Host).Assembly.CodeBase).LocalPath);
            string home = Environment.GetEnvironmentVariable("HOME");
            Environment.SetEnvironmentVariable("HOME", host.Home);
            AppDomain domain = AppDomain.CreateDomain("IDE", null, new AppDomainSetup { ApplicationBase = bin });
            try
            {
                // InProcessHost derives from MarshalByRefObject, so this is a proxy: Run executes
                // in the IDE domain and only the output string crosses back.
                var ide = (InProcessHost)domain.CreateInstanceAndUnwrap(typeof(InProcessHost).Assembly.FullName, typeof(InProcessHost).FullName);
                string output = ide.Run(string.Join("\n", "answer no", "new " + host.Work + " Demo", "node root 257",
                    "set Namespace Demo.Sales", "set Name_ Order", "ok", "menu 514", "quit"));
                Assert.Contains("[host] package DesignerPackage loaded", output);
                Assert.True(File.Exists(host.Path_("Demo.Metadata/Sales/Order.entity")), output);
                Assert.Contains("[window] Order.entity", output);
                Assert.Contains("[window closed] Order.entity", output);
            }
            finally
            {
                AppDomain.Unload(domain);
                Environment.SetEnvironmentVariable("HOME", home);
            }
        }
    }
}
