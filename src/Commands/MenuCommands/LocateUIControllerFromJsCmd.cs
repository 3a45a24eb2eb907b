/*
 * Menu command that jumps from a JavaScript file in a .WebSite project to the UIController
 * generated for the same metadata. It is visible only when the active document ends in .js and
 * belongs to a non-metadata project named *.WebSite. On execution, the file's folder path becomes
 * a dotted metadata full name. Each metadata project is searched for it, and the first match is
 * passed to LocateGenerateFileCmd with the .cs extension. Project lookups walk Solution Explorer
 * from its first top-level item.
 */
using System;
using System.IO;
using EnvDTE;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands;
using VALRELIO.Studio.VSExtension.Designer.MetadataProject;
using Microsoft.VisualStudio.Project;
using Package = Microsoft.VisualStudio.Shell.Package;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.MenuCommands
{
    /// <summary>
    /// 从Website中的js跳转到Biz工程中的UIController
    /// </summary>
    internal class LocateUIControllerFromJsCmd : MenuCommandBase
    {
        /// <summary>
        /// Read from DTE2 on every access, so it reflects whichever document is active now; it is
        /// null when none is open.
        /// </summary>
        Document activeDocument
        {
            get
            {
                return DTE2.ActiveDocument;
            }
        }

        protected override uint GetCommandID()
        {
            return PkgCmdIDList.cmdidLocateUIControllerFromJs;
        }

        protected override void CommandExecute()
        {
            try
            {
                string activeDocumentFullName = this.activeDocument.FullName;
                var jsMetadataFullName = this.GetMetadataFullNameByJsFullName(activeDocumentFullName);
                if (string.IsNullOrEmpty(jsMetadataFullName))
                    return;
                MetadataFileNode targetNode = null;
                foreach (MetadataProjectNode proj in Package.MetadataProjects)
                {
                    if (proj == null)
                        continue;
                    //兼容老版本控制器文件名包含命名空间
                    var lookupName = jsMetadataFullName;
                    // For a project with an empty RootNamespace, everything up to and including
                    // the first dot is dropped, so Sales.Orders becomes Orders. Other projects
                    // look up the full name.
                    if (string.IsNullOrEmpty(proj.RootNamespace) && jsMetadataFullName.IndexOf(".") >= 0)
                        lookupName = jsMetadataFullName.Substring(jsMetadataFullName.IndexOf(".")).TrimStart('.');

                    targetNode = proj.FindNodeByFullName(lookupName);

                    // The first project with a match ends the search.
                    if (targetNode != null)
                        break;
                }

                if (targetNode == null)
                    return;

                new LocateGenerateFileCmd().Execute(targetNode, ".cs");
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Builds a dotted name from the file's path relative to the parent of the WebSite project
        /// folder. Returns null for an empty path or when no WebSite project contains the file.
        /// </summary>
        private string GetMetadataFullNameByJsFullName(string fileFullName)
        {
            string result = null;
            if (string.IsNullOrEmpty(fileFullName))
                return result;

            var webSiteProject = this.GetWebSiteProjectBySubItem(fileFullName);
            if (webSiteProject == null)
                return result;
            var webSiteProjectFullName = Path.GetDirectoryName(Path.GetDirectoryName(webSiteProject.FullName));
            var relativePath = fileFullName.Substring(webSiteProjectFullName.Length).Trim(Path.DirectorySeparatorChar);
            relativePath = relativePath.Trim(Path.DirectorySeparatorChar);
            // Example: project C:\Src\Sales.WebSite\Sales.WebSite.csproj and file
            // C:\Src\Sales.WebSite\Sales\Orders\Order.js. These give parts [Sales.WebSite, Sales,
            // Orders, Order.js], and the loop yields Sales.Orders.
            var relativePathPart = relativePath.Split(Path.DirectorySeparatorChar);
            if (relativePathPart != null && relativePathPart.Length > 0)
            {
                for (int i = 0; i < relativePathPart.Length; i++)
                {
                    // A first segment ending in .WebSite is dropped entirely rather than used as a
                    // prefix.
                    if (i == 0 && relativePathPart[i].EndsWith(".WebSite"))
                    {
                        continue;
                    }
                    // The .js file name itself is not part of the name; only its folders are.
                    if (i == relativePathPart.Length - 1 && relativePathPart[i].EndsWith(".js"))
                    {
                        continue;
                    }
                    // The first kept segment starts the result, so the name has no leading dot.
                    if (string.IsNullOrEmpty(result))
                    {
                        result = relativePathPart[i];
                    }
                    else
                        result = string.Format("{0}.{1}", result, relativePathPart[i]);
                }
            }
            return result;
        }

        protected override bool CommandVisible()
        {
            if (this.activeDocument == null)
                return false;
            string activeDocumentFullName = this.activeDocument.FullName;
            if (this.IsJavaScript(activeDocumentFullName))
                return true;
            return false;
        }

        /// <summary>
        /// IsJavaScript
        /// </summary>
        /// <param name="fileFullName"></param>
        /// <returns></returns>
        private bool IsJavaScript(string fileFullName)
        {
            // The .js suffix test is case-sensitive.
            if (string.IsNullOrEmpty(fileFullName))
                return false;

            if (fileFullName.EndsWith(".js") && this.IsFromWebsite(fileFullName))
                return true;

            return false;
        }

        /// <summary>
        /// Sets the flag at the first non-metadata project named *.WebSite whose items include the
        /// file. Any exception during the walk is caught and leaves the result false.
        /// </summary>
        private bool IsFromWebsite(string fileFullName)
        {
            bool isFromBizProject = false;
            try
            {
                UIHierarchyItem currentHierarchyItem = Package.DTE2.ToolWindows.SolutionExplorer.UIHierarchyItems.Item(1);
                if (currentHierarchyItem == null)
                    return isFromBizProject;

                UIHierarchyExtension.EnumChildProjectUIHierarchyItem(currentHierarchyItem, (uiHierarchyItem) =>
                {
                    var currentProject = UIHierarchyExtension.GetProjectIntf(uiHierarchyItem);
                    if (!currentProject.IsMetadataProject())
                    {
                        var projectItem = currentProject.ProjectItems.FindProjectItemByFile(fileFullName);
                        if (projectItem != null && currentProject.Name.EndsWith(".WebSite"))
                        {
                            isFromBizProject = true;
                            return true;
                        }
                    }
                    return false;
                });
            }
            catch
            {
            }
            return isFromBizProject;
        }

        /// <summary>
        /// Same walk as IsFromWebsite, but returns the matching project. Returns null if nothing
        /// matches or the walk throws.
        /// </summary>
        private Project GetWebSiteProjectBySubItem(string subItemFullName)
        {
            Project result = null;
            try
            {
                UIHierarchyItem currentHierarchyItem = Package.DTE2.ToolWindows.SolutionExplorer.UIHierarchyItems.Item(1);
                if (currentHierarchyItem == null)
                    return result;

                UIHierarchyExtension.EnumChildProjectUIHierarchyItem(currentHierarchyItem, (uiHierarchyItem) =>
                {
                    var currentProject = UIHierarchyExtension.GetProjectIntf(uiHierarchyItem);
                    if (!currentProject.IsMetadataProject())
                    {
                        var projectItem = currentProject.ProjectItems.FindProjectItemByFile(subItemFullName);
                        if (projectItem != null && currentProject.Name.EndsWith(".WebSite"))
                        {
                            result = currentProject;
                            return true;
                        }
                    }
                    return false;
                });
            }
            catch
            {
            }
            return result;
        }
    }
}
