// Stands in for MSBuild's build engine and its logging service (inside Microsoft.Build.Execution): runs xbuild or `dotnet msbuild` and raises its errors and warnings to the loggers.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Build.Framework;

namespace Microsoft.Build.Execution
{
    /// <summary>
    /// Runs the served build tool on a project snapshot. When the snapshot differs from the file on
    /// disk (unsaved edits), the file holds the snapshot for the time of the build and gets its
    /// own bytes back afterwards, so the tool builds what is in memory under the project's own name.
    /// Success is the tool's exit code.
    /// </summary>
    internal static class BuildTool
    {
        private const string SenderName = "MSBuild";
        private static readonly object fileLock = new object();

        // MSBuild's canonical message format: origin(line,col): [subcategory] error|warning CODE: text [project]
        private static readonly Regex WithOrigin = new Regex(
            @"^\s*(?<origin>[^:]*?(?:[A-Za-z]:[^:]*?)?)(?:\((?<pos>[0-9,\-]+)\))?\s*:\s*(?<sub>[^:]*?)\s*\b(?<cat>error|warning)\s*(?<code>[^:\s]*)\s*:\s?(?<text>.*)$",
            RegexOptions.Compiled | RegexOptions.IgnoreCase);
        private static readonly Regex WithoutOrigin = new Regex(
            @"^\s*(?<cat>error|warning)\s*(?<code>[^:\s]*)\s*:\s?(?<text>.*)$",
            RegexOptions.Compiled | RegexOptions.IgnoreCase);
        private static readonly Regex ProjectSuffix = new Regex(@"\s*\[(?<project>[^\[\]]+)\]\s*$", RegexOptions.Compiled);

        /// <summary>
        /// Unlike MSBuild, which builds a ProjectInstance inside the calling process, this stub
        /// starts xbuild or `dotnet msbuild` as a separate process and sees only its exit code and
        /// console output. The loggers therefore get the build and project start and finish events,
        /// plus the errors, warnings and messages that Report picks out of that output.
        /// </summary>
        internal static BuildResult Run(ProjectInstance instance, string[] targets, IEnumerable<ILogger> loggers)
        {
            var source = new EventSource();
            List<ILogger> attached = (loggers ?? Enumerable.Empty<ILogger>()).Where(l => l != null).ToList();
            foreach (ILogger logger in attached)
            {
                logger.Initialize(source);
            }
            string projectFile = instance.FullPath;
            bool success = false;
            try
            {
                source.Raise(new BuildStartedEventArgs("Build started.", null));
                source.Raise(new ProjectStartedEventArgs(
                    string.Format("Project \"{0}\" ({1} target(s)):", projectFile, targets.Length == 0 ? "default" : string.Join(";", targets)),
                    null, projectFile, string.Join(";", targets), null, null));
                lock (fileLock)
                {
                    byte[] original = File.ReadAllBytes(projectFile);
                    byte[] snapshot = instance.XmlEncoding.GetPreamble().Concat(instance.XmlEncoding.GetBytes(instance.XmlText)).ToArray();
                    bool swap = !original.SequenceEqual(snapshot);
                    try
                    {
                        if (swap)
                        {
                            // MSBuild builds an in-memory instance without touching the project
                            // file. This stub instead overwrites the file on disk with the
                            // snapshot while the tool runs, and fileLock only orders such builds
                            // within this process.
                            File.WriteAllBytes(projectFile, snapshot);
                        }
                        success = RunTool(projectFile, targets, instance.GlobalProperties, source) == 0;
                    }
                    finally
                    {
                        // Put the file's own bytes back, unless it was saved meanwhile.
                        if (swap && File.ReadAllBytes(projectFile).SequenceEqual(snapshot))
                        {
                            File.WriteAllBytes(projectFile, original);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                success = false;
                var error = new BuildErrorEventArgs(null, null, projectFile, 0, 0, 0, 0, ex.Message, null, SenderName);
                error.ProjectFile = projectFile;
                source.Raise(error);
            }
            finally
            {
                source.Raise(new ProjectFinishedEventArgs(
                    string.Format("Done building project \"{0}\".{1}", projectFile, success ? string.Empty : " -- FAILED."),
                    null, projectFile, success));
                source.Raise(new BuildFinishedEventArgs(success ? "Build succeeded." : "Build FAILED.", null, success));
                foreach (ILogger logger in attached)
                {
                    logger.Shutdown();
                }
            }
            // The result holds only a success or failure code, without the per-target results that
            // MSBuild's BuildResult carries.
            return new BuildResult(success ? BuildResultCode.Success : BuildResultCode.Failure);
        }

        /// <summary>Runs xbuild (Mono) when it is on the PATH, else `dotnet msbuild`; returns the exit code.</summary>
        private static int RunTool(string projectFile, string[] targets, IDictionary<string, string> globalProperties, EventSource source)
        {
            string xbuild = FindOnPath("xbuild");
            string dotnet = xbuild == null ? FindOnPath("dotnet") : null;
            if (xbuild == null && dotnet == null)
            {
                throw new InvalidOperationException("No build tool was found: neither xbuild nor dotnet is on the PATH.");
            }
            string prefix = xbuild != null ? "/" : "-";
            var arguments = new StringBuilder();
            if (dotnet != null)
            {
                arguments.Append("msbuild ");
            }
            arguments.Append(prefix).Append("nologo ").Append(prefix).Append("verbosity:minimal");
            if (targets.Length > 0)
            {
                arguments.Append(' ').Append(prefix).Append("target:").Append(string.Join(";", targets));
            }
            foreach (KeyValuePair<string, string> property in globalProperties)
            {
                arguments.Append(' ').Append(Quote(prefix + "property:" + property.Key + "=" + property.Value.Replace(";", "%3B")));
            }
            arguments.Append(' ').Append(Quote(projectFile));

            var startInfo = new ProcessStartInfo(xbuild ?? dotnet, arguments.ToString());
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            startInfo.StandardOutputEncoding = Encoding.UTF8;
            startInfo.StandardErrorEncoding = Encoding.UTF8;
            startInfo.WorkingDirectory = Path.GetDirectoryName(projectFile);
            // A host started by `dotnet test`/`dotnet run` inherits the SDK's MSBuild settings
            // (MSBuildExtensionsPath, MSBuildSDKsPath, MSBUILD_EXE_PATH, ...); they would point the
            // tool at another MSBuild's files.
            foreach (string name in startInfo.EnvironmentVariables.Keys.Cast<string>().ToList())
            {
                if (name.StartsWith("MSBuild", StringComparison.OrdinalIgnoreCase))
                {
                    startInfo.EnvironmentVariables.Remove(name);
                }
            }
            using (var process = new Process())
            {
                process.StartInfo = startInfo;
                process.OutputDataReceived += (sender, e) => Report(e.Data, projectFile, source);
                process.ErrorDataReceived += (sender, e) => Report(e.Data, projectFile, source);
                process.Start();
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        /// <summary>One line of the tool's output: an error, a warning, or a message.</summary>
        private static void Report(string line, string projectFile, EventSource source)
        {
            if (string.IsNullOrWhiteSpace(line))
            {
                return;
            }
            string text = line;
            string project = projectFile;
            Match suffix = ProjectSuffix.Match(text);
            if (suffix.Success && suffix.Groups["project"].Value.IndexOfAny(new[] { '/', '\\' }) >= 0)
            {
                project = suffix.Groups["project"].Value;
                text = text.Substring(0, suffix.Index);
            }
            Match match = WithOrigin.Match(text);
            bool hasOrigin = match.Success && match.Groups["origin"].Value.Trim().Length > 0;
            if (!hasOrigin)
            {
                match = WithoutOrigin.Match(text);
            }
            if (!match.Success)
            {
                // Each output line that is neither an error nor a warning is raised at high
                // importance, whatever importance MSBuild itself would have given that message.
                source.Raise(new BuildMessageEventArgs(line.Trim(), null, SenderName, MessageImportance.High));
                return;
            }
            string file = hasOrigin ? match.Groups["origin"].Value.Trim() : project;
            string subcategory = hasOrigin ? match.Groups["sub"].Value.Trim() : string.Empty;
            int[] position = new int[4];
            if (hasOrigin && match.Groups["pos"].Success)
            {
                string[] parts = match.Groups["pos"].Value.Split(',', '-');
                for (int i = 0; i < parts.Length && i < 4; i++)
                {
                    int.TryParse(parts[i], out position[i]);
                }
            }
            string code = match.Groups["code"].Value;
            string message = match.Groups["text"].Value.Trim();
            if (string.Equals(match.Groups["cat"].Value, "error", StringComparison.OrdinalIgnoreCase))
            {
                var error = new BuildErrorEventArgs(subcategory, code, file, position[0], position[1], position[2], position[3], message, null, SenderName);
                error.ProjectFile = project;
                source.Raise(error);
            }
            else
            {
                var warning = new BuildWarningEventArgs(subcategory, code, file, position[0], position[1], position[2], position[3], message, null, SenderName);
                warning.ProjectFile = project;
                source.Raise(warning);
            }
        }

        private static string FindOnPath(string name)
        {
            string path = Environment.GetEnvironmentVariable("PATH") ?? string.Empty;
            foreach (string dir in path.Split(Path.PathSeparator).Where(d => d.Length > 0))
            {
                foreach (string candidate in new[] { name, name + ".exe" })
                {
                    string full = Path.Combine(dir, candidate);
                    if (File.Exists(full))
                    {
                        return full;
                    }
                }
            }
            return null;
        }

        private static string Quote(string argument)
        {
            return argument.IndexOfAny(new[] { ' ', '\t', '"' }) < 0 ? argument : "\"" + argument.Replace("\"", "\\\"") + "\"";
        }
    }

    /// <summary>The events a build raises, handed to each logger's Initialize.</summary>
    internal sealed class EventSource : IEventSource
    {
        private readonly object raiseLock = new object();

        public event BuildMessageEventHandler MessageRaised;
        public event BuildErrorEventHandler ErrorRaised;
        public event BuildWarningEventHandler WarningRaised;
        public event BuildStartedEventHandler BuildStarted;
        public event BuildFinishedEventHandler BuildFinished;
        public event ProjectStartedEventHandler ProjectStarted;
        public event ProjectFinishedEventHandler ProjectFinished;
        /// <summary>
        /// Nothing in this stub raises target, task or custom events. MSBuild raises TargetStarted,
        /// TargetFinished, TaskStarted and TaskFinished for each target and task it runs.
        /// </summary>
        public event TargetStartedEventHandler TargetStarted;
        public event TargetFinishedEventHandler TargetFinished;
        public event TaskStartedEventHandler TaskStarted;
        public event TaskFinishedEventHandler TaskFinished;
        public event CustomBuildEventHandler CustomEventRaised;
        public event BuildStatusEventHandler StatusEventRaised;
        public event AnyEventHandler AnyEventRaised;

        /// <summary>Raises the event on its own handler, then on the status (for status events) and any-event handlers.</summary>
        internal void Raise(BuildEventArgs e)
        {
            lock (this.raiseLock)
            {
                if (e is BuildErrorEventArgs)
                {
                    Invoke(this.ErrorRaised, h => h(this, (BuildErrorEventArgs)e));
                }
                else if (e is BuildWarningEventArgs)
                {
                    Invoke(this.WarningRaised, h => h(this, (BuildWarningEventArgs)e));
                }
                else if (e is BuildMessageEventArgs)
                {
                    Invoke(this.MessageRaised, h => h(this, (BuildMessageEventArgs)e));
                }
                else if (e is BuildStartedEventArgs)
                {
                    Invoke(this.BuildStarted, h => h(this, (BuildStartedEventArgs)e));
                }
                else if (e is BuildFinishedEventArgs)
                {
                    Invoke(this.BuildFinished, h => h(this, (BuildFinishedEventArgs)e));
                }
                else if (e is ProjectStartedEventArgs)
                {
                    Invoke(this.ProjectStarted, h => h(this, (ProjectStartedEventArgs)e));
                }
                else if (e is ProjectFinishedEventArgs)
                {
                    Invoke(this.ProjectFinished, h => h(this, (ProjectFinishedEventArgs)e));
                }
                if (e is BuildStatusEventArgs)
                {
                    Invoke(this.StatusEventRaised, h => h(this, (BuildStatusEventArgs)e));
                }
                Invoke(this.AnyEventRaised, h => h(this, e));
            }
        }

        private static void Invoke<T>(T handler, Action<T> call) where T : class
        {
            if (handler != null)
            {
                call(handler);
            }
        }
    }
}
