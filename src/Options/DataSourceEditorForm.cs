using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using VALRELIO.Studio.Common.Context;

namespace VALRELIO.Studio.VSExtension.Designer.Options
{
    /// <summary>
    /// Edits one data source for DataSourceOptionsCtrl: with EditorType.New the result is handed
    /// to OwnerCtrl.AddNew, with EditorType.Edit it replaces CurrentDataSource through
    /// OwnerCtrl.Update. The name must be set and not used by another data source.
    /// </summary>
    public class DataSourceEditorForm : Form
    {
        private readonly TextBox tbName;
        private readonly ComboBox cbProvider;
        private readonly TextBox tbConnectionString;
        private readonly TextBox tbDescription;
        private StudioDataSource _currentDataSource;

        public DataSourceEditorForm()
        {
            this.Text = "数据源配置";
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MinimizeBox = false;
            this.MaximizeBox = false;
            this.ShowInTaskbar = false;
            this.ClientSize = new Size(460, 210);

            tbName = new TextBox { Name = "tbName", Location = new Point(100, 12), Width = 348 };
            cbProvider = new ComboBox { Name = "cbProvider", Location = new Point(100, 42), Width = 348 };
            cbProvider.Items.AddRange(new object[] { "System.Data.SqlClient", "System.Data.OracleClient" });
            tbConnectionString = new TextBox { Name = "tbConnectionString", Location = new Point(100, 72), Width = 348 };
            tbDescription = new TextBox { Name = "tbDescription", Location = new Point(100, 102), Size = new Size(348, 60), Multiline = true };
            Button btnOK = new Button { Name = "btnOK", Text = "确定", Location = new Point(292, 174), Size = new Size(75, 23) };
            Button btnCancel = new Button { Name = "btnCancel", Text = "取消", Location = new Point(373, 174), Size = new Size(75, 23), DialogResult = DialogResult.Cancel };
            btnOK.Click += btnOK_Click;

            this.Controls.Add(new Label { Text = "名称:", Location = new Point(12, 15), AutoSize = true });
            this.Controls.Add(new Label { Text = "Provider:", Location = new Point(12, 45), AutoSize = true });
            this.Controls.Add(new Label { Text = "连接字符串:", Location = new Point(12, 75), AutoSize = true });
            this.Controls.Add(new Label { Text = "描述:", Location = new Point(12, 105), AutoSize = true });
            this.Controls.Add(tbName);
            this.Controls.Add(cbProvider);
            this.Controls.Add(tbConnectionString);
            this.Controls.Add(tbDescription);
            this.Controls.Add(btnOK);
            this.Controls.Add(btnCancel);
            this.AcceptButton = btnOK;
            this.CancelButton = btnCancel;
        }

        public EditorType EditorType { get; set; }

        public DataSourceOptionsCtrl OwnerCtrl { get; set; }

        /// <summary>
        /// The data source being edited; null for a new one. Setting it fills the fields.
        /// </summary>
        public StudioDataSource CurrentDataSource
        {
            get { return _currentDataSource; }
            set
            {
                _currentDataSource = value;
                tbName.Text = value == null ? string.Empty : value.Name;
                cbProvider.Text = value == null ? string.Empty : value.ProviderName;
                tbConnectionString.Text = value == null ? string.Empty : value.ConnectionString;
                tbDescription.Text = value == null ? string.Empty : value.Description;
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            string name = tbName.Text.Trim();
            if (string.IsNullOrEmpty(name))
            {
                MessageBox.Show(this, "数据源名称不能为空", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if (OwnerCtrl != null && OwnerCtrl.StudioDataSources != null
                && OwnerCtrl.StudioDataSources.Any(ds => ds != _currentDataSource && string.Equals(ds.Name, name, StringComparison.OrdinalIgnoreCase)))
            {
                MessageBox.Show(this, string.Format("数据源 [{0}] 已存在", name), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            StudioDataSource dataSource = new StudioDataSource
            {
                Name = name,
                ProviderName = cbProvider.Text.Trim(),
                ConnectionString = tbConnectionString.Text.Trim(),
                Description = tbDescription.Text,
                // An edited source keeps its default flag; a new one becomes the default only
                // when it is the first.
                IsDefault = this.EditorType == EditorType.Edit
                    ? (_currentDataSource != null && _currentDataSource.IsDefault)
                    : (OwnerCtrl == null || OwnerCtrl.StudioDataSources == null || OwnerCtrl.StudioDataSources.Count == 0)
            };

            if (OwnerCtrl != null)
            {
                if (this.EditorType == EditorType.New)
                {
                    OwnerCtrl.AddNew(dataSource);
                }
                else
                {
                    OwnerCtrl.Update(dataSource);
                }
            }
            this.DialogResult = DialogResult.OK;
        }
    }
}
