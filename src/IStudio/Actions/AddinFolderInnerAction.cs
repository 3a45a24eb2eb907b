/*
 * Base class for navigator actions that belong to the add-in category. An action is visible only
 * when the first selected node is in that category. If a subclass overrides MustInPackageOrProject
 * to return true, that node must also be a Package or Project node. IsEnabled follows IsVisible.
 */
using VALRELIO.Studio.Controls.IStudio.Actions;
using VALRELIO.Studio.Controls.IStudio.Model;

using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using VALRELIO.Studio.Common.Context;
using VALRELIO.Studio.VSExtension.Designer.Services.Impl;
using StudioContext = VALRELIO.Studio.Common.Context.StudioGlobalContext;
using VALRELIO.Runtime.Metadata.Model;
namespace VALRELIO.Studio.VSExtension.Designer.IStudio.Actions
{
    public abstract class AddinFolderInnerAction : StudioUIActionBase
    {
        public override bool IsVisible
        {
            get
            {
                if (!NavigatorActionStatusService.IsInAddinCategory(this.SelectedNode))
                    return false;
                // When MustInPackageOrProject is false, this returns true without checking the
                // node type; when it is true, it returns the node type check.
                return !MustInPackageOrProject() || IsSelectPackageOrProject();
            }
        }

        public override bool IsEnabled
        {
            get
            {
                return IsVisible;
            }
        }

        protected bool IsSelectPackageOrProject()
        {
            INavigatorNode selectedNode = SelectedNode;
            // NodeType is compared with exact, case-sensitive strings.
            return selectedNode != null && (selectedNode.NodeType == "Package" || selectedNode.NodeType == "Project");
        }

        /// <summary>
        /// Only the first selected object counts; the result is null when nothing is selected or
        /// that object is not an INavigatorNode.
        /// </summary>
        protected INavigatorNode SelectedNode
        {
            get
            {
                if (Selection.SelectedCount > 0)
                {
                    INavigatorNode navigatorNode = Selection.SelectedObjects[0] as INavigatorNode;
                    return navigatorNode;
                }
                return null;
            }
        }

        /// <summary>
        /// 如果返回true，那么操作必须要选择业务组件和项目组件才可执行
        /// </summary>
        /// <returns></returns>
        protected virtual bool MustInPackageOrProject()
        {
            return false;
        }
    }    

}
