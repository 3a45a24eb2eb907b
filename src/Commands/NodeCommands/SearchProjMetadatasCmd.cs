/*
 * Lets the user pick one of the project's metadata objects from a selection dialog and opens it.
 * On a project node the command records the root namespace, shows a dialog limited to the listed
 * root object types and acts as the dialog's filter itself, so only names beginning with that
 * namespace are offered. On OK the chosen object's file node is opened in an editor and selected;
 * if no node matches, nothing happens.
 */
using System;
using System.Linq;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands
{
    using VALRELIO.Runtime.Metadata.Model;
    using VALRELIO.Studio.Common.Context;
    using VALRELIO.Studio.Controls.Common;
    using VALRELIO.Studio.Metadata.Engine;
    using VALRELIO.Studio.VSExtension.Designer.MetadataProject;

    internal class SearchProjMetadatasCmd : NodeCommandBase, IMetadataFilter
    {
        /// <summary>
        /// Set in CommandExecute before the dialog is shown; Accept reads it while the dialog
        /// filters.
        /// </summary>
        private string _projectName;

        protected override uint GetCommandID()
        {
            return PkgCmdIDList.cmdidSearchProjMetadatas;
        }

        public override Microsoft.VisualStudio.Project.QueryStatusResult QueryCommandStatus(VALRELIO.Studio.Common.MetadataNodeType nodeType, IntPtr pCmdText)
        {
            // Only project nodes show the command.
            if(nodeType == Common.MetadataNodeType.MetadataProject)
            {
                return Microsoft.VisualStudio.Project.QueryStatusResult.SUPPORTED | Microsoft.VisualStudio.Project.QueryStatusResult.ENABLED;
            }

            return Microsoft.VisualStudio.Project.QueryStatusResult.INVISIBLE;
        }

        protected override void CommandExecute()
        {
            if (this.TargetNode != null)
            {
                MetadataProjectNode projNode = this.TargetNode as MetadataProjectNode;
                this._projectName = projNode.GetRootNamespace();

                // The dialog is disposed when the using block ends, whether or not the user
                // confirms.
                using (MetadataSelectDialog dialog = new MetadataSelectDialog(projNode.StudioContext.Engine, false, false))
                {
                    dialog.Filter = this;

                    // 设置可选元数据类型
                    dialog.MetadataType = new RootObjectType[]
                    {
                        RootObjectType.DynamicDataModel,
                        RootObjectType.Entity,
                        RootObjectType.EntitySet,
                        RootObjectType.OutputData,
                        RootObjectType.DynamicServiceModel,
                        RootObjectType.InputParameters,
                        RootObjectType.OutputParameters,
                        RootObjectType.DynamicStateMachineModel,
                        RootObjectType.Enumeration,
                        RootObjectType.DynamicServiceFlow,
                        RootObjectType.EntityFlow,
                        RootObjectType.Database
                    };

                    // Any result other than OK leaves the project untouched.
                    if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        string resultFullName = dialog.Result;
                        MetadataFileNode fileNode = projNode.FindNodeByFullName(resultFullName);
                        if (fileNode != null)
                        {
                            fileNode.OpenEditor(false);
                            fileNode.Select();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A plain prefix test on the full name, ignoring the engine and object type; with
        /// namespace "Sales" a name such as "SalesExt.Order" also passes.
        /// </summary>
        public bool Accept(IMetadataDesigntimeEngine engine, string fullName, RootObjectType objType)
        {
            bool accept = false;
            if (fullName.StartsWith(_projectName))
                accept = true;

            return accept;
        }
    }
}
