using System;
using System.Text;
using System.Windows.Forms;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using System.ComponentModel;
using Microsoft.VisualStudio.Project;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Security.Permissions;
using System.Collections;
using VALRELIO.Studio.Controls.Editor.Page.ResLib;
using VALRELIO.Studio.Controls.Common;

using VALRELIO.Studio.Common.Context;

namespace VALRELIO.Studio.VSExtension.Designer.MetadataProject
{
    /// <summary>
    /// COM-visible property page hosting the shared actions and functions grids. Edits are written
    /// to the project properties as they happen, so Apply only clears the dirty flag.
    /// </summary>
    [ComVisible(true), Guid("B4149807-95D6-46A7-AB5C-0987BD4CCD9E")]
    public class UIResLibraryPage : IPropertyPage
    {
        #region Fields
        private Panel panel;
        private bool active;
        private bool dirty;

        private ProjectNode project;
        private ProjectConfig[] projectConfigs;
        private string name;

        private string actions = "";
        private string rules = "";
        private string functions = "";
        private bool isDisposed;

        VALRELIO.Studio.Common.Context.StudioContext StudioContext;
        private Panel panel2;
        private Button btnUpdateFile;

        /// <summary>
        /// One lock shared by every instance, so disposal of different pages is serialized too.
        /// </summary>
        private static volatile object Mutex = new object();
        #endregion

        #region ctor
        /// <summary>
        /// Initializes a new instance of UIResLibraryPage
        /// </summary>
        public UIResLibraryPage()
            : base()
        {
            name = "UI资源库";
        }
        #endregion

        #region properties

        /// <summary>
        /// Returns or sets the localizable title of the property page.
        /// It is the text displayed in its tab in the Properties browser.
        /// </summary>
        [Browsable(false)]
        [AutomationBrowsable(false)]
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        [Browsable(false)]
        [AutomationBrowsable(false)]
        public ProjectNode ProjectMgr
        {
            get
            {
                return project;
            }
        }

        /// <summary>
        /// Set when one of the controls have been changed by the user.
        /// </summary>
        protected bool IsDirty
        {
            get
            {
                return this.dirty;
            }
            set
            {
                this.dirty = value;
            }
        }

        /// <summary>
        /// The panel where the controls are placed.
        /// </summary>
        protected Panel ThePanel
        {
            get
            {
                return panel;
            }
        }

        #endregion

        #region IPropertyPage methods

        /// <summary>
        /// Creates the page's window. May not be shown by the call to Activate().
        /// </summary>
        /// <param name="parent">The parent window</param>
        /// <param name="position">The size of the page</param>
        /// <param name="bModal">Whether the page shold be impletemented as a modal dialog
        /// (If the parent is false, the page has to be a modeless dialog). This
        /// implementation does nothing with this paramter</param>
        public virtual void Activate(IntPtr parent, RECT[] pRect, int bModal)
        {
            // The page is built only once per activation. Deactivate disposes the panel and sets
            // it to null, so the next Activate builds it again.
            if (panel == null)
            {
                if (pRect == null)
                {
                    throw new ArgumentNullException("pRect");
                }
                panel = new Panel();
                // This size from pRect is overwritten two lines below by the fixed 550x300, which
                // matches GetPageInfo. Move later resizes the panel to the host rectangle.
                panel.Size = new System.Drawing.Size(pRect[0].right - pRect[0].left, pRect[0].bottom - pRect[0].top);
                panel.Text = SR.GetString("Settings", CultureInfo.CurrentUICulture);
                panel.Visible = false;
                panel.Size = new System.Drawing.Size(550, 300);
                // The handle must exist before SetParent. ProjectMgr must already be set by
                // SetObjects, or the context lookup below throws.
                panel.CreateControl();

                StudioContext = ProjectMgr.GetStudioContext();
                LoadCtrl();


                // Set the context of our UserControl
                NativeMethods.SetParent(panel.Handle, parent);
                // SetObjects refreshes only while active is true, so it is set only after the
                // controls are built.
                active = true;
            }
        }

        /// <summary>
        /// Each grid gets its Edited handler before InitGrid runs. The cached strings start out as
        /// the stored project properties.
        /// </summary>
        private void LoadCtrl()
        {
            ResLibTabCtrl resCtrlGridView = new ResLibTabCtrl();
            resCtrlGridView.Context = this.StudioContext;

            resCtrlGridView.resCtrlAction.OnEdited += new ResLibForProjectCtrl.Edited(ResActions_OnEdited);
            // The true argument is passed through to GetProjectProperty unchanged. The string
            // cached here is what the update button copies, so it must track edits.
            actions = this.ProjectMgr.GetProjectProperty(GeneralPropertyPageTag.Actions.ToString(), true);
            resCtrlGridView.resCtrlAction.InitGrid(actions);

            resCtrlGridView.resCtrlFunction.OnEdited += new ResLibForProjectCtrl.Edited(ResFunctionsCtrl_OnEdited);
            functions = ProjectMgr.GetProjectProperty(GeneralPropertyPageTag.Functions.ToString(), true);
            resCtrlGridView.resCtrlFunction.InitGrid(functions);


            panel2 = new System.Windows.Forms.Panel();
            btnUpdateFile = new System.Windows.Forms.Button();
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.btnUpdateFile);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            // Location is ignored once Dock is Bottom. The strip keeps its 29-pixel height and the
            // grid fills the rest.
            this.panel2.Location = new System.Drawing.Point(0, 518);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(548, 29);
            this.panel2.TabIndex = 17;
            // 
            // btnUpdateFile
            // 
            this.btnUpdateFile.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.btnUpdateFile.Location = new System.Drawing.Point(0, 3);
            this.btnUpdateFile.Name = "btnUpdateFile";
            this.btnUpdateFile.Size = new System.Drawing.Size(243, 23);
            this.btnUpdateFile.TabIndex = 60;
            this.btnUpdateFile.Text = "强制更新website下的资源文件";
            this.btnUpdateFile.UseVisualStyleBackColor = true;
            this.btnUpdateFile.Click += new System.EventHandler(this.btnUpdateFile_Click);

            resCtrlGridView.Dock = DockStyle.Fill;
            // The grid is added before the docked strip, so in WinForms dock order the Bottom
            // strip is laid out first and Fill takes the remaining space.
            panel.Controls.Add(resCtrlGridView);
            panel.Controls.Add(panel2);
        }

        private void btnUpdateFile_Click(object sender, EventArgs e)
        {
            // The site folder is found by swapping ".Metadata" for ".WebSite" in the project
            // folder, e.g. C:\src\A.Metadata -> C:\src\A.WebSite. If that folder does not exist,
            // nothing happens and no prompt is shown.
            var str = project.ProjectFolder.Replace(".Metadata", ".WebSite");
            if (System.IO.Directory.Exists(str))
            {
                try
                {
                    // The cached actions string is used rather than a re-read property. The edit
                    // handlers keep the two in step.
                    var addFiles = ResLibHelper.CopyActionsToWebSite(StudioContext, actions, str);
                    // The first top-level Solution Explorer item is taken to be the solution root.
                    var uiRoot = (this.project as MetadataProjectNode).Package.DTE2.ToolWindows.SolutionExplorer.UIHierarchyItems.Item(1);
                    uiRoot.EnumChildProjectUIHierarchyItem(uiHierarchyItem =>
                    {
                        var projectNode = uiHierarchyItem.GetProjectIntf();
                        if (!projectNode.IsMetadataProject())
                        {
                            var proName = this.project.Caption;
                            // The sibling project is matched by name using the same suffix swap on
                            // the caption. The copied files are then added to it, so they appear
                            // in that project.
                            if (projectNode.Name == proName.Replace(".Metadata", ".WebSite"))
                            {
                                foreach (var addFile in addFiles)
                                {
                                    projectNode.ProjectItems.AddFromFile(addFile);
                                }
                            }
                        }
                        // Returning false on every callback lets the walk visit all projects.
                        return false;
                    });
                }
                catch (Exception ex)
                {
                    // Any failure in copying or adding files is reported with the full exception
                    // text, and the success prompt is skipped.
                    VALRELIO.Studio.Common.Utils.UIUtils.ShowPrompt("复制资源文件时出错了。" + ex.ToString());
                    return;
                }
                VALRELIO.Studio.Common.Utils.UIUtils.ShowPrompt("更新成功。");
            }
        }

        void ResFunctionsCtrl_OnEdited(string value)
        {
            // The property is written at once on each edit, before the page is applied.
            this.ProjectMgr.SetProjectProperty(GeneralPropertyPageTag.Functions.ToString(), value);
            functions = value;
            this.IsDirty = true;
        }

        void ResActions_OnEdited(string value)
        {
            this.ProjectMgr.SetProjectProperty(GeneralPropertyPageTag.Actions.ToString(), value);
            actions = value;
            this.IsDirty = true;
        }

        /// <summary>
        /// Apply changes on dirty pages.
        /// </summary>
        /// <returns>HRESULT</returns>
        public virtual int Apply()
        {
            if (this.IsDirty)
            {
                if (this.ProjectMgr == null)
                {
                    return VSConstants.E_INVALIDARG;
                }

                // There is nothing left to persist here, because the edit handlers already stored
                // the values.
                this.IsDirty = false;

                return VSConstants.S_OK;
            }

            return VSConstants.S_OK;
        }

        /// <summary>
        /// Notifies the page that it should hide its UI.
        /// </summary>
        public virtual void Deactivate()
        {
            if (panel != null)
            {
                // The panel is disposed, not hidden, so all controls and grid state are rebuilt on
                // the next Activate.
                panel.Dispose();
                panel = null;
            }
            this.active = false;
        }

        /// <summary>
        /// Returns the size of the page and a display name.
        /// </summary>
        /// <param name="arrInfo">A PROPPAGEINFO structure that receives the page description.</param>
        public virtual void GetPageInfo(PROPPAGEINFO[] arrInfo)
        {
            if (arrInfo == null)
            {
                throw new ArgumentNullException("arrInfo");
            }

            PROPPAGEINFO info = new PROPPAGEINFO();
            info.cb = (uint)Marshal.SizeOf(typeof(PROPPAGEINFO));
            info.dwHelpContext = 0;
            info.pszDocString = null;
            info.pszHelpFile = null;
            info.pszTitle = this.name;
            // This must match the fixed panel size set in Activate.
            info.SIZE.cx = 550;
            info.SIZE.cy = 300;

            arrInfo[0] = info;
        }

        /// <summary>
        /// Processes a help request
        /// </summary>
        /// <param name="helpDir">Help directory</param>
        public virtual void Help(string helpDir)
        {
            // No help from here
        }

        /// <summary>
        /// Determines if the property page is dirty, that is if a property of the property page has changed value.
        /// </summary>
        /// <returns>S_OK if dirty, S_FALSE otherwise</returns>
        public virtual int IsPageDirty()
        {
            return (this.IsDirty == true ? VSConstants.S_OK : VSConstants.S_FALSE);
        }

        /// <summary>
        /// Moves the page to another location.
        /// </summary>
        /// <param name="arrRect">An array of one RECT structure with the coordinates to move the page to. 
        /// The first element of the array contains the coordinates.</param>
        public virtual void Move(RECT[] arrRect)
        {
            if (arrRect == null)
            {
                throw new ArgumentNullException("arrRect");
            }

            // Only the first RECT is used. If the page is not active, panel is null and this
            // throws.
            RECT r = arrRect[0];
            panel.Location = new System.Drawing.Point(r.left, r.top);
            panel.Size = new System.Drawing.Size(r.right - r.left, r.bottom - r.top);
        }

        /// <summary>
        /// Passes an array of project object to the page. . (DevDiv Bugs 92787) 
        /// MPFProj generally passes in the ProjectConfig object though in certain cases it passes up NodeProperties object. 
        /// This method converts the com project object back to a Project object.
        /// </summary>
        public virtual void SetObjects(uint count, object[] punk)
        {
            if (punk == null)
            {
                return;
            }

            if (count > 0)
            {
                if (punk[0] is ProjectConfig)
                {
                    ArrayList objectsToEdit = new ArrayList();

                    for (int i = 0; i < count; i++)
                    {
                        ProjectConfig prjConfig = (ProjectConfig)punk[i];

                        // Get the project node
                        if (project == null || project != (punk[0] as ProjectConfig).ProjectMgr)
                        {
                            project = prjConfig.ProjectMgr;
                        }

                        // Add the config object to our list
                        objectsToEdit.Add(prjConfig);
                    }

                    // Convert to array
                    projectConfigs = (ProjectConfig[])objectsToEdit.ToArray(typeof(ProjectConfig));
                }
                else if ((punk[0] is NodeProperties) &&
                    ((project == null) || (project != (punk[0] as NodeProperties).Node.ProjectMgr)))
                {
                    project = (punk[0] as NodeProperties).Node.ProjectMgr;
                }
            }
            else
            {
                // A count of zero clears the project, so later ProjectMgr users receive null.
                project = null;
            }

            if (this.active && project != null)
            {
                UpdateObjects();
            }
        }

        /// <summary>
        /// Creates a property page object.
        /// </summary>
        /// <param name="pageSite">The property page site that we are createing the property page for.</param>
        public virtual void SetPageSite(IPropertyPageSite theSite)
        {

        }

        /// <summary>
        /// Shows the page.
        /// </summary>
        /// <param name="cmd">The SW_ flags for ShowWindow.</param>
        public virtual void Show(uint cmd)
        {
            // Make sure we show the panel
            this.panel.Visible = true;
            this.panel.Show();
        }

        /// <summary>
        /// Handles keystrokes.
        /// </summary>
        /// <param name="arrMsg">An array of one MSG structure containing a single keystroke. 
        /// </param>
        public virtual int TranslateAccelerator(MSG[] arrMsg)
        {
            // Always reports the keystroke as handled
            return (int)VSConstants.S_OK;
        }

        #endregion

        #region helper methods
        /// <summary>
        /// Gets coonfig objects.
        /// </summary>
        protected ProjectConfig[] GetProjectConfigurations()
        {
            return projectConfigs;
        }

        /// <summary>
        /// Updates controls upon update.
        /// </summary>
        protected void UpdateObjects()
        {
            // Returns without doing anything unless configs came through SetObjects. A
            // NodeProperties selection never sets projectConfigs.
            if (this.projectConfigs != null && this.project != null)
            {
                // Demand unmanaged code permissions
                new SecurityPermission(SecurityPermissionFlag.UnmanagedCode).Demand();

                IntPtr iunknown = Marshal.GetIUnknownForObject(this);
                // Each allocation and reference taken here is released in the finally block, so
                // none of them outlives the call.
                IntPtr tmp = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(IntPtr)));
                try
                {
                    Marshal.WriteIntPtr(tmp, iunknown);
                }
                finally
                {
                    if (tmp != IntPtr.Zero)
                    {
                        Marshal.FreeCoTaskMem(tmp);
                    }

                    if (iunknown != IntPtr.Zero)
                    {
                        Marshal.Release(iunknown);
                    }
                }
            }
        }

        #endregion

        #region IDisposable Members
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // Double-dispose and finalizer protection
            if (!this.isDisposed)
            {
                lock (Mutex)
                {
                    if (disposing && this.panel != null)
                    {
                        // Do Dispose logic
                        this.panel.Dispose();
                    }

                    this.isDisposed = true;
                }
            }
        }
        #endregion
    }
}
