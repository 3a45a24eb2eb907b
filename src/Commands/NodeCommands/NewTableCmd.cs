/*
 * Builds the root object for a new table. A dialog prefilled with the default namespace and
 * "T_NEW" asks for the full name. On OK it returns a table whose database name equals its name,
 * with an ascending primary key on one integer column F_ID. Cancelling returns null.
 */
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.Metadata.Model.Table;
using VALRELIO.Studio.Common;
using VALRELIO.Studio.Controls.Common;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands
{
    internal class NewTableCmd : NewMetadataCmd
    {
        protected override uint GetCommandID()
        {
            return PkgCmdIDList.cmdidAddTable;
        }

        protected override IRootMetadataObject GetAddedObject()
        {
            using (QueryFullNameDialog dlg = new QueryFullNameDialog(StudioContext.Engine))
            {
                dlg.InitNamespace = GetInitNameSpace();
                dlg.Name_ = "T_NEW";

                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    //初始化Table
                    IDataTableInfo table = new DataTableInfo();
                    table.Namespace = dlg.Namespace;
                    table.Name = dlg.Name_;
                    // The database table name is copied from the metadata name at creation only;
                    // later renames are not linked here.
                    table.DbTableName = table.Name;
                    table.SysVersion = "1.0.0.0";

                    //初始化主键
                    SortedColumnInfo primaryColumn = new SortedColumnInfo();
                    primaryColumn.ColumnName = "F_ID";
                    primaryColumn.IsAsc = true;

                    table.PrimaryKey = new PrimaryKeyInfo();
                    // The key name is derived from the table name, e.g. a table named T_NEW gets
                    // the key PK_T_NEW.
                    table.PrimaryKey.Name = string.Format("PK_{0}", table.Name);
                    table.PrimaryKey.Columns.Add(primaryColumn);

                    //加入主键
                    DataColumnInfo column = new DataColumnInfo();
                    // The column reuses the key column's name so the primary key refers to a
                    // column that actually exists in the table.
                    column.Name = primaryColumn.ColumnName;
                    column.DbType = DbType.Int;
                    column.Length = 19;
                    column.Scale = 0;
                    table.Columns.Add(column);

                    return table;
                }
            }
            return null;
        }
    }
}
