/*
 * Adds a business data type when the command is invoked while Shift is held. NewBizDataTypeDialog
 * is seeded with the target namespace and a default name, and its Create result, or null on
 * cancel, goes to the NewMetadataCmd base.
 */
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Studio.Common;
using VALRELIO.Studio.Controls.Common;
using VALRELIO.Studio.Extensibility;
using Microsoft.VisualStudio.Project;
using System;
using System.Windows.Forms;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands
{
    class NewBizDataTypeTemplateCmd : NewMetadataCmd
    {
        protected override uint GetCommandID()
        {
            return PkgCmdIDList.cmdidAddBizDataType;
        }

        public override QueryStatusResult QueryCommandStatus(MetadataNodeType nodeType, System.IntPtr pCmdText)
        {
            // Shift, not Alt, gates this command; without it the command is hidden.
            bool shiftPressed = (Control.ModifierKeys & Keys.Shift) == Keys.Shift;
            if (shiftPressed)
            {
                return base.QueryCommandStatus(nodeType, pCmdText);
            }
            return QueryStatusResult.INVISIBLE;
        }

        protected override IRootMetadataObject GetAddedObject()
        {
            // InitNamespace and MetaDataName are set before ShowDialog, so the dialog opens
            // prefilled. dlg.Create runs only after an OK result.
            using (NewBizDataTypeDialog dlg = new NewBizDataTypeDialog(StudioContext) { InitNamespace = this.GetInitNameSpace(), MetaDataName = "NewBizDataType" })
            {
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    var tmp = dlg.Create();
                    return tmp;
                }
                return null;
            }
        }
    }
}
