/*
 * Deletes a package by removing its folder hierarchy node from storage through the folder's
 * project manager, and reports success unless DeleteItem returns E_FAIL. Rename and publish fall
 * back to the base, which returns false.
 */
using VALRELIO.Studio.Controls.IStudio.Model;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;

namespace VALRELIO.Studio.VSExtension.Designer.IStudio.ModuleNode.NodeProcess
{
    internal class PackageNodeProcess : NavigatorNodeProcessBase
    {
        public PackageNodeProcess(INavigatorNode node) : base(node) { }
        protected override bool DoRename(INavigatorNode node)
        {
            return base.DoRename(node);
        }

        protected override bool DoDelete(INavigatorNode node)
        {
            MetadataNavigatorNode nodeDesigner = (node as MetadataNavigatorNode);
            if (nodeDesigner == null)
                return false;

            // Accepts any FolderNode target; any other tag type reports failure without deleting
            // anything.
            Microsoft.VisualStudio.Project.FolderNode folNode = nodeDesigner.NodeTag as Microsoft.VisualStudio.Project.FolderNode;
            if (folNode == null)
                return false;
            MetadataProject.MetadataProjectNode project = folNode.ProjectMgr as MetadataProject.MetadataProjectNode;
            int hr = project.DeleteItem((uint)Microsoft.VisualStudio.Shell.Interop.__VSDELETEITEMOPERATION.DELITEMOP_DeleteFromStorage,
                                         folNode.ID, true);
            // Only E_FAIL counts as failure; other HRESULTs are reported as success.
            return hr != VSConstants.E_FAIL;
            
        }

        protected override bool DoPublish(INavigatorNode node)
        {
            return base.DoPublish(node); 
        }


    }



}
