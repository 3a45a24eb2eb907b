/*
 * Locates and builds the deployment projects that sit beside the current metadata project.
 * FindDeployProjects derives the Biz and WebSite .csproj paths from the metadata project's
 * AssemblyName and looks each up among the projects loaded in the global MSBuild collection.
 * Builds run in the order Meta, Biz, Web, either synchronously or on a BackgroundWorker whose
 * completion calls a callback stored in a static field. Each project is skipped when its
 * DebugProject says no build is needed; otherwise it is built through the default BuildManager
 * with MyLogger capturing the error text.
 */
using VALRELIO.Studio.Extensibility;
using VALRELIO.Studio.VSExtension.Designer.Commands.MenuCommands;
using VALRELIO.Studio.VSExtension.Designer.MetadataProject;
using Microsoft.Build.Evaluation;
using Microsoft.Build.Execution;
using Microsoft.Build.Framework;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.OpenCommands
{
    class MBEProjectUtils
    {
        /// <summary>
        /// A single static slot holds the callback. A second BuildAsync started before the first
        /// finishes replaces it, so both completions call the newer callback.
        /// </summary>
        private static Action<ExecuteCommandResult> _buildCompletedCallback;
        /// <summary>
        /// 寻找当前工程映射的部署工程（Metadata、Biz、WebSite），根据和当前工程共用根目录实现
        /// </summary>
        /// <returns>必须要有Meta、Biz和WebSite工程，找不到则抛出异常</returns>
        internal static DeployMBEProject FindDeployProjects()
        {
            // The current metadata project must already be loaded in the global project collection
            // under its Url; otherwise an exception is thrown.
            Microsoft.Build.Evaluation.Project currMetaProject = GetMsProjectByPath(MetadataProjectNode.Current.Url);
            if (currMetaProject == null)
            {
                throw new Exception("未找到合适的Metadata项目。");
            }

            string ext = ".csproj";//目前只支持CS工程
            // Sibling projects are expected under this directory, each in a folder named after its
            // assembly.
            string rootDir = Path.GetDirectoryName(MetadataProjectNode.Current.ProjectFolder);

            //默认为第一个符合特征的工程，
            string currAssemblyName = currMetaProject.GetPropertyValue("AssemblyName");
            // The last nine characters (the length of ".Metadata") are stripped without checking
            // what they are. For example, "Acme.Sales.Metadata" gives "Acme.Sales", and the Biz
            // path becomes rootDir\Acme.Sales.Biz\Acme.Sales.Biz.csproj. An AssemblyName shorter
            // than nine characters makes Substring throw.
            string rootAssName = currAssemblyName.Substring(0, currAssemblyName.Length - ".Metadata".Length);
            string bizPath = Path.Combine(rootDir, rootAssName + ".Biz", rootAssName + ".Biz" + ext);
            Microsoft.Build.Evaluation.Project bizProject = GetMsProjectByPath(bizPath);
            if (bizProject == null)
            {
                throw new Exception("未找到合适Biz项目。");
            }

            string webPath = Path.Combine(rootDir, rootAssName + ".WebSite", rootAssName + ".WebSite" + ext);
            Microsoft.Build.Evaluation.Project webProject = GetMsProjectByPath(webPath);
            if (webProject == null)
            {
                throw new Exception("未找到合适WebSite项目。");
            }

            // All three projects are non-null here because each missing one has already thrown.
            DeployMBEProject deployMBEProject = new DeployMBEProject()
            {
                BizMBEProject = bizProject,
                MetaMBEProject = currMetaProject,
                WebMBEProject = webProject
            };
            return deployMBEProject;
        }

        /// <summary>
        /// Returns the first project loaded under that full path, or null when none is loaded.
        /// </summary>
        internal static Microsoft.Build.Evaluation.Project GetMsProjectByPath(string projFullName)
        {
            if (ProjectCollection.GlobalProjectCollection.Count > 0 && ProjectCollection.GlobalProjectCollection.GetLoadedProjects(projFullName).Count > 0)
            {
                return ProjectCollection.GlobalProjectCollection.GetLoadedProjects(projFullName).First();
            }
            return null;
        }

        internal static void BuildAsync(DeployMBEProject deployMBEProject, Action<ExecuteCommandResult> buildCompletedCallback = null)
        {
            // Fixes the build order as Meta, Biz, Web.
            BuildAsync(new Microsoft.Build.Evaluation.Project[] { deployMBEProject.MetaMBEProject, deployMBEProject.BizMBEProject, deployMBEProject.WebMBEProject }, buildCompletedCallback);
        }
        internal static void BuildAsync(IEnumerable<Microsoft.Build.Evaluation.Project> projects, Action<ExecuteCommandResult> buildCompletedCallback = null)
        {
            // The callback is stored before the worker starts so that the completion handler can
            // find it.
            _buildCompletedCallback = buildCompletedCallback;
            BackgroundWorker bw = new BackgroundWorker();
            //bool reportsProgress 属性设置为 true，则可以引发 ProgressChanged 事件;
            bw.WorkerReportsProgress = true;
            //执行异步操作事件
            bw.DoWork += new DoWorkEventHandler(bw_DoWork);
            //异步操作完成时发生事件
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
            //触发 DoWork 事件之后,开启线程
            bw.RunWorkerAsync(projects);
        }

        /// <summary>
        /// 执行异步操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        static void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            // e.Argument is the project sequence handed to RunWorkerAsync. The build runs on the
            // worker thread, and anything it throws is delivered to RunWorkerCompleted as e.Error.
            var projs = e.Argument as IEnumerable<Microsoft.Build.Evaluation.Project>;
            Build(projs);
        }

        /// <summary>
        /// 完成异步操作时发生
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        static void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // An exception from any step, such as a failed build, becomes a FailResult carrying
            // its message. With no exception the callback gets a SuccessResult. A null callback
            // means nothing is reported.
            if (e.Error != null)
            {
                if (_buildCompletedCallback != null)
                {
                    _buildCompletedCallback(ExecuteCommandResult.FailResult(e.Error.Message));
                }
            }
            else
            {
                if (_buildCompletedCallback != null)
                {
                    _buildCompletedCallback(ExecuteCommandResult.SuccessResult(null));
                }
            }
        }

        internal static void Build()
        {
            // Throws, through FindDeployProjects, if any of the three projects is not loaded.
            Build(MBEProjectUtils.FindDeployProjects());
        }

        internal static void Build(DeployMBEProject deployMBEProject)
        {
            Build(new Microsoft.Build.Evaluation.Project[] { deployMBEProject.MetaMBEProject, deployMBEProject.BizMBEProject, deployMBEProject.WebMBEProject });
        }

        internal static void Build(IEnumerable<Microsoft.Build.Evaluation.Project> projects)
        {
            // The header names the active solution configuration. Projects are then built in
            // sequence order, so an exception from one skips all the projects after it as well as
            // the closing blank line.
            DesignerPackage.Instance.WriteLineOutput
                (string.Format("开始生成项目 生成配置：{0}", DesignerPackage.Instance.DTE2.Solution.SolutionBuild.ActiveConfiguration.Name), false);
            foreach (Microsoft.Build.Evaluation.Project prj in projects)
            {
                // Metadata projects take their own path because one without a RootNamespace is
                // built differently.
                if (prj.IsMetadataProject())
                    BuildMetaProject(prj);
                else
                    BuildProject(prj);
            }
            DesignerPackage.Instance.WriteLineOutput("", false);
        }

        internal static void BuildMetaProject(Microsoft.Build.Evaluation.Project project)
        {
            if (project == null)
            {
                throw new Exception("生成项目失败，没有找到对应的项目。");
            }

            // A blank RootNamespace routes to BuildNoNameSpace and skips the up-to-date check and
            // logger below.
            if (string.IsNullOrWhiteSpace(project.GetPropertyValue("RootNamespace")))
            {
                project.BuildNoNameSpace();
                return;
            }

            BuildProject(project);
        }

        internal static void BuildProject(Microsoft.Build.Evaluation.Project project)
        {
            if (project == null)
            {
                throw new Exception("生成项目失败，没有找到对应的项目。");
            }
            DebugProject dp = ConvertDebugProject(project);
            // When DebugProject reports no build is needed, success is written without invoking
            // MSBuild.
            if (!dp.NeedBuild())
            {
                DesignerPackage.Instance.WriteLineOutput(string.Format("项目[{0}]生成成功", dp.Name), false);
                return;
            }

            // The logger keeps only the last error raised during this build. Its message is null
            // if MSBuild raised no error event.
            MyLogger logger = new MyLogger();
            BuildResult br = Build(project, logger);

            if (br.OverallResult == Microsoft.Build.Execution.BuildResultCode.Failure)
            {
                string errorMsg = logger.ErrorMsg;
                // Normally a failed build throws, which stops the remaining projects. With the
                // "BuildSuck" advanced command set, the error is only written to output and the
                // build moves on, without a success line for this project.
                if (!DesignerPackage.Instance.GeneralOptions.HasAdvanceCommand("BuildSuck"))
                {
                    throw new Exception(errorMsg);
                }
                else
                {//如果不合法，只是输出错误信息就结束
                    DesignerPackage.Instance.WriteLineOutput(errorMsg, false);
                    return;
                }
            }

            DesignerPackage.Instance.WriteLineOutput(string.Format("项目 [{0}] 生成成功", dp.Name), false);
        }

        private static BuildResult Build(Microsoft.Build.Evaluation.Project project, ILogger logger)
        {
            // ResetCaches clears the build manager's caches so that each build starts from fresh
            // results. The build then runs the "Build" target with a detailed summary and the
            // given logger.
            Microsoft.Build.Execution.BuildManager.DefaultBuildManager.ResetCaches();
            ProjectInstance projectInstance = Microsoft.Build.Execution.BuildManager.DefaultBuildManager.GetProjectInstanceForBuild(project);
            Microsoft.Build.Execution.BuildRequestData requestData = new BuildRequestData(projectInstance, new string[] { "Build" });

            BuildParameters par = new BuildParameters();
            par.DetailedSummary = true;
            par.Loggers = new ILogger[] { logger };
            return Microsoft.Build.Execution.BuildManager.DefaultBuildManager.Build(par, requestData);
        }

        /// <summary>
        /// Same sequence as Build, but it runs the "ReBuild" target and attaches no logger.
        /// </summary>
        private static BuildResult ReBuild(Microsoft.Build.Evaluation.Project project)
        {
            Microsoft.Build.Execution.BuildManager.DefaultBuildManager.ResetCaches();
            ProjectInstance projectInstance = Microsoft.Build.Execution.BuildManager.DefaultBuildManager.GetProjectInstanceForBuild(project);
            Microsoft.Build.Execution.BuildRequestData requestData = new BuildRequestData(projectInstance, new string[] { "ReBuild" });

            BuildParameters par = new BuildParameters();
            par.DetailedSummary = true;
            return Microsoft.Build.Execution.BuildManager.DefaultBuildManager.Build(par, requestData);
        }

        /// <summary>
        /// Derives the assembly and symbol paths from the output path and AssemblyName. For
        /// example, output path "bin\Debug\" and name "Acme.Sales.Biz" give
        /// "bin\Debug\Acme.Sales.Biz.dll" and ".pdb". A null project returns null.
        /// </summary>
        internal static DebugProject ConvertDebugProject(Microsoft.Build.Evaluation.Project project)
        {
            if (project == null)
                return null;

            string outputPath = project.GetOutputPath();
            string assemblyName = project.GetPropertyValue("AssemblyName");

            DebugProject dProj = new DebugProject()
            {
                Name = assemblyName,
                ProjectPath = project.DirectoryPath,
                Dll = System.IO.Path.Combine(outputPath, assemblyName) + ".dll",
                Pdb = Path.Combine(outputPath, assemblyName) + ".pdb"
            };

            return dProj;
        }
    }
}
