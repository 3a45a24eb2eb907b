/*
 * Builds a deployment package in a new random folder under the system temp path and returns that
 * folder as the success result. Execute expects two arguments: the first is either a business form
 * or a list of website directories, and the second is a bool that selects project deployment. It
 * then locates the deploy projects, copies DLLs through DeployDll and copies web content under a
 * Web subfolder. That content is either the given directories or the generated folder of each page
 * of the form. Any exception while packaging becomes a failure result holding the exception text.
 */
using VALRELIO.Runtime.Metadata.Model.BizForm;
using VALRELIO.Studio.Extensibility;
using VALRELIO.Studio.Extensibility.Utils;
using VALRELIO.Studio.VSExtension.Designer.MetadataProject;
using VALRELIO.Studio.VSExtension.Designer.ToolWindow;
using Microsoft.Build.Construction;
using Microsoft.Build.Evaluation;
using Microsoft.Build.Execution;
using Microsoft.Build.Framework;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.OpenCommands
{
    class DeployToFolderCmd : OpenCommandBase
    {
        private string _deployPath;
        private MetadataProjectNode _projectNode;
        /// <summary>
        /// Set from the first argument when it is a directory list and null otherwise; used only
        /// when deploying the project.
        /// </summary>
        private List<DirectoryInfo> _depolyWebSiteFolders;
        // 当前选中的业务表单
        private IBizFormInfo _currentBizForm;
        // 是否部署业务应用
        private bool _isDeployProject;
        /// <summary>
        /// Set by InitProjects; its web project supplies the website root that content is copied
        /// from.
        /// </summary>
        private DeployMBEProject _deployMBEProject;
        private Project _webMBEProject;

        #region IStudioCommand 成员

        public override string CommandName
        {
            get { return StudioOpenCmdNames.DeployToFolderCmdName; }
        }

        public override ExecuteCommandResult Execute(params object[] args)
        {
            if (args == null || args.Length == 0 || args[0] == null)
            {
                string msg = "执行命令" + this.CommandName + "时出错，参数为空";
                return ExecuteCommandResult.FailResult(msg);
            }

            if (args.Length < 2)
            {
                string msg = "执行命令" + this.CommandName + "时出错，参数个数错误";
                return ExecuteCommandResult.FailResult(msg);
            }

            // 第一个参数为要部署的业务表单或工程(如果是部署业务应用)
            this._currentBizForm = args[0] as IBizFormInfo;
            // The same argument is tried as both types, and the cast that does not match leaves
            // its field null.
            this._depolyWebSiteFolders = args[0] as List<System.IO.DirectoryInfo>;
            this._isDeployProject = (bool)args[1];

            // Each run uses a new random folder name in the temp directory, so each package goes
            // to its own folder.
            _deployPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            _projectNode = MetadataProjectNode.Current;
            if (_projectNode == null)
            {
                string msg = "执行命令" + this.CommandName + "时出错，当前没有选中元数据工程";
                return ExecuteCommandResult.FailResult(msg);
            }
            char[] invalidFileNameChars = Path.GetInvalidPathChars();
            if (_deployPath.IndexOfAny(invalidFileNameChars) >= 0)
            {
                string msg = "执行命令" + this.CommandName + "时出错，没有传入合法的路径";
                return ExecuteCommandResult.FailResult(msg);
            }
            if (!Directory.Exists(_deployPath))
            {
                try
                {
                    Directory.CreateDirectory(_deployPath);
                }
                catch (Exception ex)
                {
                    string msg = "执行命令" + this.CommandName + "时出错，创建目录失败:\n" + ex.Message;
                    return ExecuteCommandResult.FailResult(msg);
                }
            }

            // InitProjects has to run first, because MakeDeployPackage uses the projects it sets.
            try
            {
                InitProjects();
                MakeDeployPackage();
                return ExecuteCommandResult.SuccessResult(_deployPath);
            }
            catch (Exception ex)
            {
                return ExecuteCommandResult.FailResult(ex.ToString());
            }
        }

        private void InitProjects()
        {
            _deployMBEProject = MBEProjectUtils.FindDeployProjects();
            _webMBEProject = _deployMBEProject.WebMBEProject;
        }

        private void MakeDeployPackage()
        {
            _deployMBEProject.DeployDll(_deployPath);
            if (_webMBEProject != null)
            {
                string projectPath = _webMBEProject.FullPath;
                // The website root is the directory holding the web project file, cut at the last
                // separator.
                string webSitePath = projectPath.Remove(projectPath.LastIndexOf(Path.DirectorySeparatorChar));

                if (this._isDeployProject)
                {
                    if (_depolyWebSiteFolders != null && _depolyWebSiteFolders.Count > 0)
                    {
                        // Each directory goes under Web at its path relative to the website root,
                        // with +1 skipping the separator. Example: root C:\Site and
                        // C:\Site\Modules\Sales give Web\Modules\Sales. A path no longer than the
                        // root is copied into Web itself.
                        _depolyWebSiteFolders.ForEach(di =>
                        {
                            String namespaceString = "";
                            if (di.FullName.Length > webSitePath.Length)
                                namespaceString = di.FullName.Substring(webSitePath.Length + 1);
                            namespaceString = Path.Combine(_deployPath, "Web", namespaceString);
                            FileUtils.CopyDir(di.FullName, namespaceString);
                        });
                    }
                }
                else
                {
                    if (_currentBizForm != null)
                    {
                        // 复制页面
                        Collection<IBizPageBaseInfo> bizPages = _currentBizForm.Pages;
                        foreach (IBizPageBaseInfo page in bizPages)
                        {
                            // Each page's folder is its Namespace.Name with dots turned into
                            // separators, under the website root; Demo.Sales and Order give
                            // Demo\Sales\Order. A missing folder is reported to the output window
                            // and skipped, while custom pages without a folder are skipped without
                            // a message.
                            string pageNamespace = page.Namespace + "." + page.Name;
                            string pageNamespacePath = pageNamespace.Replace('.', Path.DirectorySeparatorChar);
                            string pageFolder = Path.Combine(webSitePath, pageNamespacePath);
                            string deployDesDir = Path.Combine(_deployPath, "Web", pageNamespacePath);
                            if (!Directory.Exists(pageFolder) && !(page is VALRELIO.Runtime.Metadata.Model.BizForm.IBizCustomPageInfo))
                            {
                                DesignerPackage.Instance.WriteLineOutput(string.Format("业务表单[{0}]下页面元数据[{1}]生成的目录不存在", _currentBizForm.FullName, pageNamespace), false);
                                continue;
                            }
                            if (Directory.Exists(pageFolder))
                                FileUtils.CopyDir(pageFolder, deployDesDir);
                        }
                    }
                }

            }
        }

        #endregion
    }
}
