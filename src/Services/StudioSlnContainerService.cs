/*
 * Keeps the navigator tree for the open solution and points the designer's runtime library and
 * resource paths at that solution's folders. The single static root is rebuilt by ReLoad, either
 * lazily on the first Root read or on Refresh, which then raises AfterRefresh. ReLoad builds the
 * tree only when the solution file contains a marker text; otherwise it only refreshes the global
 * metadata engine. The first path switch saves the earlier paths in static fields, and
 * RevertRuntimeLibraryPath writes them back and clears the flag. In the designer environment,
 * Filter hides empty Package nodes that sit under the "修改标准产品" solution folder.
 */
using System;
using VALRELIO.Studio.Controls.IStudio.Services;
using VALRELIO.Studio.Controls.IStudio.Model;
using VALRELIO.Studio.Controls.IStudio.Navigator;
using VALRELIO.Studio.Controls.IStudio.Model.Impl;
using VALRELIO.Studio.VSExtension.Designer.IStudio.ModuleNode;
using VALRELIO.Studio.VSExtension.Designer.IStudio;
using System.IO;
using VALRELIO.Studio.VSExtension.Designer.IStudio.Engine;
using VALRELIO.Studio.Common.Context;
using VALRELIO.Studio.VSExtension.Designer.MetadataProject;
using VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands;
using VALRELIO.Studio.VSExtension.Designer.Commands;
using EnvDTE;
using EnvDTE80;

namespace VALRELIO.Studio.VSExtension.Designer.Services
{
    public class StudioSlnContainerService : IStudioSlnContainerService
    {
        #region ISlnContainerService Members

        /// <summary>
        /// _root is static, so every instance shares one tree, and a ReLoad from any instance
        /// clears and rebuilds it for all of them.
        /// </summary>
        private static readonly NavigatorNodeBase _root = new DefaultNavigatorNode();

        /// <summary>
        /// ReLoad runs first, so AfterRefresh subscribers already see the rebuilt tree.
        /// </summary>
        public void Refresh()
        {
            ReLoad();
            FireAfterRefresh();
        }

        public NodeFilter Filter
        {
            get
            {
                // Each read of Filter wraps SelectNode in a new delegate.
                return new NodeFilter(SelectNode);
            }
        }

        private bool SelectNode(INavigatorNode node)
        {
            //租户环境下不显示修改标准产品的区块
            if (StudioGlobalContext.CurrentEnv == StudioEnv.Designer)
            {
                // A Package node under "修改标准产品" is shown only while it has children. All other
                // nodes, and all nodes outside the designer environment, pass the filter.
                if (node is MetadataNavigatorNode && node.NodeType == "Package" && IsInModifyCategory(node as MetadataNavigatorNode))
                {
                    MetadataNavigatorNode metadataNode = node as MetadataNavigatorNode;
                    return metadataNode.HasChild;
                }
            }
            return true;
        }

        private bool IsInModifyCategory(MetadataNavigatorNode node)
        {
            INavigatorNode parentNode = node as INavigatorNode;
            // The walk starts at the node itself and climbs Parent until it reaches a
            // SolutionFolder or Solution node, or runs out. Take Package → SolutionFolder
            // "修改标准产品": the result is true. If the first folder reached has another name, the
            // result is false, even when a higher folder is named "修改标准产品".
            while (parentNode != null &&
                (parentNode.NodeType != "SolutionFolder" && parentNode.NodeType != "Solution"))
            {
                parentNode = parentNode.Parent;
            }

            if (parentNode != null &&
                parentNode.NodeType == "SolutionFolder" &&
                parentNode.Name == "修改标准产品")
            {
                return true;
            }
            return false;
        }

        public NavigatorNodeBase Root
        {
            get
            {
                // Refresh does not set _loaded, so the first Root read on this instance still
                // triggers one ReLoad even after a Refresh.
                if (!_loaded)
                {
                    this.ReLoad();
                    _loaded = true;
                }
                return _root;
            }
        }

        /// <summary>
        /// Static flag, set on the first SetRuntimeLibraryPath call and cleared on revert; while it
        /// is unset there is no backup to restore.
        /// </summary>
        private static bool _hasSetRuntimeLibPath = false;

        public void RevertRuntimeLibraryPath()
        {
            /////将运行类库路径和运行资源目路径还原掉
            if (_hasSetRuntimeLibPath)
            {
                bool isChanged = false;

                // An empty backup value is not written back, so the current option for that path
                // is kept.
                if (!string.IsNullOrEmpty(_studioRuntimeLibraryPath))
                {
                    if (DesignerPackage.Instance.GeneralOptions.RuntimeLibraryPath != _studioRuntimeLibraryPath)
                    {
                        DesignerPackage.Instance.GeneralOptions.RuntimeLibraryPath = _studioRuntimeLibraryPath;
                        isChanged = true;
                    }
                }

                if (!string.IsNullOrEmpty(_studioSysResourcePath))
                {

                    if (DesignerPackage.Instance.GeneralOptions.ResourcePath != _studioSysResourcePath)
                    {
                        DesignerPackage.Instance.GeneralOptions.ResourcePath = _studioSysResourcePath;
                        isChanged = true;
                    }
                }

                if (!string.IsNullOrEmpty(_studioUserResourcePath))
                {
                    if (DesignerPackage.Instance.GeneralOptions.UserResourcePath != _studioUserResourcePath)
                    {
                        DesignerPackage.Instance.GeneralOptions.UserResourcePath = _studioUserResourcePath;
                        isChanged = true;
                    }
                }

                // Settings are saved only when at least one option actually changed.
                if (isChanged)
                {
                    DesignerPackage.Instance.GeneralOptions.SaveSettingsToStorage();
                }
                // Clearing the flag lets the next SetRuntimeLibraryPath take a fresh backup.
                _hasSetRuntimeLibPath = false;
            }
        }

        #endregion


        private const string TSln_FileExtion = ".tsln";

        /// <summary>
        /// These three static backups are shared by all instances and are only meaningful while
        /// _hasSetRuntimeLibPath is true.
        /// </summary>
        private static string _studioRuntimeLibraryPath;

        private static string _studioSysResourcePath;

        private static string _studioUserResourcePath;

        /// <summary>
        /// This flag is per instance, unlike the static tree it guards.
        /// </summary>
        private bool _loaded;

        /// <summary>
        /// AfterRefresh is raised only by Refresh, not by the lazy load behind Root.
        /// </summary>
        public event EventHandler AfterRefresh;

        private void FireAfterRefresh()
        {
            if (AfterRefresh != null)
            {
                AfterRefresh(this, System.EventArgs.Empty);
            }
        }

        private void ReLoad()
        {
            // The tree is cleared first, so it ends up empty when no marked solution is open.
            _root.Nodes.Clear();

            string slnDir = this.GetSlnDir();

            // Without a marked solution, only the global engine is refreshed, and the paths are
            // neither switched nor reverted.
            if (string.IsNullOrEmpty(slnDir))
            {
                AppSysGlobalMetadataEngine.Instance.Refresh();
                return;
            }

            //修改运行类库路径
            SetRuntimeLibraryPath(slnDir);
           
            {
                ////刷新引擎中全局的元数据
                AppSysGlobalMetadataEngine.Instance.Refresh();

                ////再把本地的元数据加进来
               Solution dteSolution = DesignerPackage.Instance.DTE2.Solution;

                // By this point the paths have already been switched and the global engine
                // refreshed. The solution node is then created, added under the static root and
                // expanded, and each of its direct children is expanded as well.
                MetadataNavigatorNode root = NavigatorNodeFactory.CreateNode(dteSolution) as MetadataNavigatorNode;

                _root.Nodes.Add(root);
                root.Expand(true);

                // Every direct child must be a MetadataNavigatorNode, because the foreach cast
                // throws InvalidCastException otherwise.
                foreach (MetadataNavigatorNode tempNode in root.Nodes)
                {
                    tempNode.Expand(true);
                }

            }

        }

        /// <summary>
        /// 获取解决方案目录
        /// </summary>
        /// <returns></returns>
        private string GetSlnDir()
        {
            //判断是不是构造套个解决方案
            EnvDTE80.DTE2 dte2 = DesignerPackage.Instance.DTE2;
            // A closed solution yields null, so ReLoad treats it like an unmarked one.
            Solution currentSln = dte2.Solution;
            if (!currentSln.IsOpen)
            {
                return null;
            }

            string slnPath = currentSln.FullName;
           
            try
            {
                // The whole solution file is read and searched for the marker text. A missing
                // marker or any read error yields null.
                using (StreamReader sr = new StreamReader(slnPath))
                {
                    string content = sr.ReadToEnd();
                    if (content.IndexOf("Braletor TPlatform IStudio Solution File") == -1)
                    {
                        return null;
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }

            // For example, "D:\src\Demo\Demo.sln" gives "D:\src\Demo", which the helpers below use
            // to locate the solution's folders.
            return Path.GetDirectoryName(slnPath);
        }

        private void SetRuntimeLibraryPath(string slnDir)
        {
            // The backup is taken only once until reverted, so it holds the paths that were
            // current before the solution took over.
            if (!_hasSetRuntimeLibPath)
            {
                // The flag is set before the backup is taken, so later calls skip the backup until
                // RevertRuntimeLibraryPath clears it.
                _hasSetRuntimeLibPath = true;

                //①.备份当前的运行类库路径和运行资源路径
                _studioRuntimeLibraryPath = StudioGlobalContext.RuntimeLibraryPath;
                _studioSysResourcePath = StudioGlobalContext.SysResourcePath;
                _studioUserResourcePath = StudioGlobalContext.UserResourcePath;
            }

            //②.修改运行类库路径为当前解决方案的运行类库路径
            //无论它将值设置为空还是设置为其他应该都没问题
            string slnSysAssemblyPath = InternalIStudioHelper.GetSlnSysAssemblyDir(slnDir);
            // All three options are overwritten on every call, including calls that skipped the
            // backup.
            DesignerPackage.Instance.GeneralOptions.RuntimeLibraryPath = slnSysAssemblyPath;

            //②.修改运行资源路径为当前解决方案的运行资源路径
            string slnSysResPath = InternalIStudioHelper.GetSlnBizSysResourceDir(slnDir);
            DesignerPackage.Instance.GeneralOptions.ResourcePath = slnSysResPath;

            string slnUserResPath = InternalIStudioHelper.GetSlnBizUserResourceDir(slnDir);
            DesignerPackage.Instance.GeneralOptions.UserResourcePath = slnUserResPath;

            // A single save runs after all three options have been set.
            DesignerPackage.Instance.GeneralOptions.SaveSettingsToStorage();
        }
    }
}
