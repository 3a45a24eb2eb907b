using System;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Project.Automation;
using Microsoft.VisualStudio.Shell.Interop;

namespace VALRELIO.Studio.VSExtension.Designer.MetadataProject
{
    /// <summary>
    /// Automation object (EnvDTE.ProjectItem) of a metadata file. Its editor state is the
    /// MetadataEditorPane opened on the file: IsDirty, Save, SaveAndClose and CancelAndClose act on
    /// it, and on the engine's copy of the object when no editor is open.
    /// </summary>
    [ComVisible(true)]
    public class OAMetadataFileItem : OAFileItem
    {
        public OAMetadataFileItem(OAProject project, MetadataFileNode node)
            : base(project, node)
        {
        }

        private MetadataFileNode MetadataNode
        {
            get { return (MetadataFileNode)this.Node; }
        }

        /// <summary>
        /// True when an editor is open on the file and holds unsaved changes.
        /// </summary>
        public override bool IsDirty
        {
            get
            {
                var editor = this.MetadataNode.Editor;
                if (editor == null)
                {
                    return false;
                }
                int dirty;
                return ErrorHandler.Succeeded(editor.IsDirty(out dirty)) && dirty != 0;
            }
        }

        /// <summary>
        /// Saves the open editor, or the engine's object when no editor is open.
        /// </summary>
        public void Save()
        {
            var editor = this.MetadataNode.Editor;
            if (editor != null)
            {
                ErrorHandler.ThrowOnFailure(editor.Save(null, 0, 0));
            }
            else
            {
                this.MetadataNode.SaveMetadata();
            }
        }

        /// <summary>
        /// Saves the changes of the open editor, then closes it.
        /// </summary>
        public void SaveAndClose()
        {
            CloseEditor(__FRAMECLOSE.FRAMECLOSE_SaveIfDirty);
        }

        /// <summary>
        /// Closes the open editor without saving and reloads the object from its file, so the
        /// engine drops the unsaved changes.
        /// </summary>
        public void CancelAndClose()
        {
            if (CloseEditor(__FRAMECLOSE.FRAMECLOSE_NoSave))
            {
                var project = this.MetadataNode.ProjectMgr as MetadataProjectNode;
                if (project != null)
                {
                    project.StudioContext.Engine.RefreshObject(this.MetadataNode.MetadataFullName);
                }
            }
        }

        /// <summary>
        /// Closes the window the file is open in, if any; returns whether one was closed.
        /// </summary>
        private bool CloseEditor(__FRAMECLOSE option)
        {
            var openDocument = DesignerPackage.Instance.GetVSService(typeof(SVsUIShellOpenDocument)) as IVsUIShellOpenDocument;
            if (openDocument == null)
            {
                return false;
            }
            Guid logicalView = Guid.Empty;
            IVsUIHierarchy hierarchy;
            uint[] itemId = new uint[1];
            IVsWindowFrame frame;
            int isOpen;
            ErrorHandler.ThrowOnFailure(openDocument.IsDocumentOpen(null, 0, this.MetadataNode.Url, ref logicalView,
                (uint)__VSIDOFLAGS.IDO_IgnoreLogicalView, out hierarchy, itemId, out frame, out isOpen));
            if (isOpen == 0 || frame == null)
            {
                return false;
            }
            ErrorHandler.ThrowOnFailure(frame.CloseFrame((uint)option));
            return true;
        }
    }
}
