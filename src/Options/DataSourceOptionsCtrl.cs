/*
 * Edits a list of data sources for an options page. The Owner setter copies the owner's
 * StudioDataSources into a BindingList bound to the grid, and from then on every list change is
 * written back to the owner and persisted through SaveDataSources. The buttons and double-click
 * open a modal DataSourceEditorForm for a new or the selected entry, delete asks for confirmation
 * first, and set-default moves the IsDefault flag. Grid selection is mapped to the list by row
 * index, so grid order and list order are taken to match. SetButtonStateAndDesc is rerun after
 * each action to sync the buttons and the description label with the selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using VALRELIO.Studio.Common.Context;
using System.ComponentModel;

namespace VALRELIO.Studio.VSExtension.Designer.Options
{
    public partial class DataSourceOptionsCtrl : VALRELIO.Studio.Controls.Common.StudioModelEditorBaseCtrl
    {
        #region fields

        /// <summary>
        /// Working copy bound to the grid; it holds the same item references as the owner's list,
        /// so property edits on an item reach the owner's objects directly.
        /// </summary>
        private BindingList<StudioDataSource> _studioDataSources;
        private DataSourceOptions _owner;
        #endregion

        #region properties

        public BindingList<StudioDataSource> StudioDataSources
        {
            get { return this._studioDataSources; }
            set { this._studioDataSources = value; }
        }

        public DataSourceOptions Owner
        {
            get { return this._owner; }
            // Assigning a non-null owner rebuilds the list from it; null is stored without
            // touching the grid.
            set
            {
                this._owner = value;
                if (null != this._owner)
                {
                    this.InitDataSources();
                }
            }
        }

        public int CurrentSelectedIndex
        {
            // Returns -1 when no row is selected; MultiSelect is off, so at most one row counts.
            get
            {
                if (this.gvDataSource.SelectedRows.Count < 1)
                {
                    return (-1);
                }
                else
                {
                    return (this.gvDataSource.SelectedRows[0].Index);
                }
            }
        }

        public StudioDataSource CurrentSelected
        {
            get
            {
                if (this.gvDataSource.SelectedRows.Count < 1)
                {
                    return (null);
                }
                else
                {
                    // The row index is used directly as the list index, relying on the grid
                    // showing the list in its own order.
                    return (this._studioDataSources[this.gvDataSource.SelectedRows[0].Index]);
                }
            }
        }
        #endregion

        #region method
        public DataSourceOptionsCtrl()
            : base()
        {
            InitializeComponent();

            //不生成列
            this.gvDataSource.AutoGenerateColumns = false;
        }

        private void InitDataSources()
        {
            // Each call creates a fresh list, so handlers attached to an earlier list stay on that
            // discarded list.
            this._studioDataSources = new BindingList<StudioDataSource>();
            this._studioDataSources.AllowEdit = this._studioDataSources.AllowNew = this._studioDataSources.AllowRemove = true;

            foreach(var item in _owner.StudioDataSources)
            {
                this._studioDataSources.Add(item);
            }

            ReDataBinding();

            // Selects the first row so the buttons and description start with a selection whenever
            // the list is not empty.
            if (this._studioDataSources.Count > 0)
            {
                this.gvDataSource.Rows[0].Selected = true;
            }

            this.SetButtonStateAndDesc();

            // Handlers are attached only after the initial copy, so filling the list does not
            // trigger a save back to the owner.
            this._studioDataSources.AddingNew += DataSources_AddingNew;
            this._studioDataSources.ListChanged += DataSources_ListChanged;
        }

        private void ReDataBinding()
        {
            // Clearing DataSource before reassigning makes the grid drop its rows and rebuild them
            // from the list, so changed item properties such as IsDefault are shown.
            this.gvDataSource.DataSource = null;
            this.gvDataSource.DataSource = this._studioDataSources;
        }

        private void DataSources_AddingNew(object sender, AddingNewEventArgs e)
        {

        }

        /// <summary>
        /// Any add, removal or replacement in the bound list is persisted at once; there is no
        /// separate apply step.
        /// </summary>
        private void DataSources_ListChanged(object sender, ListChangedEventArgs e)
        {
            this.SaveDataSource();
        }

        private void SaveDataSource()
        {
            // Gives the owner a new list in the current grid order and then persists it; the
            // owner's previous list object is left unchanged.
            this._owner.StudioDataSources = new List<StudioDataSource>();
            foreach (var item in this._studioDataSources)
            {
                this._owner.StudioDataSources.Add(item);
            }
            this._owner.SaveDataSources();
        }
        #endregion

        #region event

        private void btnAdd_Click(object sender, EventArgs e)
        {
            this.OpenEditor(EditorType.New);
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            if (null == this.CurrentSelected)
            {
                return;
            }
            DialogResult rslt = MessageBox.Show("确定要删除 " + this.CurrentSelected.Name + " 数据源吗?", "数据源配置",
                MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            if (rslt == DialogResult.Yes)
            {
                // Index captured before removal; RemoveAt raises ListChanged, so the deletion is
                // saved before the selection is moved.
                int selIndex = this.CurrentSelectedIndex;
                this._studioDataSources.RemoveAt(this.CurrentSelectedIndex);

                int count = this._studioDataSources.Count;

                // Keeps the selection at the same position: with three items, deleting index 0
                // leaves count 2 and selects the new row 0, while deleting index 2 gives selIndex
                // == count and selects row 1. When the list becomes empty nothing is selected and
                // the buttons are disabled.
                if (0 < count)
                {
                    if (selIndex < count)
                    {
                        this.gvDataSource.Rows[selIndex].Selected = true;
                    }
                    else if (selIndex == count)
                    {
                        this.gvDataSource.Rows[selIndex - 1].Selected = true;
                    }
                }
                this.SetButtonStateAndDesc();
            }
        }

        private void btnEditor_Click(object sender, EventArgs e)
        {
            if (null == this.CurrentSelected)
            {
                return;
            }
            this.OpenEditor(EditorType.Edit);
        }

        /// <summary>
        /// 设置为默认数据源
        /// </summary>
        private void btnSetDefault_Click(object sender, EventArgs e)
        {
            if (null == this.CurrentSelected)
            {
                return;
            }

            // An entry that is already the default is left alone and nothing is saved.
            if (this.CurrentSelected.IsDefault)
            {
                return;
            }
            // Clears the previous default so that at most one entry carries IsDefault afterwards.
            var dataSource = this._studioDataSources.FirstOrDefault(c => c.IsDefault);
            if (null != dataSource)
            {
                dataSource.IsDefault = false;
            }
            this.CurrentSelected.IsDefault = true;
            this.ReDataBinding();

            // Saved explicitly because the flags are changed on the items themselves, not through
            // an add, remove or replace on the list.
            SaveDataSource();
        }

        private void gvDataSource_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // A cell click can change the selected row, so the buttons and description are
            // refreshed.
            this.SetButtonStateAndDesc();
        }

        private void gvDataSource_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            if (null == this.CurrentSelected)
            {
                return;
            }
            this.OpenEditor(EditorType.Edit);
        }

        private void gvDataSource_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
        }
        #endregion

        #region delegate

        private void OpenEditor(EditorType type)
        {
            // A new dialog is created per call; Edit passes the selected item and New passes null.
            DataSourceEditorForm dsWindow = new DataSourceEditorForm();
            
            dsWindow.StartPosition = FormStartPosition.CenterParent;
            dsWindow.EditorType = type;
            dsWindow.OwnerCtrl = this;

            switch (type)
            {
                case EditorType.New:
                    {
                        dsWindow.CurrentDataSource = null;
                        break;
                    }
                case EditorType.Edit:
                    {
                        dsWindow.CurrentDataSource = this.CurrentSelected;
                        break;
                    }
            }
            // Shown modally; buttons and description are refreshed afterwards because the list may
            // have changed while the dialog was open.
            dsWindow.ShowDialog();
            this.SetButtonStateAndDesc();
        }

        private void SetButtonStateAndDesc()
        {
            if (null != this.CurrentSelected)
            {
                this.lblDescription.Text = this.CurrentSelected.Description;
                this.btnSetDefault.Enabled =
                    this.btnDelete.Enabled =
                    this.btnEditor.Enabled = true;
            }
            else
            {
                this.btnSetDefault.Enabled =
                    this.btnDelete.Enabled =
                    this.btnEditor.Enabled = false;
                this.lblDescription.Text = "";
            }
        }
        #endregion

        /// <summary>
        /// Adding raises ListChanged and saves; the entry is appended, so its row is the last one,
        /// and that row is selected.
        /// </summary>
        public void AddNew(StudioDataSource newDataSource)
        {
            this._studioDataSources.Add(newDataSource);
            this.gvDataSource.Rows[this._studioDataSources.Count - 1].Selected = true;
        }

        /// <summary>
        /// Replacing the item raises ListChanged and saves; a row must be selected, since
        /// CurrentSelectedIndex is -1 otherwise.
        /// </summary>
        public void Update(StudioDataSource newDataSource)
        {
            this._studioDataSources[this.CurrentSelectedIndex] = newDataSource;
        }
    }
}
