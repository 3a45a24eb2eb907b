/*
 * Opens Windows Explorer for the first selected navigator node. A Solution or SolutionFolder tag
 * uses the solution file path. A HierarchyNode tag uses its Url: an existing directory is opened
 * directly, and any other Url is passed with /select, so Explorer opens the containing folder with
 * the item highlighted. Errors from starting Explorer are shown in a prompt.
 */
using VALRELIO.Studio.Controls.IStudio.Actions;
using VALRELIO.Studio.VSExtension.Designer.IStudio.ModuleNode;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.Project;
using System.IO;
using System.Diagnostics;
using Process = System.Diagnostics.Process;
using VALRELIO.Studio.Common.Utils;
namespace VALRELIO.Studio.VSExtension.Designer.IStudio.Actions
{
    /// <summary>
    /// 添加列命令.
    /// </summary>
    class ExplorerFolderAction : StudioUIActionBase
    {        
        public override void Run()
        {
            if (Selection.SelectedCount == 0)
                return;
            object obj = Selection.SelectedObjects[0];
            if (!(obj is MetadataNavigatorNode))
                return;
            string filePath = null;
            string directory = null;
            object tag = ((MetadataNavigatorNode)obj).NodeTag;
            // Despite the names, directory holds a path to highlight with /select, while filePath
            // holds a folder to open.
            if (tag is Solution || tag is SolutionFolder)
            {
                string solutionFile = DesignerPackage.Instance.DTE2.Solution.FullName;
                directory = solutionFile;
            }
            else if (tag is HierarchyNode)
            {
                string url = ((HierarchyNode)tag).Url;
                if (Directory.Exists(url))
                {
                    filePath = url;
                }
                else
                {
                    directory = url;
                }
            }
            try
            {
                // The /select path takes precedence; with any other tag type both paths stay null
                // and nothing is started.
                if (!string.IsNullOrEmpty(directory))
                    Process.Start("explorer.exe", string.Format("/select,{0}", directory));
                else if (!string.IsNullOrEmpty(filePath))
                    Process.Start("explorer.exe", filePath);
            }
            catch (System.Exception ex)
            {

                UIUtils.ShowPrompt(ex.ToString());
            }
        }

        /// <summary>
        /// Enabled whenever anything is selected, even though Run then returns without action for
        /// anything other than a MetadataNavigatorNode.
        /// </summary>
        public override bool IsEnabled
        {
            get { return Selection != null && Selection.SelectedCount > 0; }
        }

        public override bool IsVisible
        {
            get { return IsEnabled; }
        }

        public override int Priority
        {
            get { return 5; }
        }

        public override string Text
        {
            get { return "在Windows资源浏览器中打开文件夹"; }
        }
    }
}
