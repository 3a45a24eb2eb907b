/*
 * Creates a new metadata project under a selected solution folder. Run flags the session as
 * creating a project for the whole call and shows the modify-product or add-in wizard, chosen by
 * folder name. The project is built from the wizard's code, name and description. After creation
 * it is appended to the navigator and its root namespace is written to the packages info. For the
 * modify wizard, the chosen components are then imported through
 * ImportModuleAction.ImportSelectNodes, and the solution is saved to file.
 */
namespace VALRELIO.Studio.VSExtension.Designer.IStudio.Actions
{
    using System;
    using System.Windows.Forms;
    using VALRELIO.Studio.Common.Context;
    using VALRELIO.Studio.Common.Utils;
    using VALRELIO.Studio.Controls.IStudio.Actions;
    using VALRELIO.Studio.Controls.IStudio.Model;
    using VALRELIO.Studio.Controls.IStudio.Wizard.NewProject;
    using VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands;
    using VALRELIO.Studio.VSExtension.Designer.IStudio.ModuleNode;
    using VALRELIO.Studio.VSExtension.Designer.IStudio.Projects;
    using VALRELIO.Studio.VSExtension.Designer.IStudio.SlnExtender;
    using VALRELIO.Studio.VSExtension.Designer.MetadataProject;
    using System.Linq;
    using VALRELIO.Runtime.Metadata.Model.Packages;
    using VALRELIO.Studio.Controls.IStudio.Wizard.Materialized;
    using VALRELIO.Studio.Controls.IStudio.Navigator;
    using VALRELIO.Runtime.Metadata.Model;

    internal class NewProjectAction : StudioUIActionBase
    {
        private const string ISTUDIO_CONST_PREFIX = "Custm";

        /// <summary>
        /// Enabled only when exactly one node is selected and it is a solution folder; IsVisible
        /// follows the same rule.
        /// </summary>
        public override bool IsEnabled
        {
            get
            {
                var navigatorNode = GetSolotionFolderNode();
                if (navigatorNode == null)
                {
                    return false;
                }

                return true;
            }
        }

        public override bool IsVisible
        {
            get
            {
                return this.IsEnabled;
            }
        }

        public override void Run()
        {
            var parentNode = GetSolotionFolderNode();

            if (parentNode == null)
            {
                return;
            }
            try
            {
                // The session flag is cleared in finally, so a wizard or creation failure cannot
                // leave it set; the exception itself still propagates.
                ProjectSessionContext.Instance.IsIStudioProjectCreating = true;
                DoCreateProject(parentNode);
            }
            finally
            {
                ProjectSessionContext.Instance.IsIStudioProjectCreating = false;
            }
        }

        private void DoCreateProject(MetadataNavigatorNode parentNode)
        {
            using (var wizard = GetWizard(parentNode))
            {
                // The handler is attached before the dialog is shown, so every validation round
                // checks the wizard's current data.
                wizard.ValidateWizardData += (sender, e) => wizard_ValidateWizardData(wizard, e);
                if (wizard.ShowDialog() == DialogResult.OK)
                {
                    // 创建完成后增加必须的文件
                    var prefixCode = IStudioSlnExtender.GetProjPrefixCode(DesignerPackage.Instance.DTE2.Solution);
                    // Projects in the fixed modify-product folder get no prefix. Otherwise prefix
                    // "Abc" and code "Sales" give the project name "Abc.Sales"; an empty prefix
                    // gives just "Sales".
                    if (parentNode.Name == "修改标准产品")
                    {
                        prefixCode = string.Empty;
                    }
                    var projInput = new DynamicCreateProjectInput
                    {
                        ProjectName = string.IsNullOrEmpty(prefixCode) ? wizard.ProjectInfo.Code : (prefixCode + "." + wizard.ProjectInfo.Code),
                        ProjectAlias = wizard.ProjectInfo.DisplayName,
                        SolutionFolder = parentNode.Name,
                        ProjectDescription = wizard.ProjectInfo.Description
                    };
                    var newProj = DynamicCreateProject.Instance.CreateProject(projInput);
                    // A null project skips the navigator, package, import and save steps entirely.
                    if (newProj != null)
                    {
                        this.AppendToNavigator(parentNode, newProj);

                        // 将命名空间添加到包信息.
                        var packageFullName = MaintainPackagesInfoCmd.GetPackageFullName(newProj);
                        var packagesInfo = newProj.StudioContext.Engine.TryGetObject<IPackagesInfo>(packageFullName);

                        // Without packages info, the root namespace and alias update are skipped,
                        // but import and saving still run.
                        if (packagesInfo != null)
                        {
                            MaintainPackagesInfoCmd.AddRootNamespace(packagesInfo, newProj);
                            // 修改产品, 修改根包的中文.
                            if (!string.IsNullOrEmpty(prefixCode))
                            {
                                // For a prefixed project, the first package entry whose full name
                                // contains no dot is treated as the root package. Its alias for
                                // the current culture is set to the solution's prefix name.
                                var rootItem = packagesInfo.MultilangualFields.Where(item => item.FullName.IndexOf('.') == -1).FirstOrDefault();
                                if (rootItem != null)
                                {
                                    var newDispName = IStudioSlnExtender.GetProjPrefixName(DesignerPackage.Instance.DTE2.Solution);
                                    rootItem.Alias.SetValue(StudioGlobalContext.CurrentCulture, newDispName);
                                }
                            }
                            newProj.StudioContext.Engine.SaveObject(packagesInfo);
                        }
                        if (wizard is NewModifyProjectWizard)
                        {
                            // Import runs after the packages info above is saved, and
                            // ImportSelectNodes loads and saves packages info on its own.
                            ImportModuleAction.ImportSelectNodes(newProj, (wizard as NewModifyProjectWizard).SelectedNodes);
                        }
                        // 新增项目文件
                        Projects.DynamicSynSolutionToFile.Instance.Save();
                    }
                }
            }
        }

        /// <summary>
        /// Removing the handler before adding it keeps it attached at most once, because delegate
        /// removal matches by target and method, so a fresh delegate instance removes an earlier
        /// one. The finally block detaches it again, so only this one insertion triggers the expand
        /// and select.
        /// </summary>
        private void AppendToNavigator(MetadataNavigatorNode parentNode, MetadataProjectNode projNode)
        {
            try
            {
                ((NavigatorNodeCollection)parentNode.Nodes).NodeAdded -= new EventHandler<NodeCollectionChangedEvent>(NewProjectAction_NodeAdded);
                ((NavigatorNodeCollection)parentNode.Nodes).NodeAdded += new EventHandler<NodeCollectionChangedEvent>(NewProjectAction_NodeAdded);
                var projNavNode = NavigatorNodeFactory.CreateNode(projNode);
                parentNode.Nodes.Add(projNavNode);
            }
            finally
            {
                ((NavigatorNodeCollection)parentNode.Nodes).NodeAdded -= new EventHandler<NodeCollectionChangedEvent>(NewProjectAction_NodeAdded);
            }
        }

        /// <summary>
        /// Expands the new node's parent and makes the new node the only selection in its model.
        /// </summary>
        private void NewProjectAction_NodeAdded(object sender, NodeCollectionChangedEvent e)
        {
            e.Node.Parent.Expand(true);
            e.Node.Model.SetSelectNode(new INavigatorNode[] { e.Node });
        }

        /// <summary>
        /// Checks run in order and stop at the first failure: empty code, empty display name, then
        /// Chinese characters in the code. Setting Pass to false with a message is how the wizard
        /// is told to reject the data.
        /// </summary>
        private void wizard_ValidateWizardData(NewProjectWizard wizard, VALRELIO.Studio.Controls.Common.Wizard.WizardValidateEventArgs e)
        {
            if (string.IsNullOrEmpty(wizard.ProjectInfo.Code))
            {
                e.Pass = false;
                e.ErrorMsg = "项目编码不能为空";
                return;
            }
            if (string.IsNullOrEmpty(wizard.ProjectInfo.DisplayName))
            {
                e.Pass = false;
                e.ErrorMsg = "项目名称不能为空.";
                return;
            }
            if (PinyinHelper.IsExistChineseChar(wizard.ProjectInfo.Code))
            {
                e.Pass = false;
                e.ErrorMsg = "项目编码不能有汉字.";
                return;
            }
        }

        /// <summary>
        /// The folder name alone decides the wizard. The modify wizard receives the same filter the
        /// import dialog uses, so modules under the solution's own prefix are not offered.
        /// </summary>
        private NewProjectWizard GetWizard(MetadataNavigatorNode targetNode)
        {
            if (targetNode.Name == "修改标准产品")
            {
                return new NewModifyProjectWizard(new NodeFilter(ImportModuleAction.NodeFilter));
            }
            else
            {
                return new NewAddinProjectWizard();
            }
        }

        public override string Text
        {
            get { return "项目"; }
        }
        public override string ParentAction
        {
            get
            {
                return "NewContainerAction";
            }
        }

        public override string Group
        {
            get
            {
                return "Project";
            }
        }

        /// <summary>
        /// Returns a node only when a selection exists, holds exactly one object, and that object
        /// is a navigator node of type SolutionFolder. The final cast yields null if it is not a
        /// metadata navigator node.
        /// </summary>
        private MetadataNavigatorNode GetSolotionFolderNode()
        {
            var selection = this.Selection;
            if (selection == null || selection.SelectedCount != 1)
            {
                return null;
            }
            var nodeList = selection.SelectedObjects;
            var targetNode = nodeList[0];
            if (targetNode is INavigatorNode)
            {
                // 检查节点是否正确.
                var nodeType = (targetNode as INavigatorNode).NodeType;
                if (nodeType == "SolutionFolder")
                {
                    return targetNode as MetadataNavigatorNode;
                }
            }
            return null;
        }
    }
}
