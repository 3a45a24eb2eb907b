using System;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.VisualStudio.Project;
using Microsoft.VisualStudio.Shell;
using VALRELIO.Runtime.Metadata.Model.Table;
using VALRELIO.Studio.Common.Context;
using VALRELIO.Studio.Common.Utils;
using DbType = VALRELIO.Runtime.Metadata.Model.Table.DbType;

namespace VALRELIO.Studio.VSExtension.Designer.ToolWindow
{
    /// <summary>
    /// Imports database tables as table metadata under TargetNode: the user picks one of the
    /// project's data sources, lists its tables, checks some and imports them. The table list and
    /// columns are read through the data source's ADO.NET provider (GetSchema).
    /// </summary>
    [Guid("68E71CC8-470D-4266-B8DB-9CF7828813AD")]
    public class ImportTableToolWindow : ToolWindowPane
    {
        private readonly Panel _panel;
        private readonly ComboBox _cbDataSource;
        private readonly CheckedListBox _clbTables;
        private readonly Label _lblTarget;
        private HierarchyNode _targetNode;

        public ImportTableToolWindow()
            : base(null)
        {
            this.Caption = Resources.ImportTableToolWindow;

            _panel = new Panel { Name = "pnlImportTable", Size = new Size(420, 360) };
            _lblTarget = new Label { Name = "lblTarget", Location = new Point(8, 8), AutoSize = true };
            Label lblDataSource = new Label { Text = "数据源:", Location = new Point(8, 36), AutoSize = true };
            _cbDataSource = new ComboBox { Name = "cbDataSource", Location = new Point(70, 32), Width = 250, DropDownStyle = ComboBoxStyle.DropDownList };
            Button btnConnect = new Button { Name = "btnConnect", Text = "列出表", Location = new Point(328, 31), Size = new Size(80, 23) };
            _clbTables = new CheckedListBox { Name = "clbTables", Location = new Point(8, 62), Size = new Size(400, 254), CheckOnClick = true };
            Button btnImport = new Button { Name = "btnImport", Text = "导入", Location = new Point(328, 324), Size = new Size(80, 23) };
            btnConnect.Click += btnConnect_Click;
            btnImport.Click += btnImport_Click;

            _panel.Controls.Add(_lblTarget);
            _panel.Controls.Add(lblDataSource);
            _panel.Controls.Add(_cbDataSource);
            _panel.Controls.Add(btnConnect);
            _panel.Controls.Add(_clbTables);
            _panel.Controls.Add(btnImport);
        }

        public override IWin32Window Window
        {
            get { return _panel; }
        }

        /// <summary>
        /// The node the tables are imported under; setting it refills the data source list from
        /// the node's project context.
        /// </summary>
        internal HierarchyNode TargetNode
        {
            get { return _targetNode; }
            set
            {
                _targetNode = value;
                _clbTables.Items.Clear();
                _cbDataSource.Items.Clear();
                _lblTarget.Text = value == null ? string.Empty : "导入到: " + value.Caption;
                StudioContext context = value == null ? null : value.GetStudioContext();
                if (context == null || context.DataSources == null)
                {
                    return;
                }
                foreach (StudioDataSource dataSource in context.DataSources)
                {
                    _cbDataSource.Items.Add(new DataSourceItem(dataSource));
                    if (dataSource.IsDefault)
                    {
                        _cbDataSource.SelectedIndex = _cbDataSource.Items.Count - 1;
                    }
                }
                if (_cbDataSource.SelectedIndex < 0 && _cbDataSource.Items.Count > 0)
                {
                    _cbDataSource.SelectedIndex = 0;
                }
            }
        }

        private StudioDataSource SelectedDataSource
        {
            get
            {
                DataSourceItem item = _cbDataSource.SelectedItem as DataSourceItem;
                return item == null ? null : item.DataSource;
            }
        }

        private DbConnection OpenConnection(StudioDataSource dataSource)
        {
            DbProviderFactory factory = DbProviderFactories.GetFactory(dataSource.ProviderName);
            DbConnection connection = factory.CreateConnection();
            connection.ConnectionString = dataSource.ConnectionString;
            connection.Open();
            return connection;
        }

        private void btnConnect_Click(object sender, EventArgs e)
        {
            StudioDataSource dataSource = this.SelectedDataSource;
            if (dataSource == null)
            {
                MessageBox.Show("请先选择数据源", this.Caption);
                return;
            }
            try
            {
                _clbTables.Items.Clear();
                using (DbConnection connection = OpenConnection(dataSource))
                {
                    DataTable tables = connection.GetSchema("Tables");
                    foreach (DataRow row in tables.Rows)
                    {
                        _clbTables.Items.Add(row["TABLE_NAME"].ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("读取数据表失败：" + ex.Message, this.Caption);
            }
        }

        private void btnImport_Click(object sender, EventArgs e)
        {
            StudioDataSource dataSource = this.SelectedDataSource;
            if (_targetNode == null || dataSource == null || _clbTables.CheckedItems.Count == 0)
            {
                return;
            }
            try
            {
                int imported = 0;
                // A table already in the project is overwritten only when the user agrees.
                ConfirmResult confirmResult = ConfirmResult.No;
                using (DbConnection connection = OpenConnection(dataSource))
                {
                    DataTable columns = connection.GetSchema("Columns");
                    foreach (object checkedItem in _clbTables.CheckedItems)
                    {
                        IDataTableInfo table = CreateTable(checkedItem.ToString(), columns);
                        if (_targetNode.ProjectMgr.TryAddMetadataObject(table, ref confirmResult, _targetNode) != null)
                        {
                            imported++;
                        }
                    }
                }
                DesignerPackage.Instance.ShowPromptInStatusBar(string.Format("已导入 {0} 个数据表", imported));
            }
            catch (Exception ex)
            {
                MessageBox.Show("导入数据表失败：" + ex.Message, this.Caption);
            }
        }

        /// <summary>
        /// A table metadata object named after the database table, with one column per schema row
        /// of that table; integer types map to DbType.Int, and a character length is kept.
        /// </summary>
        private IDataTableInfo CreateTable(string tableName, DataTable columns)
        {
            IDataTableInfo table = new DataTableInfo();
            table.Namespace = _targetNode.GetNameSpace();
            table.Name = tableName;
            table.DbTableName = tableName;
            table.SysVersion = "1.0.0.0";

            foreach (DataRow row in columns.Rows)
            {
                if (!string.Equals(row["TABLE_NAME"].ToString(), tableName, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                DataColumnInfo column = new DataColumnInfo();
                column.Name = row["COLUMN_NAME"].ToString();
                string dataType = columns.Columns.Contains("DATA_TYPE") ? row["DATA_TYPE"].ToString().ToLowerInvariant() : string.Empty;
                if (dataType.Contains("int"))
                {
                    column.DbType = DbType.Int;
                }
                if (columns.Columns.Contains("CHARACTER_MAXIMUM_LENGTH") && row["CHARACTER_MAXIMUM_LENGTH"] != DBNull.Value)
                {
                    column.Length = Convert.ToInt32(row["CHARACTER_MAXIMUM_LENGTH"]);
                }
                table.Columns.Add(column);
            }
            return table;
        }

        private class DataSourceItem
        {
            internal DataSourceItem(StudioDataSource dataSource)
            {
                this.DataSource = dataSource;
            }

            internal StudioDataSource DataSource { get; private set; }

            public override string ToString()
            {
                return this.DataSource.Name;
            }
        }
    }
}
