/*
 * Adds a BI dimension through CreateDimDialog when the add-dimension command is invoked while Alt
 * is held. GetAddedObject returns the dialog's DimInfo, or null if the dialog is cancelled, back
 * to the NewMetadataCmd base.
 */
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Studio.Common;
using VALRELIO.Studio.Controls.Editor.BI;
using VALRELIO.Studio.Extensibility;
using VALRELIO.Studio.VSExtension.Designer.MetadataProject;
using Microsoft.VisualStudio.Project;
using System.Windows.Forms;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands
{
    class NewBIDimensionCmd : NewMetadataCmd
    {
        public override QueryStatusResult QueryCommandStatus(MetadataNodeType nodeType, System.IntPtr pCmdText)
        {
            bool altPressed = (Control.ModifierKeys & Keys.Alt) == Keys.Alt;
            if (altPressed)
            {
                return base.QueryCommandStatus(nodeType, pCmdText);
            }
            return QueryStatusResult.INVISIBLE;
        }

        protected override Runtime.Metadata.Model.IRootMetadataObject GetAddedObject()
        {
            // The dialog is disposed when the using block exits, which happens after DimInfo has
            // been read. Any result other than OK yields null.
            using (CreateDimDialog pd = new CreateDimDialog(StudioContext))
            {
                pd.InitNamespace = this.GetInitNameSpace();
                pd.Name_ = "NewBIDim";
                var result = pd.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    return pd.DimInfo;
                }
                return null;
            }
        }

        protected override uint GetCommandID()
        {
            return PkgCmdIDList.cmdidAddBIDimension;
        }
    }
}
