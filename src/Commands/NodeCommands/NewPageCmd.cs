/*
 * Adds a page: GetAddedObject shows NewPageDialog, seeded with the initial namespace, and returns
 * its PageInfo on OK or null otherwise. ProcessBeforeOpen then refreshes that object in the engine
 * by its full name.
 */
using System.Windows.Forms;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Studio.Controls.Editor.Page;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands
{
    internal class NewPageCmd : NewMetadataCmd
    {
        protected override uint GetCommandID()
        {
            return PkgCmdIDList.cmdidAddPage;
        }

        protected override IRootMetadataObject GetAddedObject()
        {
            using (NewPageDialog dlg = new NewPageDialog(base.StudioContext, base.GetInitNameSpace()))
            {
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    return dlg.PageInfo;
                }
            }
            // Null is returned when the dialog is closed with anything other than OK.
            return null;
        }

        protected override void ProcessBeforeOpen(VALRELIO.Runtime.Metadata.Model.IRootMetadataObject rootObj)
        {
            this.StudioContext.Engine.RefreshObject(rootObj.FullName);
        }
    }
}
