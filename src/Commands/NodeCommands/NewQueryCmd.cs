/*
 * Builds the root object for a new query entity. Unlike its siblings, it creates the object before
 * showing the dialog, using the default namespace, the name "NewQuery" and version 1.0.0.0. It
 * hands that object to the dialog and returns the same instance on OK, otherwise null.
 */
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Studio.Controls.Editor.Query;
using System.Windows.Forms;
using VALRELIO.Runtime.Metadata.Model.Query;
using VALRELIO.Runtime.Metadata.Model.Enums;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands
{
    /// <summary>
    /// 增加QueryEntity元数据
    /// </summary>
    internal class NewQueryCmd : NewMetadataCmd
    {
        protected override uint GetCommandID()
        {
            return PkgCmdIDList.cmdidAddQuery;
        }

        protected override IRootMetadataObject GetAddedObject()
        {
            using (NewQueryEntityDialog dlg = new NewQueryEntityDialog(StudioContext))
            {
                IQueryEntityInfo query = new QueryEntityInfo();
                query.Namespace = GetInitNameSpace();
                query.Name = "NewQuery";
                query.SysVersion = "1.0.0.0";
                dlg.QueryEntity = query;
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    // Returns the instance given to the dialog, including any edits the dialog
                    // made to it.
                    return query;
                }
            }
            return null; 
        }
    }
}
