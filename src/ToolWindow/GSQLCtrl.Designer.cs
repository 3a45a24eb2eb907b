namespace VALRELIO.Studio.VSExtension.Designer.ToolWindow
{
    partial class GSQLCtrl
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

        #region Component Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GSQLCtrl));
            this.tbMain = new System.Windows.Forms.ToolStrip();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.cbConnections = new System.Windows.Forms.ToolStripComboBox();
            this.tsbRefresh = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnExec = new System.Windows.Forms.ToolStripButton();
            this.toolStripBtnParameter = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbOpen = new System.Windows.Forms.ToolStripButton();
            this.tsbSave = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbShowResult = new System.Windows.Forms.ToolStripButton();
            this.gsqlQueryCtrl1 = new VALRELIO.Studio.Controls.GSQL.GSQLQueryCtrl();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.tbMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // tbMain
            // 
            this.tbMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabel1,
            this.cbConnections,
            this.tsbRefresh,
            this.toolStripSeparator1,
            this.btnExec,
            this.toolStripBtnParameter,
            this.toolStripSeparator2,
            this.tsbOpen,
            this.tsbSave,
            this.toolStripSeparator3,
            this.tsbShowResult});
            this.tbMain.Location = new System.Drawing.Point(0, 0);
            this.tbMain.Name = "tbMain";
            this.tbMain.Size = new System.Drawing.Size(735, 25);
            this.tbMain.TabIndex = 1;
            this.tbMain.Text = "toolStrip1";
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Size = new System.Drawing.Size(68, 22);
            this.toolStripLabel1.Text = "选择连接：";
            // 
            // cbConnections
            // 
            this.cbConnections.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbConnections.Name = "cbConnections";
            this.cbConnections.Size = new System.Drawing.Size(200, 25);
            this.cbConnections.SelectedIndexChanged += new System.EventHandler(this.cbConnections_SelectedIndexChanged);
            // 
            // tsbRefresh
            // 
            this.tsbRefresh.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbRefresh.Image = ((System.Drawing.Image)(resources.GetObject("tsbRefresh.Image")));
            this.tsbRefresh.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbRefresh.Name = "tsbRefresh";
            this.tsbRefresh.Size = new System.Drawing.Size(23, 22);
            this.tsbRefresh.Text = "刷新数据连接";
            this.tsbRefresh.Click += new System.EventHandler(this.tsbRefresh_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // btnExec
            // 
            this.btnExec.Image = ((System.Drawing.Image)(resources.GetObject("btnExec.Image")));
            this.btnExec.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.btnExec.Name = "btnExec";
            this.btnExec.Size = new System.Drawing.Size(77, 22);
            this.btnExec.Text = "执行 (F9)";
            this.btnExec.Click += new System.EventHandler(this.btnExec_Click);
            // 
            // toolStripBtnParameter
            // 
            this.toolStripBtnParameter.Image = ((System.Drawing.Image)(resources.GetObject("toolStripBtnParameter.Image")));
            this.toolStripBtnParameter.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripBtnParameter.Name = "toolStripBtnParameter";
            this.toolStripBtnParameter.Size = new System.Drawing.Size(91, 22);
            this.toolStripBtnParameter.Text = "设置参数(&P)";
            this.toolStripBtnParameter.Click += new System.EventHandler(this.toolStripBtnParameter_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // tsbOpen
            // 
            this.tsbOpen.Image = ((System.Drawing.Image)(resources.GetObject("tsbOpen.Image")));
            this.tsbOpen.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbOpen.Name = "tsbOpen";
            this.tsbOpen.Size = new System.Drawing.Size(52, 22);
            this.tsbOpen.Text = "打开";
            this.tsbOpen.Click += new System.EventHandler(this.tsbOpen_Click);
            // 
            // tsbSave
            // 
            this.tsbSave.Image = ((System.Drawing.Image)(resources.GetObject("tsbSave.Image")));
            this.tsbSave.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbSave.Name = "tsbSave";
            this.tsbSave.Size = new System.Drawing.Size(52, 22);
            this.tsbSave.Text = "保存";
            this.tsbSave.Click += new System.EventHandler(this.tsbSave_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
            // 
            // tsbShowResult
            // 
            this.tsbShowResult.Checked = true;
            this.tsbShowResult.CheckState = System.Windows.Forms.CheckState.Checked;
            this.tsbShowResult.Image = ((System.Drawing.Image)(resources.GetObject("tsbShowResult.Image")));
            this.tsbShowResult.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbShowResult.Name = "tsbShowResult";
            this.tsbShowResult.Size = new System.Drawing.Size(100, 22);
            this.tsbShowResult.Text = "显示结果窗口";
            this.tsbShowResult.Click += new System.EventHandler(this.tsbShowResult_Click);
            // 
            // gsqlQueryCtrl1
            // 
            this.gsqlQueryCtrl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gsqlQueryCtrl1.ExecutionKey = System.Windows.Input.Key.F9;
            this.gsqlQueryCtrl1.ImeMode = System.Windows.Forms.ImeMode.Hangul;
            this.gsqlQueryCtrl1.Location = new System.Drawing.Point(0, 25);
            this.gsqlQueryCtrl1.Name = "gsqlQueryCtrl1";
            this.gsqlQueryCtrl1.ShowResultWindow = true;
            this.gsqlQueryCtrl1.Size = new System.Drawing.Size(735, 434);
            this.gsqlQueryCtrl1.SqlText = "";
            this.gsqlQueryCtrl1.TabIndex = 2;
            // 
            // saveFileDialog1
            // 
            this.saveFileDialog1.DefaultExt = "gsql";
            this.saveFileDialog1.Filter = "GSQL文件(*.gsql)|*.gsql|所有文件(*.*)|*.*";
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.DefaultExt = "gsql";
            this.openFileDialog1.Filter = "GSQL文件(*.gsql)|*.gsql|所有文件(*.*)|*.*";
            // 
            // GSQLCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.gsqlQueryCtrl1);
            this.Controls.Add(this.tbMain);
            this.Name = "GSQLCtrl";
            this.Size = new System.Drawing.Size(735, 459);
            this.tbMain.ResumeLayout(false);
            this.tbMain.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.ToolStrip tbMain;
        private System.Windows.Forms.ToolStripLabel toolStripLabel1;
        private System.Windows.Forms.ToolStripComboBox cbConnections;
        private System.Windows.Forms.ToolStripButton btnExec;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton tsbSave;
        private VALRELIO.Studio.Controls.GSQL.GSQLQueryCtrl gsqlQueryCtrl1;
        private System.Windows.Forms.ToolStripButton tsbRefresh;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.ToolStripButton tsbOpen;
        private System.Windows.Forms.ToolStripButton toolStripBtnParameter;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripButton tsbShowResult;
    }
}
