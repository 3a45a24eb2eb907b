namespace VALRELIO.Studio.VSExtension.Designer.Options
{
    partial class DataSourceOptionsCtrl
    {
        /// <summary> 
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 组件设计器生成的代码

        /// <summary> 
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            this.btnDelete = new System.Windows.Forms.Button();
            this.btnEditor = new System.Windows.Forms.Button();
            this.gbMain = new System.Windows.Forms.GroupBox();
            this.gbDesc = new System.Windows.Forms.GroupBox();
            this.lblDescription = new System.Windows.Forms.Label();
            this.lblTitle = new System.Windows.Forms.Label();
            this.gvDataSource = new System.Windows.Forms.DataGridView();
            this.colName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colProvider = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colProperty = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.btnAdd = new System.Windows.Forms.Button();
            this.btnSetDefault = new System.Windows.Forms.Button();
            this.gbMain.SuspendLayout();
            this.gbDesc.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gvDataSource)).BeginInit();
            this.SuspendLayout();
            // 
            // btnDelete
            // 
            this.btnDelete.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnDelete.Enabled = false;
            this.btnDelete.Location = new System.Drawing.Point(410, 113);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(63, 20);
            this.btnDelete.TabIndex = 0;
            this.btnDelete.Text = "删除";
            this.btnDelete.UseVisualStyleBackColor = true;
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // btnEditor
            // 
            this.btnEditor.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnEditor.Enabled = false;
            this.btnEditor.Location = new System.Drawing.Point(410, 61);
            this.btnEditor.Name = "btnEditor";
            this.btnEditor.Size = new System.Drawing.Size(63, 20);
            this.btnEditor.TabIndex = 0;
            this.btnEditor.Text = "配置...";
            this.btnEditor.UseVisualStyleBackColor = true;
            this.btnEditor.Click += new System.EventHandler(this.btnEditor_Click);
            // 
            // gbMain
            // 
            this.gbMain.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gbMain.Controls.Add(this.gbDesc);
            this.gbMain.Controls.Add(this.lblTitle);
            this.gbMain.Controls.Add(this.gvDataSource);
            this.gbMain.Controls.Add(this.btnAdd);
            this.gbMain.Controls.Add(this.btnDelete);
            this.gbMain.Controls.Add(this.btnEditor);
            this.gbMain.Controls.Add(this.btnSetDefault);
            this.gbMain.Location = new System.Drawing.Point(3, 3);
            this.gbMain.Name = "gbMain";
            this.gbMain.Size = new System.Drawing.Size(479, 248);
            this.gbMain.TabIndex = 0;
            this.gbMain.TabStop = false;
            this.gbMain.Text = "数据源配置";
            // 
            // gbDesc
            // 
            this.gbDesc.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gbDesc.Controls.Add(this.lblDescription);
            this.gbDesc.Location = new System.Drawing.Point(6, 192);
            this.gbDesc.Name = "gbDesc";
            this.gbDesc.Size = new System.Drawing.Size(467, 50);
            this.gbDesc.TabIndex = 3;
            this.gbDesc.TabStop = false;
            // 
            // lblDescription
            // 
            this.lblDescription.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblDescription.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.lblDescription.Location = new System.Drawing.Point(6, 17);
            this.lblDescription.Name = "lblDescription";
            this.lblDescription.Size = new System.Drawing.Size(455, 29);
            this.lblDescription.TabIndex = 0;
            // 
            // lblTitle
            // 
            this.lblTitle.AutoSize = true;
            this.lblTitle.Location = new System.Drawing.Point(6, 20);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(71, 12);
            this.lblTitle.TabIndex = 2;
            this.lblTitle.Text = "用户数据源:";
            // 
            // gvDataSource
            // 
            this.gvDataSource.AllowUserToAddRows = false;
            this.gvDataSource.AllowUserToDeleteRows = false;
            this.gvDataSource.AllowUserToOrderColumns = true;
            this.gvDataSource.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gvDataSource.BackgroundColor = System.Drawing.SystemColors.Window;
            this.gvDataSource.ClipboardCopyMode = System.Windows.Forms.DataGridViewClipboardCopyMode.EnableWithoutHeaderText;
            this.gvDataSource.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
            this.gvDataSource.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gvDataSource.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colName,
            this.colProvider,
            this.colProperty});
            this.gvDataSource.Location = new System.Drawing.Point(8, 35);
            this.gvDataSource.MultiSelect = false;
            this.gvDataSource.Name = "gvDataSource";
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.gvDataSource.RowHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.gvDataSource.RowHeadersVisible = false;
            this.gvDataSource.RowTemplate.Height = 23;
            this.gvDataSource.RowTemplate.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.gvDataSource.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.gvDataSource.Size = new System.Drawing.Size(396, 151);
            this.gvDataSource.TabIndex = 1;
            this.gvDataSource.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.gvDataSource_CellClick);
            this.gvDataSource.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.gvDataSource_CellDoubleClick);
            this.gvDataSource.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.gvDataSource_CellFormatting);
            // 
            // colName
            // 
            this.colName.DataPropertyName = "Name";
            this.colName.HeaderText = "名称";
            this.colName.Name = "colName";
            this.colName.ReadOnly = true;
            this.colName.Width = 120;
            // 
            // colProvider
            // 
            this.colProvider.DataPropertyName = "ProviderName";
            this.colProvider.HeaderText = "Provider";
            this.colProvider.Name = "colProvider";
            this.colProvider.ReadOnly = true;
            this.colProvider.Width = 120;
            // 
            // colProperty
            // 
            this.colProperty.DataPropertyName = "IsDefault";
            this.colProperty.HeaderText = "默认数据源";
            this.colProperty.Name = "colProperty";
            this.colProperty.ReadOnly = true;
            this.colProperty.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.colProperty.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            // 
            // btnAdd
            // 
            this.btnAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnAdd.Location = new System.Drawing.Point(410, 35);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(63, 20);
            this.btnAdd.TabIndex = 0;
            this.btnAdd.Text = "添加...";
            this.btnAdd.UseVisualStyleBackColor = true;
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // btnSetDefault
            // 
            this.btnSetDefault.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSetDefault.Enabled = false;
            this.btnSetDefault.Location = new System.Drawing.Point(410, 87);
            this.btnSetDefault.Name = "btnSetDefault";
            this.btnSetDefault.Size = new System.Drawing.Size(65, 20);
            this.btnSetDefault.TabIndex = 0;
            this.btnSetDefault.Text = "设为默认";
            this.btnSetDefault.UseVisualStyleBackColor = true;
            this.btnSetDefault.Click += new System.EventHandler(this.btnSetDefault_Click);
            // 
            // DataSourceOptionsCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.gbMain);
            this.Name = "DataSourceOptionsCtrl";
            this.Size = new System.Drawing.Size(485, 254);
            this.gbMain.ResumeLayout(false);
            this.gbMain.PerformLayout();
            this.gbDesc.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gvDataSource)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button btnEditor;
        private System.Windows.Forms.Button btnDelete;
        private System.Windows.Forms.GroupBox gbMain;
        private System.Windows.Forms.Button btnAdd;
        private System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.DataGridView gvDataSource;
        private System.Windows.Forms.GroupBox gbDesc;
        private System.Windows.Forms.Label lblDescription;
        private System.Windows.Forms.Button btnSetDefault;
        private System.Windows.Forms.DataGridViewTextBoxColumn colName;
        private System.Windows.Forms.DataGridViewTextBoxColumn colProvider;
        private System.Windows.Forms.DataGridViewCheckBoxColumn colProperty;
    }
}
