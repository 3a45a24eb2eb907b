/*
 * Shows one root metadata object, read-only, in a tool window pane, using the editor control that
 * matches its kind. The static MetadataObjectType must be set before the pane is constructed,
 * because the constructor reads it to create the editor stored in _window. FillWindow then sets
 * the caption and font, passes the context and loads the object into that editor. Window hands
 * that same editor to the shell.
 */
using System;
using System.Runtime.InteropServices;
using System.Linq;
using System.Drawing;
using System.Drawing.Text;
using Microsoft.Win32;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using VALRELIO.Studio.Controls.Common;
using VALRELIO.Studio.Common.Context;
using VALRELIO.Studio.Controls.Editor.Service;
using VALRELIO.Studio.Controls.Editor.Entity;
using VALRELIO.Studio.Controls.Editor.BizForm;
using VALRELIO.Studio.Controls.Editor.BizDim;
using VALRELIO.Studio.Controls.Editor.DataDict;
using VALRELIO.Studio.Controls.Editor.Poco;
using VALRELIO.Studio.Controls.Editor.Table;
using VALRELIO.Studio.Controls.Editor.Query;
using VALRELIO.Studio.Controls.Editor.NamedSql;
using VALRELIO.Studio.Controls.Editor.Enumeration;
using VALRELIO.Studio.Controls.Editor.Page;
using VALRELIO.Studio.Controls.Editor.Packages;
using VALRELIO.Studio.Controls.Editor.Resource;
using VALRELIO.Studio.VSExtension.Designer;

namespace VALRELIO.Studio.VSExtension.Designer.ToolWindow
{
    [Guid("D928E0F6-18F1-49BE-9E80-828798312AD1")]
    public class MetadataViewerToolWindow : ToolWindowPane
    {
        private StudioModelEditorBaseCtrl _window = null;

        /// <summary>
        /// This value is shared by all instances and read once per construction, so changing it
        /// later does not affect panes already created.
        /// </summary>
        public static VALRELIO.Runtime.Metadata.Model.RootObjectType MetadataObjectType
        {
            get;
            set;
        }

        /// <summary>
        /// Passes null as the service provider to the base pane.
        /// </summary>
        public MetadataViewerToolWindow()
            : base(null)
        {
            this.InitWindowType();
        }

        public void FillWindow(VALRELIO.Runtime.Metadata.Model.IRootMetadataObject obj, StudioContext context)
        {
            // The handler delegate only wraps InitWindowBaseInfo and is invoked at once, on the
            // calling thread.
            MetadataViewerToolWindowHandler method =
                    new MetadataViewerToolWindowHandler(InitWindowBaseInfo);

            method(obj, context);
        }

        private void InitWindowType()
        {
            // BizType and BizClass share the form editor; a type with no case leaves _window null,
            // and Window then returns null.
            switch (MetadataObjectType)
            {
                case VALRELIO.Runtime.Metadata.Model.RootObjectType.BizType:
                case VALRELIO.Runtime.Metadata.Model.RootObjectType.BizClass:
                    {
                        this._window = new BizFormEditor();
                        break;
                    }
                case VALRELIO.Runtime.Metadata.Model.RootObjectType.BizDataType:
                    {
                        this._window = new BizDataTypeEditor();
                        break;
                    }
                case VALRELIO.Runtime.Metadata.Model.RootObjectType.BizDimension:
                    {
                        this._window = new BizDimensionCtrl();
                        break;
                    }
                case VALRELIO.Runtime.Metadata.Model.RootObjectType.DataDict:
                    {
                        this._window = new DataDictCtrl();
                        break;
                    }
                case VALRELIO.Runtime.Metadata.Model.RootObjectType.Entity:
                    {
                        this._window = new EntityCtrl();
                        break;
                    }
                case VALRELIO.Runtime.Metadata.Model.RootObjectType.EnumType:
                    {
                        this._window = new EnumCtrl();
                        break;
                    }
                case VALRELIO.Runtime.Metadata.Model.RootObjectType.NamedSql:
                    {
                        this._window = new NamedSqlCtrl();
                        break;
                    }
                case VALRELIO.Runtime.Metadata.Model.RootObjectType.Package:
                    {
                        this._window = new PackagesCtrl();
                        break;
                    }
                case VALRELIO.Runtime.Metadata.Model.RootObjectType.Page:
                    {
                        this._window = new PageCtrl();
                        break;
                    }
                case VALRELIO.Runtime.Metadata.Model.RootObjectType.Poco:
                    {
                        this._window = new PocoCtrl();
                        break;
                    }
                case VALRELIO.Runtime.Metadata.Model.RootObjectType.Query:
                    {
                        this._window = new QueryCtrl();
                        break;
                    }
                case VALRELIO.Runtime.Metadata.Model.RootObjectType.Resource:
                    {
                        this._window = new ResourceCtrl();
                        break;
                    }
                case VALRELIO.Runtime.Metadata.Model.RootObjectType.Service:
                    {
                        this._window = new ServiceCtrl();
                        break;
                    }
                case VALRELIO.Runtime.Metadata.Model.RootObjectType.Table:
                    {
                        this._window = new TableCtrl();
                        break;
                    }
            }
        }

        private void InitWindowBaseInfo(VALRELIO.Runtime.Metadata.Model.IRootMetadataObject obj, StudioContext context)
        {
            // For example, with ObjectType Entity, FullName "Sales.Model.Order" and Namespace
            // "Sales.Model", removing the namespace leaves ".Order" and removing every dot leaves
            // "Order", which gives "Entity: Order"; every occurrence of the namespace text is
            // removed, not just a prefix.
            this.Caption = string.Format("{0}: {1}", obj.ObjectType.ToString(),
                            obj.FullName.Replace(obj.Namespace, string.Empty).Replace(".", string.Empty));

            var fonts = new InstalledFontCollection();

            // Only the font family is swapped: the size, style, unit, GDI charset and vertical
            // flag come from the editor's current font, and if that family is not installed the
            // font is left unchanged.
            var family = fonts.Families.FirstOrDefault(f => f.Name.Equals("宋体"));
            if (family != null)
            {
                Font newFont =
                     new Font("宋体", this._window.Font.Size, this._window.Font.Style, this._window.Font.Unit, this._window.Font.GdiCharSet, this._window.Font.GdiVerticalFont);
                this._window.Font = newFont;
            }
            // The read-only flag and the context are assigned before ModelToEditor loads the
            // object, and SetReadOnly is called only after loading.
            this._window.IsReadOnlyMode = true;
            this._window.Context = context;
            this._window.ModelToEditor(obj);
            this._window.SetReadOnly(true);
        }

        /// <summary>
        /// Returns the editor picked in the constructor, whether or not FillWindow has run yet.
        /// </summary>
        public override System.Windows.Forms.IWin32Window Window
        {
            get
            {
                return this._window;
            }
        }

        protected override void OnClose()
        {
            base.OnClose();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(true);
        }
    }
}
