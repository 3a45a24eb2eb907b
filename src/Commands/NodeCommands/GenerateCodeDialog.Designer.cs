namespace VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands
{
    partial class GenerateCodeDialog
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

        private void InitializeComponent()
        {
            this.cbGenerateBiz = new System.Windows.Forms.CheckBox();
            this.cbGenerateTest = new System.Windows.Forms.CheckBox();
            this.cbGenerateWebSite = new System.Windows.Forms.CheckBox();
            this.cbNeverPrompt = new System.Windows.Forms.CheckBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // cbGenerateBiz
            // 
            this.cbGenerateBiz.AutoSize = true;
            this.cbGenerateBiz.Checked = true;
            this.cbGenerateBiz.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbGenerateBiz.Enabled = false;
            this.cbGenerateBiz.Location = new System.Drawing.Point(12, 18);
            this.cbGenerateBiz.Name = "cbGenerateBiz";
            this.cbGenerateBiz.Size = new System.Drawing.Size(90, 16);
            this.cbGenerateBiz.TabIndex = 0;
            this.cbGenerateBiz.Text = "生成Biz项目";
            this.cbGenerateBiz.UseVisualStyleBackColor = true;
            // 
            // cbGenerateTest
            // 
            this.cbGenerateTest.AutoSize = true;
            this.cbGenerateTest.Location = new System.Drawing.Point(12, 50);
            this.cbGenerateTest.Name = "cbGenerateTest";
            this.cbGenerateTest.Size = new System.Drawing.Size(138, 16);
            this.cbGenerateTest.TabIndex = 1;
            this.cbGenerateTest.Text = "生成Console测试项目";
            this.cbGenerateTest.UseVisualStyleBackColor = true;
            // 
            // cbGenerateWebSite
            // 
            this.cbGenerateWebSite.AutoSize = true;
            this.cbGenerateWebSite.Location = new System.Drawing.Point(12, 82);
            this.cbGenerateWebSite.Name = "cbGenerateWebSite";
            this.cbGenerateWebSite.Size = new System.Drawing.Size(114, 16);
            this.cbGenerateWebSite.TabIndex = 2;
            this.cbGenerateWebSite.Text = "生成WebSite项目";
            this.cbGenerateWebSite.UseVisualStyleBackColor = true;
            // 
            // cbNeverPrompt
            // 
            this.cbNeverPrompt.AutoSize = true;
            this.cbNeverPrompt.Location = new System.Drawing.Point(12, 158);
            this.cbNeverPrompt.Name = "cbNeverPrompt";
            this.cbNeverPrompt.Size = new System.Drawing.Size(192, 16);
            this.cbNeverPrompt.TabIndex = 3;
            this.cbNeverPrompt.Text = "以此次选择为准，以后不再提示";
            this.cbNeverPrompt.UseVisualStyleBackColor = true;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(225, 154);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 4;
            this.btnOK.Text = "确定";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(324, 154);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 5;
            this.btnCancel.Text = "取消";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // GenerateCodeDialog
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(430, 196);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.cbNeverPrompt);
            this.Controls.Add(this.cbGenerateWebSite);
            this.Controls.Add(this.cbGenerateTest);
            this.Controls.Add(this.cbGenerateBiz);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "GenerateCodeDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "代码生成选项";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.CheckBox cbGenerateBiz;
        private System.Windows.Forms.CheckBox cbGenerateTest;
        private System.Windows.Forms.CheckBox cbGenerateWebSite;
        private System.Windows.Forms.CheckBox cbNeverPrompt;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
    }
}
