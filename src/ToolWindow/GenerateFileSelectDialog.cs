/*
 * Shows a list of file paths for the user to pick one from, narrowed by a filter box. The
 * constructor turns each non-empty path into a MetadataTypeMapping and keeps them all in _list.
 * InitObjects rebuilds the list view from _list once the filter text settles, because typing
 * restarts a 500 ms timer. Choosing a row with OK or a double-click copies its full path into
 * Result. Column clicks re-sort the rows through the ListViewColumnSorter that OnLoad installs.
 */
#region using

using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using VALRELIO.Studio.Controls.Common;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Shell;
using VALRELIO.Studio.VSExtension.Designer;
using VALRELIO.Studio.VSExtension.Designer.Controls;
using VALRELIO.Studio.Editor.Utils;

#endregion

namespace VALRELIO.Studio.VSExtension.Designer.ToolWindow
{
    /// <summary>
    /// Summary description for GenerateFileSelectDialog.
    /// </summary>
    public partial class GenerateFileSelectDialog : StudioForm
    {
        #region 类变量定义
        const string CS_FILETYPE = "Visual C# Source File";
        const string JS_FILETYPE = "JScript Sctipt 文件";
        const string ASP_FILETYPE = "ASP.NET Server Page";
        const string RESX_FILETYPE = ".Net Managed Resources File";
        const string CSS_FILETYPE = "层叠样式表文档";

        private string[] _targetFileNames;
        /// <summary>
        /// Holds one row's data per input path; only Name, FileTypeName, FileType and FileName feed
        /// the list view, and the other fields get a fixed placeholder text.
        /// </summary>
        private struct MetadataTypeMapping
        {
            internal string Name;
            internal string FileName;
            internal string FileTypeName;
            internal TargetNodeImageType FileType;
            internal string NameSpace;
            internal string SysVersion;
            internal string AssemblyName;
            internal string AssemblyFile;
        }
        private List<MetadataTypeMapping> _list;
        /// <summary>
        /// The timer stays stopped until the filter text changes, and each tick rebuilds the list
        /// once and then stops.
        /// </summary>
        private Timer _timer;
        #endregion

        public GenerateFileSelectDialog(string[] targetFileNames)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            _timer = new Timer();
            _timer.Interval = 500;
            _timer.Enabled = false;
            _timer.Tick += new EventHandler(_timer_Tick);

            _list = new List<MetadataTypeMapping>();

            // Null or empty entries are skipped; any other path whose extension is not a
            // TargetNodeImageType name makes Enum.Parse throw, and the constructor fails.
            Array.ForEach(targetFileNames, (fileName) =>
                {
                    if (!string.IsNullOrEmpty(fileName))
                    {
                        _list.Add(MetadataToTypeMapping(fileName));
                    }
                });

            this.InitObjects();

            _targetFileNames = targetFileNames;
        }

        #region 属性

        /// <summary>
        /// Holds the full path of the chosen row, read from the row's Tag; it stays null if the
        /// dialog closes without a selection.
        /// </summary>
        public string Result
        {
            get;
            set;
        }

        #endregion

        #region private method
        /// <summary>
        /// Converts the provided file name into a more useable form for storage
        /// and the like.
        /// </summary>
        /// <param name="fileName">File name to convert.</param>
        /// <returns>MetadataTypeMapping created from provided file name.</returns>
        private MetadataTypeMapping MetadataToTypeMapping(string fileName)
        {
            // For example, a path ending in a separator and then "Site.aspx" gives the name
            // "Site.aspx", and its extension, upper-cased to "ASPX", parses to
            // TargetNodeImageType.ASPX; with no separator, pos is -1 and the whole string becomes
            // the name.
            int pos = fileName.LastIndexOf(Path.DirectorySeparatorChar);
            string name = fileName.Substring(pos + 1);
            TargetNodeImageType type = (TargetNodeImageType)Enum.Parse(typeof(TargetNodeImageType),
                fileName.Substring(fileName.LastIndexOf('.') + 1).ToUpper());
            return new MetadataTypeMapping()
            {
                Name = name,
                FileTypeName = GetFileTypeInfo(type),
                FileType = type,
                FileName = fileName,
                NameSpace = "未知",
                AssemblyFile = "未知",
                AssemblyName = "未知",
                SysVersion = "未知",
            };
        }

        /// <summary>
        /// 根据文件类型返回文件类型的英文名称
        /// </summary>
        /// <param name="targetNodeImageType"></param>
        /// <returns></returns>
        private string GetFileTypeInfo(TargetNodeImageType targetNodeImageType)
        {
            // Any value the switch does not list falls through to this empty string.
            string fileTypeName = "";
            switch (targetNodeImageType)
            { 
                case  TargetNodeImageType.CS:
                    fileTypeName = CS_FILETYPE;
                    break;
                case TargetNodeImageType.ASPX:
                    fileTypeName = ASP_FILETYPE;
                    break;
                case TargetNodeImageType.CSS:
                    fileTypeName = CSS_FILETYPE;
                    break;
                case TargetNodeImageType.JS:
                    fileTypeName = JS_FILETYPE;
                    break;
                case TargetNodeImageType.RESX:
                    fileTypeName = RESX_FILETYPE;
                    break;
            }

            return fileTypeName;
        }

        /// <summary>
        /// Initializes the object list.
        /// </summary>
        private void InitObjects()
        {
            this.lblWarn.Visible = false;

            // BeginUpdate and EndUpdate suppress repainting while rows are cleared and re-added,
            // and the finally block runs EndUpdate even if adding a row throws.
            this.lvObjects.BeginUpdate();
            try
            {
                this.lvObjects.Items.Clear();
                foreach (MetadataTypeMapping item in _list)
                {
                    var name = item.Name;

                    // Only the file name is matched against the trimmed filter text, not the
                    // directory.
                    if (EditorUtils.IsMatch(name, this.tbFilter.Text.Trim(), true))
                    {
                        ListViewItem.ListViewSubItem[] subItems =
                            new ListViewItem.ListViewSubItem[] {
                            new ListViewItem.ListViewSubItem() { Text = item.Name },
                            new ListViewItem.ListViewSubItem() { Text = item.FileTypeName },
                        };

                        // The image key is the enum name, which matches the keys RESX, ASPX, CSS,
                        // JS and CS set on imageList1; the Tag keeps the full path.
                        ListViewItem newItem = new ListViewItem(subItems,
                            item.FileType.ToString()) { Tag = item.FileName };
                        this.lvObjects.Items.Add(newItem);
                    }

                    // This caps the view at 200 rows: once the 200th match is added, the loop
                    // stops and the warning shows, even if later entries would also match.
                    if (this.lvObjects.Items.Count == 200)
                    {
                        this.lblWarn.Visible = true;
                        break;
                    }
                }
            }
            finally
            {
                this.lvObjects.EndUpdate();
            }
            // Preselecting the first row lets Enter accept it through the AcceptButton, and
            // SetButtonState disables OK when nothing matched.
            if (this.lvObjects.Items.Count > 0)
            {
                this.lvObjects.Items[0].Selected = true;
            }

            this.SetButtonState();
        }

        private void SetButtonState()
        {
            this.btnOK.Enabled = this.lvObjects.SelectedItems.Count > 0;
        }
        #endregion

        #region 事件处理函数地方
        /// <summary>
        /// The rebuild runs on the UI thread, because a Windows Forms timer raises Tick there;
        /// stopping afterwards makes each burst of typing cause only one rebuild.
        /// </summary>
        private void _timer_Tick(object sender, EventArgs e)
        {
            this.InitObjects();
            _timer.Stop();
        }

        private void lvObjects_DoubleClick(object sender, EventArgs e)
        {
            // Setting DialogResult closes the modal dialog with OK, so Result is assigned first.
            if (this.lvObjects.SelectedItems.Count > 0)
            {
                this.Result = this.lvObjects.SelectedItems[0].Tag as string;
                this.DialogResult = DialogResult.OK;
            }
        }

        private void lvObjects_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.SetButtonState();
        }

        private void tbFilter_TextChanged(object sender, EventArgs e)
        {
            // Stopping and then starting the timer resets the 500 ms countdown; for example, four
            // keystrokes typed 200 ms apart cause one rebuild, 500 ms after the last one.
            _timer.Stop();
            _timer.Start();
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (this.lvObjects.SelectedItems.Count > 0)
            {
                this.Result = this.lvObjects.SelectedItems[0].Tag as string;
            }
        }
        #endregion

        ListViewColumnSorter lvwColumnSorter;

        private void lvObjects_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // The sorter starts on column 0 with order None, so the first click on column 0 sets
            // it to Ascending and a second click flips it to Descending; clicking column 1 instead
            // switches the column and resets the order to Ascending.
            if (e.Column == lvwColumnSorter.SortColumn)
            {
                if (lvwColumnSorter.Order == SortOrder.Ascending)
                {
                    lvwColumnSorter.Order = SortOrder.Descending;
                }
                else
                {
                    lvwColumnSorter.Order = SortOrder.Ascending;
                }
            }
            else
            {
                lvwColumnSorter.SortColumn = e.Column;
                lvwColumnSorter.Order = SortOrder.Ascending;
            }

            this.lvObjects.Sort();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // From here on, lvObjects.Sort() orders the rows through this comparer, using its
            // SortColumn and Order.
            this.lvwColumnSorter = new ListViewColumnSorter();
            this.lvObjects.ListViewItemSorter = lvwColumnSorter;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            if (this._timer != null)
            {
                this._timer.Stop();
                this._timer.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
