using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Designer.Tests
{
    /// <summary>
    /// Runs a typed script through the stand-in Visual Studio (stubs/Host), which loads the real DesignerPackage, and
    /// returns what the user would see. Each run gets its own home folder (Mono's registry, option pages) and work folder.
    /// </summary>
    internal sealed class Host
    {
        private static string _iStudioFolder;

        public readonly string Work;
        public readonly string Home;
        private readonly bool _iStudio;

        public Host(bool iStudio = false)
        {
            _iStudio = iStudio;
            string root = Path.Combine(Path.GetTempPath(), "designer-tests", Guid.NewGuid().ToString("N"));
            Work = Directory.CreateDirectory(Path.Combine(root, "work")).FullName;
            Home = Directory.CreateDirectory(Path.Combine(root, "home")).FullName;
        }

        /// <summary>The stand-in for the installed platform, as the solution's build lays it: stubs/Platform/bin (Lib, Resource).</summary>
        public static readonly string Platform = Path.GetFullPath(Path.Combine(
            Path.GetDirectoryName(new Uri(typeof(Host).Assembly.CodeBase).LocalPath), "../../../../stubs/Platform/bin"));

        /// <summary>Copies the platform stand-in's runtime library (its two metadata assemblies) into a folder of the work folder.</summary>
        public void CopyPlatformLibrary(string relative)
        {
            string target = Directory.CreateDirectory(Path_(relative)).FullName;
            foreach (string file in Directory.GetFiles(Path.Combine(Platform, "Lib"), "*.dll"))
            {
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
            }
        }

        public string Path_(string relative)
        {
            return Path.Combine(Work, relative.Replace('\\', '/'));
        }

        /// <summary>Runs the lines (the first answers the start-up prompt for the option folders) and returns the output.</summary>
        public string Run(params string[] lines)
        {
            string script = Path.Combine(Work, "script.txt");
            File.WriteAllLines(script, lines.Select(l => l.Replace("$work", Work)).Concat(new[] { "quit" }));
            using (Process process = Start(script))
            {
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(120000), "the host did not stop");
                return output + error.Result;
            }
        }

        /// <summary>
        /// Runs the lines, then, while the host waits for the next line, does what a user does outside the IDE (e.g. edits a
        /// file), then runs the rest. The lines are typed into the host (stdin): keep them ASCII.
        /// </summary>
        public string Run(string[] lines, Action outside, params string[] then)
        {
            using (Process process = Start(null))
            {
                var error = process.StandardError.ReadToEndAsync();
                // "tree" after the lines: its echo shows that the last line is done.
                string[] first = lines.Concat(new[] { "tree" }).ToArray();
                foreach (string line in first)
                {
                    process.StandardInput.WriteLine(line.Replace("$work", Work));
                }
                process.StandardInput.Flush();
                var output = new System.Text.StringBuilder();
                int trees = first.Count(l => l == "tree");
                string read;
                while (trees > 0 && (read = process.StandardOutput.ReadLine()) != null)
                {
                    output.AppendLine(read);
                    trees -= read == "> tree" ? 1 : 0;
                }
                outside();
                foreach (string line in then.Concat(new[] { "quit" }))
                {
                    process.StandardInput.WriteLine(line.Replace("$work", Work));
                }
                process.StandardInput.Close();
                output.Append(process.StandardOutput.ReadToEnd());
                Assert.True(process.WaitForExit(120000), "the host did not stop");
                return output + error.Result;
            }
        }

        /// <summary>Starts the host in this run's home and work folders: on a script file, or reading typed lines when none is given.</summary>
        private Process Start(string script)
        {
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(Folder(), "StudioHost.exe") + "\"" + (script == null ? "" : " \"" + script + "\""))
            {
                UseShellExecute = false,
                RedirectStandardInput = script == null,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = Work,
            };
            start.EnvironmentVariables["HOME"] = Home;
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(start);
        }

        private string Folder()
        {
            // The original folder, not xunit's shadow copy.
            string here = Path.GetDirectoryName(new Uri(typeof(Host).Assembly.CodeBase).LocalPath);
            if (!_iStudio)
            {
                return here;
            }
            // IStudio mode is chosen by a .IStudioEnv file beside the package assembly: a copy of the folder holds one.
            if (_iStudioFolder == null)
            {
                string copy = Path.Combine(Path.GetTempPath(), "designer-tests", "istudio-" + Guid.NewGuid().ToString("N"));
                foreach (string file in Directory.GetFiles(here, "*", SearchOption.AllDirectories))
                {
                    string target = Path.Combine(copy, file.Substring(here.Length + 1));
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(file, target);
                }
                File.WriteAllText(Path.Combine(copy, ".IStudioEnv"), "");
                _iStudioFolder = copy;
            }
            return _iStudioFolder;
        }
    }
}
