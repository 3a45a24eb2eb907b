namespace VALRELIO.Studio.VSExtension.Designer.ToolWindow
{
    partial class PackagesMultilanguageDialog
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.lblFolderName = new System.Windows.Forms.Label();
            this.txtFolderName = new System.Windows.Forms.TextBox();
            this.lblMultiLanguage = new System.Windows.Forms.Label();
            this.multiLanguageEditorCtrl1 = new VALRELIO.Studio.Controls.Common.MultiLanguageEditorCtrl();
            this.panel1 = new System.Windows.Forms.Panel();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.lblTipInfo = new System.Windows.Forms.Label();
            this.tableLayoutPanel1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 80F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Controls.Add(this.lblFolderName, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.txtFolderName, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.lblMultiLanguage, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.multiLanguageEditorCtrl1, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.panel1, 1, 4);
            this.tableLayoutPanel1.Controls.Add(this.lblTipInfo, 0, 3);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 5;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 15F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 28F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 28F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(397, 133);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // lblFolderName
            // 
            this.lblFolderName.AutoSize = true;
            this.lblFolderName.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblFolderName.Location = new System.Drawing.Point(3, 15);
            this.lblFolderName.Name = "lblFolderName";
            this.lblFolderName.Size = new System.Drawing.Size(74, 28);
            this.lblFolderName.TabIndex = 0;
            this.lblFolderName.Text = "包名称:";
            this.lblFolderName.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // txtFolderName
            // 
            this.txtFolderName.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtFolderName.Location = new System.Drawing.Point(83, 18);
            this.txtFolderName.Name = "txtFolderName";
            this.txtFolderName.ImeMode = System.Windows.Forms.ImeMode.Off;
            this.txtFolderName.Size = new System.Drawing.Size(291, 21);
            this.txtFolderName.TabIndex = 1;
            // 
            // lblMultiLanguage
            // 
            this.lblMultiLanguage.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblMultiLanguage.AutoSize = true;
            this.lblMultiLanguage.Location = new System.Drawing.Point(16, 51);
            this.lblMultiLanguage.Name = "lblMultiLanguage";
            this.lblMultiLanguage.Size = new System.Drawing.Size(47, 12);
            this.lblMultiLanguage.TabIndex = 2;
            this.lblMultiLanguage.Text = "别  名:";
            this.lblMultiLanguage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // multiLanguageEditorCtrl1
            // 
            this.multiLanguageEditorCtrl1.BindingField = null;
            this.multiLanguageEditorCtrl1.Context = null;
            this.multiLanguageEditorCtrl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.multiLanguageEditorCtrl1.ImeMode = System.Windows.Forms.ImeMode.Hangul;
            this.multiLanguageEditorCtrl1.IsReadOnlyMode = false;
            this.multiLanguageEditorCtrl1.Location = new System.Drawing.Point(80, 43);
            this.multiLanguageEditorCtrl1.Margin = new System.Windows.Forms.Padding(0);
            this.multiLanguageEditorCtrl1.MultiLine = false;
            this.multiLanguageEditorCtrl1.Name = "multiLanguageEditorCtrl1";
            this.multiLanguageEditorCtrl1.Size = new System.Drawing.Size(297, 28);
            this.multiLanguageEditorCtrl1.TabIndex = 3;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.btnOk);
            this.panel1.Controls.Add(this.btnCancel);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(80, 93);
            this.panel1.Margin = new System.Windows.Forms.Padding(0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(297, 40);
            this.panel1.TabIndex = 6;
            // 
            // btnOk
            // 
            this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Location = new System.Drawing.Point(121, 4);
            this.btnOk.Margin = new System.Windows.Forms.Padding(3, 3, 20, 3);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 24);
            this.btnOk.TabIndex = 5;
            this.btnOk.Text = "确定";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(222, 4);
            this.btnCancel.Margin = new System.Windows.Forms.Padding(3, 3, 32, 3);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 24);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "取消";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // lblTipInfo
            // 
            this.lblTipInfo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblTipInfo.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.lblTipInfo, 2);
            this.lblTipInfo.ForeColor = System.Drawing.Color.Red;
            this.lblTipInfo.Location = new System.Drawing.Point(18, 81);
            this.lblTipInfo.Margin = new System.Windows.Forms.Padding(18, 0, 3, 0);
            this.lblTipInfo.Name = "lblTipInfo";
            this.lblTipInfo.Size = new System.Drawing.Size(53, 12);
            this.lblTipInfo.TabIndex = 7;
            this.lblTipInfo.Text = "提示信息";
            this.lblTipInfo.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // PackagesMultilanguageDialog
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(397, 133);
            this.Controls.Add(this.tableLayoutPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PackagesMultilanguageDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "包名称输入框";
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Label lblFolderName;
        private System.Windows.Forms.Label lblMultiLanguage;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.TextBox txtFolderName;
        private VALRELIO.Studio.Controls.Common.MultiLanguageEditorCtrl multiLanguageEditorCtrl1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label lblTipInfo;
    }
}
