/*
 * A Visual Studio tool-window control that lets the user pick a Server Explorer data connection,
 * edit GSQL in the embedded query control, run it, and open or save the text as a file. The
 * constructor reads connections from the data explorer service and wires up the editor events.
 * Choosing a connection runs SwitchConnection, which sets _connection and _dialect; DoExecute and
 * the parameter button then use them. The open and save paths share _currentFile and IsDirty:
 * edits set IsDirty, DoOpen and DoSave clear it, and ConfirmSave asks before a changed file's text
 * is replaced.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using Microsoft.VisualStudio.Data.Services;
using VALRELIO.Runtime.GSql;
using VALRELIO.Runtime.GSql.Client.Translator;
using VALRELIO.Runtime.GSql.Dialect;
using VALRELIO.Studio.Common.Utils;
using DragEventHandler = System.Windows.DragEventHandler;
using DragEventArgs = System.Windows.DragEventArgs;
using DragDropEffects = System.Windows.DragDropEffects;

namespace VALRELIO.Studio.VSExtension.Designer.ToolWindow
{
    public partial class GSQLCtrl : Studio.Controls.Common.StudioUserControl
    {
        /// <summary>
        /// Provides both the connection names for the combo box and the provider objects that
        /// SwitchConnection reads.
        /// </summary>
        IVsDataExplorerConnectionManager _connectionManager;

        /// <summary>
        /// The path the text is tied to; when it is null or empty, DoOpen and DoSave return without
        /// doing anything.
        /// </summary>
        string _currentFile;

        /// <summary>
        /// Set together with _dialect by SwitchConnection, and both are null when no supported
        /// connection is selected. DoExecute checks only this field.
        /// </summary>
        IDbConnection _connection;
        IDialect _dialect;
        /// <summary>
        /// Name to reselect after the list is refilled; the empty default normally matches no item,
        /// so nothing starts selected.
        /// </summary>
        string _connectionName = "";

        bool _openSaveVisible = false;

        public GSQLCtrl()
        {
            InitializeComponent();
            // Must be obtained before FillConnections, which enumerates this manager.
            _connectionManager = (IVsDataExplorerConnectionManager)
                DesignerPackage.Instance.GetVSService(typeof(IVsDataExplorerConnectionManager));
            FillConnections();

            gsqlQueryCtrl1.ExecutionKeyPress += new
                EventHandler(gsqlQueryCtrl1_ExecutionKeyPress);
            gsqlQueryCtrl1.SQLTextChanged += new EventHandler(gsqlQueryCtrl1_SQLTextChanged);
            //Drag & Drop支持
            gsqlQueryCtrl1.TextViewDragOver += new DragEventHandler(gsqlQueryCtrl1_TextViewDragOver);
            gsqlQueryCtrl1.TextViewDrop += new DragEventHandler(gsqlQueryCtrl1_TextViewDrop);
        }

        #region Private methods

        private void FillConnections()
        {
            cbConnections.Items.Clear();
            foreach (var item in _connectionManager.Connections)
            {
                cbConnections.Items.Add(item.Key);
            }
            // IndexOf is case-sensitive and returns -1 for a missing name, which clears the
            // selection. A change of index raises SelectedIndexChanged, so SwitchConnection runs
            // for the new selection.
            this.cbConnections.SelectedIndex = this.cbConnections.Items.IndexOf(_connectionName);
        }

        #endregion

        #region 公开属性

        [Browsable(false)]
        internal string ConnectionName
        {
            get
            {
                return _connectionName;
            }
            set
            {
                _connectionName = value;
                // Selecting through the combo box lets its SelectedIndexChanged handler switch the
                // live connection, so callers never call SwitchConnection directly.
                this.cbConnections.SelectedIndex = this.cbConnections.Items.IndexOf(_connectionName);
            }
        }
        [Browsable(false)]
        internal string SqlText
        {
            get
            {
                return gsqlQueryCtrl1.SqlText;
            }
            set
            {
                gsqlQueryCtrl1.SqlText = value;
            }
        }

        [Browsable(false)]
        internal string FileName
        {
            get
            {
                return _currentFile;
            }
            set
            {
                // If the user cancels the save prompt, the new path is dropped and the old file
                // stays. Otherwise the file is loaded at once and replaces the editor text.
                if (!ConfirmSave())
                {
                    return;
                }
                _currentFile = value;
                DoOpen();
            }
        }

        /// <summary>
        /// Set by every SQLTextChanged event and cleared only by DoOpen and DoSave.
        /// </summary>
        [Browsable(false)]
        internal bool IsDirty
        {
            get;
            set;
        }

        [Browsable(false)]
        public bool OpenSaveVisible
        {
            get
            {
                return _openSaveVisible;
            }
            set
            {
                // The buttons change visibility only when this setter runs; the field's default
                // alone does not hide them.
                _openSaveVisible = value;
                tsbOpen.Visible = value;
                tsbSave.Visible = value;
            }
        }

        #endregion

        #region 公开方法

        /// <summary>
        /// Clears both fields first, so a name that matches nothing leaves no connection. Names are
        /// compared case-insensitively, and the dialect is chosen from the provider object's full
        /// type name. For example, SqlConnection maps to the "Microsoft SQL Server" translator. Any
        /// other type resets _connection and throws, leaving both fields null.
        /// </summary>
        private void SwitchConnection(string name)
        {

            _connection = null;
            _dialect = null;
            foreach (KeyValuePair<string, IVsDataExplorerConnection> item in _connectionManager.Connections)
            {
                if (string.Compare(name, item.Key, true) == 0)
                {
                    _connection = item.Value.Connection.GetLockedProviderObject() as IDbConnection;
                    var tname = _connection.GetType().ToString();
                    switch (tname)
                    {
                        case "System.Data.SqlClient.SqlConnection":
                            _dialect = TranslatorFactory.GetTranslator("Microsoft SQL Server");
                            break;
                        case "System.Data.OracleClient.OracleConnection":
                        case "Oracle.DataAccess.Client.OracleConnection":
                            _dialect = TranslatorFactory.GetTranslator("Oracle");
                            break;
                        default:
                            _connection = null;
                            throw new Exception(string.Format("不支持的连接类型: {0}", tname));
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// 如果文件关联并且内容已修改，提示保存。
        /// </summary>
        private bool ConfirmSave()
        {
            // Prompts only when a file is tied to the text and the text has changed. Yes saves, No
            // discards, and false is returned only for Cancel, so callers stop there.
            if (!string.IsNullOrEmpty(_currentFile) && this.IsDirty)
            {
                DialogResult r = UIUtils.ConfirmYesNoCancel("当前文件已改变，要先保存吗？");
                if (r == DialogResult.Cancel)
                {
                    return false;
                }

                if (r == DialogResult.Yes)
                {
                    DoSave();
                }
            }
            return true;
        }

        private void DoExecute()
        {
            if (_connection != null)
            {
                gsqlQueryCtrl1.Execute(_connection, _dialect);
            }
            else
            {
                // Opening the drop-down points the user straight to where a connection is picked.
                UIUtils.ShowPrompt("请先选择一个数据连接");
                cbConnections.DroppedDown = true;
            }
        }

        private void DoOpen()
        {
            if (string.IsNullOrEmpty(_currentFile))
            {
                return;
            }

            // StreamReader detects a byte order mark and otherwise reads UTF-8.
            using (StreamReader reader = new StreamReader(this._currentFile))
            {
                gsqlQueryCtrl1.SqlText = reader.ReadToEnd();
                // Cleared after the text is assigned, so it stays false even if the assignment
                // raises SQLTextChanged.
                this.IsDirty = false;
            }
        }

        internal void DoSave()
        {
            if (string.IsNullOrEmpty(_currentFile))
            {
                return;
            }

            // Overwrites the whole file (append is false) as UTF-8.
            using (StreamWriter writer = new StreamWriter(this._currentFile, false, Encoding.UTF8))
            {
                writer.Write(gsqlQueryCtrl1.SqlText);
                this.IsDirty = false;
            }
         }

        /// <summary>
        /// 保存到另一个文件；remember 为真时此后关联该文件，否则仍关联原文件、保留修改状态。
        /// </summary>
        internal void DoSaveAs(string fileName, bool remember)
        {
            // DoSave writes to _currentFile, so the target path is swapped in for the call.
            // Example: a.gsql is dirty and DoSaveAs("b.gsql", false) runs; b.gsql is written, then
            // _currentFile goes back to a.gsql and IsDirty back to true.
            string currentFile = _currentFile;
            bool isDirty = IsDirty;
            _currentFile = fileName;
            DoSave();
            if (!remember)
            {
                _currentFile = currentFile;
                IsDirty = isDirty;
            }
        }

        #endregion

        #region 事件处理

        private void btnExec_Click(object sender, EventArgs e)
        {
            DoExecute();
        }

        private void tsbOpen_Click(object sender, EventArgs e)
        {
            // Handles unsaved changes before the dialog can replace the file.
            if (!ConfirmSave())
            {
                return;
            }
            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                this._currentFile = openFileDialog1.FileName;
                this.DoOpen();
            }
        }

        private void tsbSave_Click(object sender, EventArgs e)
        {
            // A new buffer has no path yet, so the user is asked for one; cancelling the dialog
            // saves nothing.
            if (string.IsNullOrEmpty(_currentFile))
            {
                if (this.saveFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    this._currentFile = this.saveFileDialog1.FileName;
                }
                else
                {
                    return;
                }
            }

            this.DoSave();
        }

        private void tsbRefresh_Click(object sender, EventArgs e)
        {
            FillConnections();
        }

        private void cbConnections_SelectedIndexChanged(object sender, EventArgs e)
        {
            // With a DropDownList style, Text is the selected name, or empty when nothing is
            // selected, in which case no connection matches.
            this.SwitchConnection(cbConnections.Text);
        }

        private void gsqlQueryCtrl1_ExecutionKeyPress(object sender, EventArgs e)
        {
            DoExecute();
        }

        private void toolStripBtnParameter_Click(object sender, EventArgs e)
        {
            // Translation is used only to collect parameter names. With no connection, _dialect is
            // null and the call throws; the empty catch absorbs this, so the dialog then gets
            // whatever parameters holds, null if it was never assigned.
            var sql = gsqlQueryCtrl1.ExecutedGSQL;
            List<string> parameters = null;
            try
            {
                var t = _dialect.TranslateGSql(sql, out parameters);
            }
            catch (Exception)
            {
            }
            gsqlQueryCtrl1.ParameterDialog.ShowGSqlParameters(parameters);
        }

        private void tsbShowResult_Click(object sender, EventArgs e)
        {
            // The button does not toggle itself on click, so its state is flipped here and copied
            // to the result window.
            tsbShowResult.Checked = !tsbShowResult.Checked;
            gsqlQueryCtrl1.ShowResultWindow = tsbShowResult.Checked;
        }

        private void gsqlQueryCtrl1_SQLTextChanged(object sender, EventArgs e)
        {
            IsDirty = true;
        }

        private void gsqlQueryCtrl1_TextViewDrop(object sender, DragEventArgs e)
        {
            // Dropped files are opened as Visual Studio documents instead of being inserted as
            // text. Marking the event handled stops any further drop processing.
            var formats = e.Data.GetFormats();
            if (formats.Contains("FileDrop"))
            {
                //直接打开文件
                string[] files = (string[])e.Data.GetData("FileDrop");
                foreach (var item in files)
                {
                    DesignerPackage.Instance.DTE2.ItemOperations.OpenFile(item, EnvDTE.Constants.vsViewKindPrimary);
                }
                e.Handled = true;
            }
        }

        private void gsqlQueryCtrl1_TextViewDragOver(object sender, DragEventArgs e)
        {
            var formats = e.Data.GetFormats();
            if (formats.Contains("FileDrop"))
            {
                // Move is shown only while every dropped path is the current .gsql file (path
                // compared case-insensitively, extension case-sensitively). The first other file
                // sets Copy and ends the loop. Example: dragging the open file alone gives Move;
                // adding any second file gives Copy.
                string[] files = (string[])e.Data.GetData("FileDrop");
                foreach (var item in files)
                {
                    if (item.EndsWith(".gsql") && _currentFile != null && 
                        item.ToLower() == _currentFile.ToLower())
                    {
                        e.Effects = DragDropEffects.Move;
                    }
                    else
                    {
                        e.Effects = DragDropEffects.Copy;
                        break;
                    }
                }
                e.Handled = true;
            } 
        }

        #endregion
    }
}
