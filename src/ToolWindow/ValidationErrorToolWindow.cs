/*
 * Shows, in a Visual Studio tool window, one row for each validation message held by the studio's
 * global message container and by the message containers of the open metadata projects' contexts.
 * The pane's window is a details-view list whose five columns line up, in order, with each
 * message's level, description, full name, metadata type and path. Within this class the rows
 * change only when RefreshErrorStatus runs. Each row keeps its ValidationMessage in Tag, and the
 * double-click handler reads it back to find that full name in the open projects and open the
 * matching node's editor.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.VisualStudio.Shell;
using VALRELIO.Studio.Common.Context;
using VALRELIO.Studio.Common.Validation;
using VALRELIO.Studio.VSExtension.Designer.MetadataProject;

namespace VALRELIO.Studio.VSExtension.Designer.ToolWindow
{
    /// <summary>
    /// Lists the validation messages of the global message container and of every open metadata
    /// project's context. RefreshErrorStatus rebuilds the list; double-clicking a row opens the
    /// metadata the message is about.
    /// </summary>
    [Guid("EB79D1DC-6092-4349-BD15-BB5DDF92F507")]
    public class ValidationErrorToolWindow : ToolWindowPane
    {
        private readonly ListView _listView;

        public ValidationErrorToolWindow()
            : base(null)
        {
            this.Caption = Resources.ValidationErrorToolWindow;

            _listView = new ListView
            {
                Name = "lvErrors",
                View = View.Details,
                FullRowSelect = true,
                GridLines = true,
                MultiSelect = false,
                Dock = DockStyle.Fill
            };
            // These columns must stay in the same order as the five strings each row is built from
            // in RefreshErrorStatus, or the values will land under the wrong headers.
            _listView.Columns.Add("级别", 60);
            _listView.Columns.Add("描述", 400);
            _listView.Columns.Add("元数据", 220);
            _listView.Columns.Add("类型", 80);
            _listView.Columns.Add("位置", 200);
            _listView.DoubleClick += ListView_DoubleClick;
        }

        /// <summary>
        /// The pane hosts the list view itself as its window, so the list fills the whole tool
        /// window.
        /// </summary>
        public override IWin32Window Window
        {
            get { return _listView; }
        }

        /// <summary>
        /// Rebuilds the list from the message containers; a container shared by several contexts
        /// is listed once.
        /// </summary>
        internal void RefreshErrorStatus()
        {
            List<MessageContainer> containers = new List<MessageContainer>();
            // The global container goes in first, so its messages head the list, ahead of those of
            // each project in the order DesignerPackage lists them.
            containers.Add(StudioGlobalContext.MessageContainer);
            foreach (MetadataProjectNode project in DesignerPackage.Instance.MetadataProjects)
            {
                StudioContext context = project.StudioContext;
                // A project with no context or no container adds nothing. A container that is
                // already in the list, as List.Contains judges it, is skipped.
                if (context != null && context.MessageContainer != null && !containers.Contains(context.MessageContainer))
                {
                    containers.Add(context.MessageContainer);
                }
            }

            // The clear and all the adds happen between BeginUpdate and EndUpdate, so the list
            // repaints once at the end. The finally makes sure painting resumes even if reading a
            // container throws.
            _listView.BeginUpdate();
            try
            {
                _listView.Items.Clear();
                foreach (MessageContainer container in containers)
                {
                    foreach (ValidationMessage message in container)
                    {
                        ListViewItem item = new ListViewItem(new string[]
                        {
                            message.Level.ToString(),
                            message.Description,
                            message.FullName,
                            message.MetadataType,
                            message.MetadataPath
                        });
                        // The message is kept on its row so that ListView_DoubleClick can get it
                        // back without parsing the displayed text.
                        item.Tag = message;
                        _listView.Items.Add(item);
                    }
                }
            }
            finally
            {
                _listView.EndUpdate();
            }
        }

        private void ListView_DoubleClick(object sender, EventArgs e)
        {
            if (_listView.SelectedItems.Count == 0)
            {
                return;
            }
            // The cast uses as, so a row whose Tag is not a ValidationMessage is ignored, and so
            // is a message with no full name.
            ValidationMessage message = _listView.SelectedItems[0].Tag as ValidationMessage;
            if (message == null || string.IsNullOrEmpty(message.FullName))
            {
                return;
            }
            // The projects are searched in order and only the first node found is opened. If no
            // project has a node with that full name, the double click does nothing.
            foreach (MetadataProjectNode project in DesignerPackage.Instance.MetadataProjects)
            {
                MetadataFileNode node = project.FindNodeByFullName(message.FullName);
                if (node != null)
                {
                    node.OpenEditor(false);
                    return;
                }
            }
        }
    }
}
