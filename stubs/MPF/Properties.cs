// Stands in for MPF (Managed Package Framework for Projects): node properties, the settings property page and MPF's strings.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.VisualStudio.OLE.Interop;

namespace Microsoft.VisualStudio.Project
{
    /// <summary>MPF's own messages, by name.</summary>
    public static class SR
    {
        public const string AddReferenceDialogTitle = "AddReferenceDialogTitle";
        public const string ErrorInvalidFileName = "ErrorInvalidFileName";
        public const string FileAlreadyExists = "FileAlreadyExists";
        public const string FileCannotBeRenamedToAnExistingFile = "FileCannotBeRenamedToAnExistingFile";
        public const string FileNameCannotContainALeadingPeriod = "FileNameCannotContainALeadingPeriod";
        public const string FileOrFolderAlreadyExists = "FileOrFolderAlreadyExists";
        public const string FileProperties = "FileProperties";
        public const string PathTooLong = "PathTooLong";
        public const string RenameFolder = "RenameFolder";

        private static readonly Dictionary<string, string> strings = new Dictionary<string, string>
        {
            { AddReferenceDialogTitle, "添加引用" },
            { ErrorInvalidFileName, "文件名无效。" },
            { FileAlreadyExists, "文件“{0}”已存在。是否要替换它?" },
            { FileCannotBeRenamedToAnExistingFile, "无法将文件重命名为“{0}”，已存在同名文件。" },
            { FileNameCannotContainALeadingPeriod, "文件名不能以句点开头。" },
            { FileOrFolderAlreadyExists, "已存在名为“{0}”的文件或文件夹。" },
            { FileProperties, "文件属性" },
            { PathTooLong, "路径“{0}”太长。" },
            { RenameFolder, "重命名文件夹时出错：{0}" }
        };

        /// <summary>The message of that name; a name with no message is its own text.</summary>
        public static string GetString(string name, CultureInfo culture)
        {
            string value;
            // In this stub the culture argument is ignored, so every culture gets the same fixed
            // Simplified Chinese text, and a name with no entry comes back as the name itself. MPF
            // instead looks the name up in its resource file for the given culture, and the
            // ResourceManager it uses gives null for a name that has no resource.
            return strings.TryGetValue(name, out value) ? value : name;
        }

        public static string GetString(string name)
        {
            return GetString(name, CultureInfo.CurrentUICulture);
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    internal sealed class SRDescriptionAttribute : DescriptionAttribute
    {
        public SRDescriptionAttribute(string description)
            : base(SR.GetString(description))
        {
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    internal sealed class SRCategoryAttribute : CategoryAttribute
    {
        public SRCategoryAttribute(string category)
            : base(category)
        {
        }

        protected override string GetLocalizedString(string value)
        {
            return SR.GetString(value);
        }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field)]
    internal sealed class LocDisplayNameAttribute : DisplayNameAttribute
    {
        public LocDisplayNameAttribute(string name)
            : base(SR.GetString(name))
        {
        }
    }

    /// <summary>Whether automation sees a property of a page.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class AutomationBrowsableAttribute : Attribute
    {
        public AutomationBrowsableAttribute(bool browsable)
        {
            this.Browsable = browsable;
        }

        public bool Browsable { get; private set; }
    }

    /// <summary>What the Properties window shows for a node.</summary>
    [ComVisible(true)]
    public class NodeProperties
    {
        private readonly HierarchyNode node;

        public NodeProperties(HierarchyNode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            this.node = node;
        }

        [Browsable(false)]
        public HierarchyNode Node
        {
            get { return this.node; }
        }

        public virtual string GetClassName()
        {
            return this.node.Caption;
        }
    }

    /// <summary>The configuration of a project a property page may be given to edit.</summary>
    [ComVisible(true)]
    public class ProjectConfig
    {
        internal ProjectConfig(ProjectNode project)
        {
            this.ProjectMgr = project;
        }

        public ProjectNode ProjectMgr { get; private set; }
    }

    /// <summary>
    /// A project property page: a property grid over the page's own properties, which the page reads from
    /// (BindProperties) and writes to (ApplyChanges) the project.
    /// </summary>
    [ComVisible(true)]
    public abstract class SettingsPage : IPropertyPage, IDisposable
    {
        private Panel panel;
        private PropertyGrid grid;
        private IPropertyPageSite site;
        private bool dirty;

        [Browsable(false)]
        public string Name { get; set; }

        [Browsable(false)]
        public ProjectNode ProjectMgr { get; private set; }

        /// <summary>Changed values not yet applied; the page site hears of each change.</summary>
        [Browsable(false)]
        public bool IsDirty
        {
            get { return this.dirty; }
            set
            {
                if (this.dirty != value)
                {
                    this.dirty = value;
                    if (this.site != null)
                    {
                        this.site.OnStatusChange((uint)(value ? PROPPAGESTATUS.PROPPAGESTATUS_DIRTY : PROPPAGESTATUS.PROPPAGESTATUS_CLEAN));
                    }
                }
            }
        }

        public virtual string GetClassName()
        {
            return this.GetType().FullName;
        }

        protected abstract void BindProperties();

        protected abstract int ApplyChanges();

        public virtual void SetPageSite(IPropertyPageSite pPageSite)
        {
            this.site = pPageSite;
        }

        public virtual void Activate(IntPtr parent, RECT[] pRect, int bModal)
        {
            if (this.panel == null)
            {
                this.panel = new Panel();
                this.grid = new PropertyGrid();
                this.grid.Dock = DockStyle.Fill;
                this.grid.ToolbarVisible = false;
                this.grid.SelectedObject = this;
                this.panel.Controls.Add(this.grid);
                this.panel.CreateControl();
                NativeMethods.SetParent(this.panel.Handle, parent);
            }
            this.Move(pRect);
        }

        public virtual void Deactivate()
        {
            if (this.panel != null)
            {
                this.panel.Dispose();
                this.panel = null;
                this.grid = null;
            }
        }

        public virtual void GetPageInfo(PROPPAGEINFO[] pPageInfo)
        {
            PROPPAGEINFO info = new PROPPAGEINFO();
            info.cb = (uint)Marshal.SizeOf(typeof(PROPPAGEINFO));
            info.dwHelpContext = 0;
            info.pszDocString = null;
            info.pszHelpFile = null;
            info.pszTitle = this.Name;
            info.SIZE.cx = 550;
            info.SIZE.cy = 300;
            pPageInfo[0] = info;
        }

        /// <summary>Takes the project from the objects the host gives (a configuration or a node's properties) and reads the values.</summary>
        public virtual void SetObjects(uint count, object[] punk)
        {
            this.ProjectMgr = null;
            if (count > 0 && punk != null && punk.Length > 0)
            {
                ProjectConfig config = punk[0] as ProjectConfig;
                NodeProperties properties = punk[0] as NodeProperties;
                this.ProjectMgr = config != null ? config.ProjectMgr : properties != null ? properties.Node.ProjectMgr : null;
            }
            if (this.ProjectMgr != null)
            {
                this.BindProperties();
                this.IsDirty = false;
                if (this.grid != null)
                {
                    this.grid.Refresh();
                }
            }
        }

        public virtual void Show(uint cmd)
        {
            if (this.panel != null)
            {
                this.panel.Visible = cmd != 0;
            }
        }

        public virtual void Move(RECT[] pRect)
        {
            if (this.panel != null && pRect != null && pRect.Length > 0)
            {
                RECT r = pRect[0];
                this.panel.Bounds = new Rectangle(r.left, r.top, r.right - r.left, r.bottom - r.top);
            }
        }

        public virtual int IsPageDirty()
        {
            return this.IsDirty ? VSConstants.S_OK : VSConstants.S_FALSE;
        }

        public virtual int Apply()
        {
            return this.IsDirty ? this.ApplyChanges() : VSConstants.S_OK;
        }

        public virtual void Help(string pszHelpDir)
        {
        }

        public virtual int TranslateAccelerator(MSG[] pMsg)
        {
            return VSConstants.S_FALSE;
        }

        public void Dispose()
        {
            this.Deactivate();
        }
    }
}
