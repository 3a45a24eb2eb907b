using System;
using System.Drawing;
using System.Windows.Forms;
using VALRELIO.Studio.Metadata.Engine;

namespace VALRELIO.Studio.VSExtension.Designer.ToolWindow
{
    /// <summary>
    /// Asks for the full name (namespace + name) of the entity made from a table. It starts from
    /// the table's full name and refuses an empty name, a name without a namespace, and a name
    /// the engine already holds.
    /// </summary>
    internal class SetFullNameDialog : Form
    {
        private readonly IMetadataDesigntimeEngine _engine;
        private readonly TextBox tbFullName;
        private readonly Button btnOK;
        private readonly Button btnCancel;

        public SetFullNameDialog(IMetadataDesigntimeEngine engine)
        {
            _engine = engine;

            this.Text = "设置实体全名";
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterParent;
            this.MinimizeBox = false;
            this.MaximizeBox = false;
            this.ShowInTaskbar = false;
            this.ClientSize = new Size(420, 100);

            var lblFullName = new Label { Text = "实体全名:", Location = new Point(12, 18), AutoSize = true };
            tbFullName = new TextBox { Name = "tbFullName", Location = new Point(90, 15), Width = 318 };
            btnOK = new Button { Name = "btnOK", Text = "确定", Location = new Point(252, 60), Size = new Size(75, 23) };
            btnCancel = new Button { Name = "btnCancel", Text = "取消", Location = new Point(333, 60), Size = new Size(75, 23), DialogResult = DialogResult.Cancel };
            btnOK.Click += btnOK_Click;

            this.Controls.Add(lblFullName);
            this.Controls.Add(tbFullName);
            this.Controls.Add(btnOK);
            this.Controls.Add(btnCancel);
            this.AcceptButton = btnOK;
            this.CancelButton = btnCancel;
        }

        /// <summary>
        /// The table's full name, shown as the starting value.
        /// </summary>
        public string InitTableFullName
        {
            get { return tbFullName.Text; }
            set { tbFullName.Text = value; }
        }

        /// <summary>
        /// The full name entered, trimmed of spaces and dots at either end.
        /// </summary>
        public string FullName
        {
            get { return tbFullName.Text.Trim().Trim('.'); }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            string fullName = this.FullName;
            if (string.IsNullOrEmpty(fullName) || fullName.IndexOf('.') < 0)
            {
                MessageBox.Show(this, "请输入包含命名空间的全名，例如：Namespace.Name", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if (_engine != null && _engine.TryGetObject(fullName) != null)
            {
                MessageBox.Show(this, string.Format("元数据 [{0}] 已存在", fullName), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            this.DialogResult = DialogResult.OK;
        }
    }
}
