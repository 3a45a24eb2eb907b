/*
 * Builds the root object for a new entity. A dialog prefilled with the default namespace and the
 * name "NewEntity" asks for the full name. On OK it returns a persistent entity carrying that
 * namespace and name with version 1.0.0.0. Cancelling returns null.
 */
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.Metadata.Model.Entity;
using VALRELIO.Studio.Common;
using VALRELIO.Studio.Controls.Common;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands
{
    internal class NewEntityCmd : NewMetadataCmd
    {
        protected override uint GetCommandID()
        {
            return PkgCmdIDList.cmdidAddEntity;
        }

        protected override IRootMetadataObject GetAddedObject()
        {
            using (QueryFullNameDialog dlg = new QueryFullNameDialog(StudioContext.Engine))
            {
                dlg.InitNamespace = GetInitNameSpace();
                dlg.Name_ = "NewEntity";

                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    //初始化Entity
                    IEntityInfo entity = new PersistentEntityInfo();
                    entity.Namespace = dlg.Namespace;
                    entity.Name = dlg.Name_;
                    entity.SysVersion = "1.0.0.0";
                    return entity as IRootMetadataObject;
                }
            }
            // Reached when the dialog is not confirmed; the dialog has already been disposed by
            // the using block.
            return null; 
        }
    }
}
