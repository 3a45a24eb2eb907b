// Stands in for MSBuild's build API (Microsoft.Build.Execution): a build is handed to the served build tool (xbuild or dotnet msbuild) run as a process.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Build.Framework;

namespace Microsoft.Build.Execution
{
    public enum BuildResultCode
    {
        Success,
        Failure
    }

    public class BuildResult
    {
        internal BuildResult(BuildResultCode overallResult)
        {
            this.OverallResult = overallResult;
        }

        public BuildResultCode OverallResult { get; private set; }
    }

    public class BuildParameters
    {
        public BuildParameters()
        {
            this.Loggers = Enumerable.Empty<ILogger>();
        }

        public IEnumerable<ILogger> Loggers { get; set; }

        /// <summary>Kept for the callers; the build tool prints no detailed summary at minimal verbosity.</summary>
        public bool DetailedSummary { get; set; }
    }

    public class BuildRequestData
    {
        public BuildRequestData(ProjectInstance projectInstance, string[] targetsToBuild)
        {
            this.ProjectInstance = projectInstance;
            this.TargetNames = (targetsToBuild ?? new string[0]).ToList();
        }

        internal ProjectInstance ProjectInstance { get; private set; }

        internal ICollection<string> TargetNames { get; private set; }
    }

    /// <summary>
    /// A snapshot of a project taken for a build: the project file's text as it was in memory and
    /// its global properties.
    /// </summary>
    public class ProjectInstance
    {
        internal ProjectInstance(string fullPath, string xmlText, Encoding encoding, IDictionary<string, string> globalProperties)
        {
            this.FullPath = fullPath;
            this.XmlText = xmlText;
            this.XmlEncoding = encoding;
            this.GlobalProperties = new Dictionary<string, string>(globalProperties, StringComparer.OrdinalIgnoreCase);
        }

        internal string FullPath { get; private set; }

        internal IDictionary<string, string> GlobalProperties { get; private set; }

        internal string XmlText { get; private set; }

        internal Encoding XmlEncoding { get; private set; }

        internal bool Build(string[] targets, IEnumerable<ILogger> loggers)
        {
            return BuildTool.Run(this, targets, loggers).OverallResult == BuildResultCode.Success;
        }
    }

    /// <summary>
    /// Builds one request at a time through the build tool. Project instances handed out for a
    /// build are cached per project until ResetCaches, and taken again when the project changed.
    /// </summary>
    public class BuildManager
    {
        private static readonly BuildManager defaultBuildManager = new BuildManager();
        private readonly Dictionary<Evaluation.Project, KeyValuePair<int, ProjectInstance>> instances = new Dictionary<Evaluation.Project, KeyValuePair<int, ProjectInstance>>();
        private readonly object buildLock = new object();

        public static BuildManager DefaultBuildManager
        {
            get { return defaultBuildManager; }
        }

        public void ResetCaches()
        {
            lock (this.instances)
            {
                this.instances.Clear();
            }
        }

        public ProjectInstance GetProjectInstanceForBuild(Evaluation.Project project)
        {
            project.ReevaluateIfNecessary();
            lock (this.instances)
            {
                KeyValuePair<int, ProjectInstance> cached;
                if (!this.instances.TryGetValue(project, out cached) || cached.Key != project.EvaluationCount)
                {
                    cached = new KeyValuePair<int, ProjectInstance>(project.EvaluationCount, project.CreateProjectInstance());
                    this.instances[project] = cached;
                }
                return cached.Value;
            }
        }

        public BuildResult Build(BuildParameters parameters, BuildRequestData requestData)
        {
            lock (this.buildLock)
            {
                return BuildTool.Run(requestData.ProjectInstance, requestData.TargetNames.ToArray(), parameters.Loggers);
            }
        }
    }
}
