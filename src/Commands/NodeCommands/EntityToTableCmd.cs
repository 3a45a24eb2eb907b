/*
 * Converts the metadata entity behind the selected file node into generated table objects and adds
 * them to the project. Execution first offers to save unsaved edits, then reloads the entity from
 * the engine. It runs the Entity-to-DynamicDataModel converter on the entity. Each result is
 * placed under the entity's parent node, or, for a table in another namespace, under the folder
 * matching that namespace. Finally the entity is saved. Two static confirmation results persist
 * across invocations, so a "to all" answer can carry over between nodes when the command center
 * runs on several of them.
 */
using System;
using System.Linq;
using System.Text;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands
{
    using VALRELIO.Runtime.Metadata.Model;
    using VALRELIO.Runtime.Metadata.Model.Table;
    using VALRELIO.Studio.VSExtension.Designer.MetadataProject;
    using VALRELIO.Studio.Metadata.Model.Converter;
    using VALRELIO.Runtime.Metadata.Engine;
    using VALRELIO.Studio.Common;
    using VALRELIO.Studio.Common.Utils;
    using Microsoft.VisualStudio.Project;

    /// <summary>
    /// 实体转换为表命令
    /// </summary>
    internal class EntityToTableCmd : NodeCommandBase
    {
        /// <summary>
        /// Remembered answer passed by ref to TryAddMetadataObject for every generated object;
        /// static so it outlives a single command instance during a multi-node run.
        /// </summary>
        private static ConfirmResult _confirmResult;
        /// <summary>
        /// Remembered answer to the save-before-converting prompt; YesToAll or NoToAll let later
        /// nodes skip the prompt.
        /// </summary>
        private static ConfirmResult _confirmSaveMetadata;

        protected override uint GetCommandID()
        {
            return PkgCmdIDList.cmdidEntityToTable;
        }

        /// <summary>
        /// Shown and enabled only on entity nodes; every other node type hides the command.
        /// </summary>
        public override Microsoft.VisualStudio.Project.QueryStatusResult QueryCommandStatus(VALRELIO.Studio.Common.MetadataNodeType nodeType, IntPtr pCmdText)
        {
            if(nodeType == MetadataNodeType.Entity)
            {
                return Microsoft.VisualStudio.Project.QueryStatusResult.SUPPORTED | Microsoft.VisualStudio.Project.QueryStatusResult.ENABLED;
            }

            return Microsoft.VisualStudio.Project.QueryStatusResult.INVISIBLE;
        }

        protected override void CommandExecute()
        {
            MetadataFileNode fileNode = this.TargetNode as MetadataFileNode;
            if (fileNode == null)
                return;

            // 得到实体
            IRootMetadataObject rootObj = this.StudioContext.Engine.GetObject(fileNode.MetadataFullName);

            // The automation object reports whether the open editor holds unsaved changes of this
            // entity.
            OAMetadataFileItem automtionObj = fileNode.GetAutomationObject() as OAMetadataFileItem;

            // Reset before the dirty check so a fresh single-node, multi-node or programmatic run
            // prompts again instead of reusing an old answer.
            this.SetConfirmResultState(ref _confirmSaveMetadata);
            if (automtionObj.IsDirty)
            {
                this.ConfirmSaveMetadata(fileNode);
            }

            // Fetched again after the save or discard, so the converter works on what the engine
            // now holds rather than the object read before.
            rootObj = this.StudioContext.Engine.GetObject(fileNode.MetadataFullName);

            // 生成表
            IModelConverter converter = ModelConverterFactory.GetConverter(RootObjectType.Entity, RootObjectType.DynamicDataModel);
            IRootMetadataObject[] generatedRootObjs;
            // On converter failure an error naming the entity is shown and the method returns, so
            // nothing is added and the entity is not saved.
            try
            {
                generatedRootObjs = converter.Convert(this.StudioContext.Engine, new IRootMetadataObject[] { rootObj }, null);
            }
            catch (Exception ex)
            {
                VALRELIO.Studio.Common.Utils.UIUtils.ShowError(string.Format("实体 [{0}] 生成表出错，信息如下:\n{1}", rootObj.FullName, ex.Message));
                return;
            }
            // Reset only after a successful conversion, so the add-object prompts of this run
            // start from a clean answer.
            this.SetConfirmResultState(ref _confirmResult);

            foreach (var obj in generatedRootObjs)
            {
                HierarchyNode parent = this.TargetNode.Parent;
                // Tables in a namespace different from the entity's go to the folder for that
                // namespace, with dots turned into path separators, e.g. "A.B" is looked up as
                // "A\B".
                if (obj is IDataTableInfo
                    && !obj.Namespace.Equals(rootObj.Namespace))
                {
                    string parentNamespace = obj.Namespace.Contains('.') ? obj.Namespace.Replace('.', '\\') : obj.Namespace;
                    parent = this.TargetNode.ProjectMgr.FindChild(parentNamespace);
                }

                HierarchyNode node = this.TargetNode.ProjectMgr.TryAddMetadataObject(
                    obj, 
                    ref _confirmResult,
                    parent);
                // Each added node is selected in turn, so the last generated object ends up
                // selected.
                node.Select();
            }

            // 保存实体
            fileNode.SaveMetadata();
        }

        /// <summary>
        /// Saves or discards the pending edits according to the remembered answer, prompting only
        /// when no "to all" answer exists; either way the editor is closed.
        /// </summary>
        private void ConfirmSaveMetadata(MetadataFileNode fileNode)
        {
            bool save = false;

            if (_confirmSaveMetadata == ConfirmResult.YesToAll)
            {
                save = true;
            }
            else if(_confirmSaveMetadata == ConfirmResult.NoToAll)
            {
                save = false;
            }
            else
            {
                string msg = string.Format("元数据对象 [{0}] 已被修改，确定要保存吗？", fileNode.MetadataFullName);
                _confirmSaveMetadata = UIUtils.ConfirmYesNo(msg, false);
                // Only Yes and YesToAll count as saving; any other answer discards the edits.
                save = (_confirmSaveMetadata == ConfirmResult.Yes || _confirmSaveMetadata == ConfirmResult.YesToAll);
            }

            if (save)
                fileNode.SaveAndClose();
            else
                fileNode.CancelAndClose();
        }

        /// <summary>
        /// Clears the remembered answer only at these states; in any other command-center state the
        /// earlier answer is kept, so a "to all" choice keeps applying.
        /// </summary>
        private void SetConfirmResultState(ref ConfirmResult confirmResult)
        {
            if (NodeCommandCenter.State == CommandCenterState.ExecutingOnSingleNode ||
                    NodeCommandCenter.State == CommandCenterState.StartExecuteOnMultiNodes ||
                    NodeCommandCenter.State == CommandCenterState.ExecutingProgrammatically)
            {
                confirmResult = default(ConfirmResult);
            }
        }
    }
}
