/*
 * Creates a business form through the new-form wizard and places it under the selected project
 * node. The form and the extra metadata the wizard returns go into a new virtual folder named
 * after the form, and then the form's editor opens. The second action in the file shares the same
 * menu placement and visibility rule.
 */
namespace VALRELIO.Studio.VSExtension.Designer.IStudio.Actions
{
    using System;
    using System.IO;
    using VALRELIO.Studio.VSExtension.Designer.IStudio.ModuleNode;
    using VALRELIO.Studio.VSExtension.Designer.MetadataProject;
    using VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands;
    using VALRELIO.Studio.Common.Utils;
    using VALRELIO.Studio.Controls.IStudio.Model;
    using VALRELIO.Studio.Controls.Editor.BizForm.NewWizard;
    using VALRELIO.Runtime.Metadata.Model;
    using VALRELIO.Runtime.Metadata.Model.BizForm;

    internal class NewBizFormAction : NewNodeActionBase
    {
        /// <summary>
        /// Order matters here. The virtual folder is created, then found by its combined path, and
        /// the companion metadata objects are added into it before the form itself. The form is
        /// added last, and its returned item is the one opened.
        /// </summary>
        protected override void DoRun(INavigatorNode targetNode)
        {
            var node = targetNode as MetadataNavigatorNode;
            var hierarchyNode = node.NodeTag as Microsoft.VisualStudio.Project.HierarchyNode;
            try
            {
                var newBizFormContext = NewBizFormCmd.NewBizForm(hierarchyNode.GetStudioContext(), hierarchyNode.GetNameSpace());
                // A null context ends the action before any folder or metadata is created.
                if (newBizFormContext == null)
                {
                    return;
                }

                var bizForm = newBizFormContext.BizForm;
                // 增加虚拟文件夹.
                hierarchyNode.AddNewVirtualFolder(bizForm.Name);
                // With virtual node name "Sales" and form name "Order", the folder is looked up as
                // "Sales\Order" on Windows.
                var virtualFolderPath = Path.Combine(hierarchyNode.VirtualNodeName, bizForm.Name);
                var vfolder = hierarchyNode.FindChild(virtualFolderPath);

                foreach (var metadata in newBizFormContext.MetadatasToAdd)
                {
                    vfolder.ProjectMgr.AddMetadataObject(metadata, vfolder);
                }

                var item = hierarchyNode.ProjectMgr.AddMetadataObject(bizForm, vfolder);
                // Refreshing the navigator node shows the new folder and items before the editor
                // opens.
                node.Refresh();
                if (item != null)
                {
                    item.OpenEditor(true);
                }
            }
            catch (Exception ex)
            {
                // Errors show the exception message only, and nothing added before the failure is
                // removed.
                UIUtils.ShowError(string.Format("创建业务表单出错，信息如下:\n{0}", ex.Message));
            }
        }

        public override string Text
        {
            get { return "业务表单"; }
        }

        public override string ParentAction
        {
            get
            {
                return "NewContainerAction";
            }
        }

        public override bool IsVisible
        {
            get
            {
                // Visible only when the base rule allows it and the selected node is a metadata
                // navigator node.
                if (base.IsVisible)
                {
                    var node = this.SelectedNode as MetadataNavigatorNode;
                    if (node == null)
                    {
                        return false;
                    }
                    return true;
                }
                return false;
            }
        }

        protected override bool MustInPackageOrProject()
        {
            return true;
        }
    }

    public class NewBizQueryAction : NewNodeActionBase
    {
        protected override void DoRun(INavigatorNode targetNode)
        {
            UIUtils.ShowPrompt("暂时还未实现新建业务查询功能.");
        }

        public override string Text
        {
            get { return "业务查询"; }
        }

        public override string ParentAction
        {
            get
            {
                return "NewContainerAction";
            }
        }

        public override bool IsVisible
        {
            get
            {
                if (base.IsVisible)
                {
                    var node = this.SelectedNode as MetadataNavigatorNode;
                    if (node == null)
                    {
                        return false;
                    }
                    return true;
                }
                return false;
            }
        }

        protected override bool MustInPackageOrProject()
        {
            return true;
        }
    }
}
