/*
 * Deletes a BizForm's metadata file node from storage together with every composite metadata file
 * it references, then removes the file's virtual folder in AfterDelete. The folder is captured
 * during DoDelete and kept in a field until that later call. Rename and publish fall back to the
 * base, which returns false.
 */
using System.Collections.Generic;
using System.Linq;
using VALRELIO.Studio.Controls.IStudio.Model;
using Microsoft.VisualStudio;

namespace VALRELIO.Studio.VSExtension.Designer.IStudio.ModuleNode.NodeProcess
{
    internal class BizFormNodeProcess : NavigatorNodeProcessBase
    {
        /// <summary>
        /// Set during DoDelete just before the form file is deleted, and read by AfterDelete. It
        /// stays null, or keeps its earlier value, when DoDelete returns early.
        /// </summary>
        private MetadataProject.MetadataVirtualFolderNode _parentFolder;

        public BizFormNodeProcess(INavigatorNode node) : base(node) { }

        protected override bool DoRename(INavigatorNode node)
        {
            return base.DoRename(node);
        }

        protected override bool DoDelete(INavigatorNode node)
        {
            MetadataNavigatorNode nodeDesigner = (node as MetadataNavigatorNode);
            if (nodeDesigner == null)
                return false;

            MetadataProject.MetadataFileNode fileNode = nodeDesigner.NodeTag as MetadataProject.MetadataFileNode;
            if (fileNode == null || fileNode.MetadataType != VALRELIO.Runtime.Metadata.Model.RootObjectType.BizForm)
                return false;

            var engine = fileNode.GetStudioContext().Engine;
            var bizForm = engine.TryGetObject<VALRELIO.Runtime.Metadata.Model.BizForm.IBizFormInfo>(fileNode.MetadataFullName);
            if (bizForm == null)  
                return false;

            // Each composite name is looked up by full name. Names with no matching node are
            // skipped, and the results of these deletes do not affect the return value.
            var bizComponents = this.GetCompositeMetadatas(bizForm);
            MetadataProject.MetadataProjectNode project = fileNode.ProjectMgr as MetadataProject.MetadataProjectNode;
            foreach (string name in bizComponents)
            {
                MetadataProject.MetadataFileNode child = project.FindNodeByFullName(name);
                if (child != null)
                    project.DeleteItem((uint)Microsoft.VisualStudio.Shell.Interop.__VSDELETEITEMOPERATION.DELITEMOP_DeleteFromStorage, child.ID, true);
                
            }

            // Captured before the form file is deleted, so that AfterDelete can reach it.
            _parentFolder = fileNode.Parent as MetadataProject.MetadataVirtualFolderNode;
            int hr = project.DeleteItem((uint)Microsoft.VisualStudio.Shell.Interop.__VSDELETEITEMOPERATION.DELITEMOP_DeleteFromStorage, fileNode.ID, true);
            // Only E_FAIL counts as failure; any other HRESULT is reported as success.
            return hr != VSConstants.E_FAIL;
        }

        public override void AfterDelete()
        {
            if (_parentFolder == null)
                return;

            // The IsDisposed check skips a folder that has already been torn down.
            if (!_parentFolder.IsDisposed)
            {
                _parentFolder.Remove(true);
            }
        }

        protected override bool DoPublish(INavigatorNode node)
        {
            return base.DoPublish(node); 
        }

        /// <summary>
        /// Collects MetadataObjectName for each referenced object flagged IsComposite, working from
        /// an array snapshot of the references.
        /// </summary>
        IList<string> GetCompositeMetadatas(VALRELIO.Runtime.Metadata.Model.BizForm.IBizFormInfo bizForm)
        {
            List<string> names = new List<string>();
            var metadatas = bizForm.RefMetadataObjects.ToArray();
            foreach (var metadata in metadatas)
            {
                if(metadata.IsComposite)
                    names.Add(metadata.MetadataObjectName);
            }
            return names;
        }
    }
}
