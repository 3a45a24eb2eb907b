namespace VALRELIO.Studio.VSExtension.Designer.Options
{
    partial class GeneralOptionsCtrl
    {
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tbLibPath = new System.Windows.Forms.TextBox();
            this.btnLibPath = new System.Windows.Forms.Button();
            this.tbUnitHeader = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.rbNameAndAlias = new System.Windows.Forms.RadioButton();
            this.rbAlias = new System.Windows.Forms.RadioButton();
            this.rbName = new System.Windows.Forms.RadioButton();
            this.tbCurrentCulture = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.tbSupportCulture = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
            this.groupBox2 = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.label2 = new System.Windows.Forms.Label();
            this.tbAdvanceCommand = new System.Windows.Forms.TextBox();
            this.pnlSysResource = new System.Windows.Forms.Panel();
            this.label6 = new System.Windows.Forms.Label();
            this.txtSysRes = new System.Windows.Forms.TextBox();
            this.btnSysRes = new System.Windows.Forms.Button();
            this.pnlUserResource = new System.Windows.Forms.Panel();
            this.label7 = new System.Windows.Forms.Label();
            this.txtUserRes = new System.Windows.Forms.TextBox();
            this.btnUserRes = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            this.groupBox2.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.pnlSysResource.SuspendLayout();
            this.pnlUserResource.SuspendLayout();
            this.SuspendLayout();
            // 
            // tbLibPath
            // 
            this.tbLibPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.errorProvider1.SetIconPadding(this.tbLibPath, 1);
            this.tbLibPath.Location = new System.Drawing.Point(6, 20);
            this.tbLibPath.Name = "tbLibPath";
            this.tbLibPath.Size = new System.Drawing.Size(361, 21);
            this.tbLibPath.TabIndex = 1;
            this.tbLibPath.TextChanged += new System.EventHandler(this.tbPath_TextChanged);
            this.tbLibPath.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tbLibPath_KeyDown);
            // 
            // btnLibPath
            // 
            this.btnLibPath.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnLibPath.Location = new System.Drawing.Point(382, 18);
            this.btnLibPath.Name = "btnLibPath";
            this.btnLibPath.Size = new System.Drawing.Size(22, 23);
            this.btnLibPath.TabIndex = 2;
            this.btnLibPath.Text = "…";
            this.btnLibPath.UseVisualStyleBackColor = true;
            this.btnLibPath.Click += new System.EventHandler(this.btnLibPath_Click);
            // 
            // tbUnitHeader
            // 
            this.tbUnitHeader.AcceptsReturn = true;
            this.tbUnitHeader.AcceptsTab = true;
            this.tbUnitHeader.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tbUnitHeader.Location = new System.Drawing.Point(0, 62);
            this.tbUnitHeader.Multiline = true;
            this.tbUnitHeader.Name = "tbUnitHeader";
            this.tbUnitHeader.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.tbUnitHeader.Size = new System.Drawing.Size(418, 122);
            this.tbUnitHeader.TabIndex = 8;
            this.tbUnitHeader.WordWrap = false;
            this.tbUnitHeader.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tbUnitHeader_KeyDown);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(3, 47);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(71, 12);
            this.label3.TabIndex = 7;
            this.label3.Text = "单元头文本:";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.rbNameAndAlias);
            this.groupBox1.Controls.Add(this.rbAlias);
            this.groupBox1.Controls.Add(this.rbName);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox1.Location = new System.Drawing.Point(0, 120);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(418, 36);
            this.groupBox1.TabIndex = 9;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "元数据显示";
            // 
            // rbNameAndAlias
            // 
            this.rbNameAndAlias.AutoSize = true;
            this.rbNameAndAlias.Location = new System.Drawing.Point(188, 18);
            this.rbNameAndAlias.Name = "rbNameAndAlias";
            this.rbNameAndAlias.Size = new System.Drawing.Size(83, 16);
            this.rbNameAndAlias.TabIndex = 2;
            this.rbNameAndAlias.TabStop = true;
            this.rbNameAndAlias.Text = "别名[名称]";
            this.rbNameAndAlias.UseVisualStyleBackColor = true;
            this.rbNameAndAlias.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
            // 
            // rbAlias
            // 
            this.rbAlias.AutoSize = true;
            this.rbAlias.Location = new System.Drawing.Point(107, 18);
            this.rbAlias.Name = "rbAlias";
            this.rbAlias.Size = new System.Drawing.Size(47, 16);
            this.rbAlias.TabIndex = 1;
            this.rbAlias.TabStop = true;
            this.rbAlias.Text = "别名";
            this.rbAlias.UseVisualStyleBackColor = true;
            this.rbAlias.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
            // 
            // rbName
            // 
            this.rbName.AutoSize = true;
            this.rbName.Checked = true;
            this.rbName.Location = new System.Drawing.Point(16, 19);
            this.rbName.Name = "rbName";
            this.rbName.Size = new System.Drawing.Size(47, 16);
            this.rbName.TabIndex = 0;
            this.rbName.TabStop = true;
            this.rbName.Text = "名称";
            this.rbName.UseVisualStyleBackColor = true;
            this.rbName.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
            // 
            // tbCurrentCulture
            // 
            this.tbCurrentCulture.Location = new System.Drawing.Point(5, 24);
            this.tbCurrentCulture.Name = "tbCurrentCulture";
            this.tbCurrentCulture.ReadOnly = true;
            this.tbCurrentCulture.Size = new System.Drawing.Size(118, 21);
            this.tbCurrentCulture.TabIndex = 11;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(3, 9);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(59, 12);
            this.label4.TabIndex = 10;
            this.label4.Text = "当前语言:";
            // 
            // tbSupportCulture
            // 
            this.tbSupportCulture.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbSupportCulture.Location = new System.Drawing.Point(150, 24);
            this.tbSupportCulture.Name = "tbSupportCulture";
            this.tbSupportCulture.ReadOnly = true;
            this.tbSupportCulture.Size = new System.Drawing.Size(270, 21);
            this.tbSupportCulture.TabIndex = 13;
            this.tbSupportCulture.MouseLeave += new System.EventHandler(this.tbSupportCulture_MouseLeave);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(148, 9);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(71, 12);
            this.label5.TabIndex = 12;
            this.label5.Text = "支持的语言:";
            // 
            // errorProvider1
            // 
            this.errorProvider1.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.errorProvider1.ContainerControl = this;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Controls.Add(this.tbLibPath);
            this.groupBox2.Controls.Add(this.btnLibPath);
            this.groupBox2.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox2.Location = new System.Drawing.Point(0, 0);
            this.groupBox2.Margin = new System.Windows.Forms.Padding(3, 0, 3, 0);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(418, 40);
            this.groupBox2.TabIndex = 14;
            this.groupBox2.Text = "系统程序集目录:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(4, 4);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(89, 12);
            this.label1.TabIndex = 3;
            this.label1.Text = "系统程序集目录";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.tbUnitHeader);
            this.panel1.Controls.Add(this.panel2);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 156);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(418, 184);
            this.panel1.TabIndex = 16;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.label5);
            this.panel2.Controls.Add(this.tbCurrentCulture);
            this.panel2.Controls.Add(this.tbSupportCulture);
            this.panel2.Controls.Add(this.label4);
            this.panel2.Controls.Add(this.label3);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(418, 62);
            this.panel2.TabIndex = 14;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(4, 412);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(59, 12);
            this.label2.TabIndex = 18;
            this.label2.Text = "高级指令:";
            // 
            // tbAdvanceCommand
            // 
            this.tbAdvanceCommand.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbAdvanceCommand.Location = new System.Drawing.Point(69, 409);
            this.tbAdvanceCommand.Name = "tbAdvanceCommand";
            this.tbAdvanceCommand.Size = new System.Drawing.Size(326, 21);
            this.tbAdvanceCommand.TabIndex = 17;
            // 
            // pnlSysResource
            // 
            this.pnlSysResource.Controls.Add(this.label6);
            this.pnlSysResource.Controls.Add(this.txtSysRes);
            this.pnlSysResource.Controls.Add(this.btnSysRes);
            this.pnlSysResource.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlSysResource.Location = new System.Drawing.Point(0, 40);
            this.pnlSysResource.Margin = new System.Windows.Forms.Padding(3, 0, 3, 0);
            this.pnlSysResource.Name = "pnlSysResource";
            this.pnlSysResource.Size = new System.Drawing.Size(418, 40);
            this.pnlSysResource.TabIndex = 19;
            this.pnlSysResource.Text = "系统程序集目录:";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(4, 4);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(77, 12);
            this.label6.TabIndex = 3;
            this.label6.Text = "系统资源目录";
            // 
            // txtSysRes
            // 
            this.txtSysRes.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.errorProvider1.SetIconPadding(this.txtSysRes, 1);
            this.txtSysRes.Location = new System.Drawing.Point(6, 20);
            this.txtSysRes.Name = "txtSysRes";
            this.txtSysRes.Size = new System.Drawing.Size(361, 21);
            this.txtSysRes.TabIndex = 1;
            this.txtSysRes.TextChanged += new System.EventHandler(this.tbPath_TextChanged);
            // 
            // btnSysRes
            // 
            this.btnSysRes.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSysRes.Location = new System.Drawing.Point(382, 18);
            this.btnSysRes.Name = "btnSysRes";
            this.btnSysRes.Size = new System.Drawing.Size(22, 23);
            this.btnSysRes.TabIndex = 2;
            this.btnSysRes.Text = "…";
            this.btnSysRes.UseVisualStyleBackColor = true;
            this.btnSysRes.Click += new System.EventHandler(this.btnSysRes_Click);
            // 
            // pnlUserResource
            // 
            this.pnlUserResource.Controls.Add(this.label7);
            this.pnlUserResource.Controls.Add(this.txtUserRes);
            this.pnlUserResource.Controls.Add(this.btnUserRes);
            this.pnlUserResource.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlUserResource.Location = new System.Drawing.Point(0, 80);
            this.pnlUserResource.Margin = new System.Windows.Forms.Padding(3, 0, 3, 0);
            this.pnlUserResource.Name = "pnlUserResource";
            this.pnlUserResource.Size = new System.Drawing.Size(418, 40);
            this.pnlUserResource.TabIndex = 20;
            this.pnlUserResource.Text = "系统程序集目录:";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(4, 4);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(77, 12);
            this.label7.TabIndex = 3;
            this.label7.Text = "用户资源目录";
            // 
            // txtUserRes
            // 
            this.txtUserRes.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.errorProvider1.SetIconPadding(this.txtUserRes, 1);
            this.txtUserRes.Location = new System.Drawing.Point(6, 20);
            this.txtUserRes.Name = "txtUserRes";
            this.txtUserRes.Size = new System.Drawing.Size(361, 21);
            this.txtUserRes.TabIndex = 1;
            this.txtUserRes.TextChanged += new System.EventHandler(this.tbPath_TextChanged);
            // 
            // btnUserRes
            // 
            this.btnUserRes.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnUserRes.Location = new System.Drawing.Point(382, 18);
            this.btnUserRes.Name = "btnUserRes";
            this.btnUserRes.Size = new System.Drawing.Size(22, 23);
            this.btnUserRes.TabIndex = 2;
            this.btnUserRes.Text = "…";
            this.btnUserRes.UseVisualStyleBackColor = true;
            this.btnUserRes.Click += new System.EventHandler(this.btnUserRes_Click);
            // 
            // GeneralOptionsCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.Controls.Add(this.label2);
            this.Controls.Add(this.tbAdvanceCommand);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.pnlUserResource);
            this.Controls.Add(this.pnlSysResource);
            this.Controls.Add(this.groupBox2);
            this.Name = "GeneralOptionsCtrl";
            this.Size = new System.Drawing.Size(418, 443);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.pnlSysResource.ResumeLayout(false);
            this.pnlSysResource.PerformLayout();
            this.pnlUserResource.ResumeLayout(false);
            this.pnlUserResource.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.TextBox tbLibPath;
        private System.Windows.Forms.Button btnLibPath;
        private System.Windows.Forms.TextBox tbUnitHeader;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton rbNameAndAlias;
        private System.Windows.Forms.RadioButton rbAlias;
        private System.Windows.Forms.RadioButton rbName;
        private System.Windows.Forms.TextBox tbCurrentCulture;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox tbSupportCulture;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.ErrorProvider errorProvider1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel groupBox2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox tbAdvanceCommand;
        private System.Windows.Forms.Panel pnlUserResource;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox txtUserRes;
        private System.Windows.Forms.Button btnUserRes;
        private System.Windows.Forms.Panel pnlSysResource;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox txtSysRes;
        private System.Windows.Forms.Button btnSysRes;
    }
}
