/*
 * Menu command that jumps from a UIController C# file in a .Biz project to the JavaScript
 * generated for the same metadata. It is visible only when the active document is a .cs file whose
 * name ends in UIController and which belongs to a non-metadata project named *.Biz. On execution,
 * the file's path is turned into a dotted metadata full name and each metadata project is searched
 * for a node with that name. The first match is handed to LocateGenerateFileCmd with the .js
 * extension. Both project lookups walk Solution Explorer from its first top-level item.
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
    /// 从biz工程中的uicontroller跳转到website中的js
    /// </summary>
    internal class LocateJsFromUIControllerCmd : MenuCommandBase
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
            return PkgCmdIDList.cmdidLocateJavaScriptFromUIController;
        }

        protected override void CommandExecute()
        {
            try
            {
                string activeDocumentFullName = this.activeDocument.FullName;
                var metadataFullName = GetMetadataFullNameByCsFullName(activeDocumentFullName);
                // 转换csFile文件路径为js文件路径
                if (string.IsNullOrEmpty(metadataFullName))
                    return;
                // The first metadata project that contains the name wins, and null entries are
                // skipped.
                MetadataFileNode targetNode = null;
                foreach (MetadataProjectNode proj in Package.MetadataProjects)
                {
                    if (proj == null)
                        continue;

                    targetNode = proj.FindNodeByFullName(metadataFullName);
                    if (targetNode != null)
                        break;
                }
                // When no project holds the name, the command ends without any message.
                if (targetNode == null)
                    return;

                new LocateGenerateFileCmd().Execute(targetNode, ".js");
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Builds a dotted name from the file's path relative to the parent of the Biz project
        /// folder. Returns null when the path is empty or no Biz project contains the file.
        /// </summary>
        private string GetMetadataFullNameByCsFullName(string fileFullName)
        {
            string result = null;
            if (string.IsNullOrEmpty(fileFullName))
                return result;
        
            var bizProject = GetBizProjectBySubItem(fileFullName);
            if (bizProject == null)
                return result;
            // The first GetDirectoryName gives the project folder and the second gives its parent,
            // so the relative path starts with the project folder name.
            var bizProjectFullName = Path.GetDirectoryName(Path.GetDirectoryName(bizProject.FullName));
            var relativePath = fileFullName.Substring(bizProjectFullName.Length).Trim(Path.DirectorySeparatorChar);
            relativePath = relativePath.Trim(Path.DirectorySeparatorChar);
            // Example: project C:\Src\Sales.Biz\Sales.Biz.csproj and file
            // C:\Src\Sales.Biz\Orders\Controllers\OrderUIController.cs. These give parts
            // [Sales.Biz, Orders, Controllers, OrderUIController.cs], and the loop yields
            // Sales.Orders.Order.
            var relativePathPart = relativePath.Split(Path.DirectorySeparatorChar);
            if (relativePathPart != null && relativePathPart.Length > 0)
            {
                for (int i = 0; i < relativePathPart.Length; i++)
                {
                    // A first segment ending in .Biz becomes the leading name with ".Biz" removed,
                    // for example Sales.Biz becomes Sales.
                    if (i == 0 && relativePathPart[i].EndsWith(".Biz"))
                    {
                        result = (relativePathPart[0].Replace(".Biz", ""));
                        continue;
                    }
                    // A Controllers folder is dropped only when it directly holds the file, that
                    // is, when it is the second-to-last segment.
                    if (i == relativePathPart.Length - 2 && relativePathPart[i] == "Controllers")
                    {
                        continue;
                    }
                    // The file name loses "UIController.cs", so OrderUIController.cs contributes
                    // Order.
                    if (i == relativePathPart.Length - 1 && relativePathPart[i].EndsWith(".cs"))
                    {
                        var suffix = string.Format("{0}{1}", "UIController", ".cs");
                        result = string.Format("{0}.{1}", result, relativePathPart[relativePathPart.Length - 1].Replace(suffix, ""));
                        continue;
                    }
                    // Any other folder becomes one more dotted segment of the name.
                    result = string.Format("{0}.{1}", result, relativePathPart[i]);
                }
            }
            return result;
        }

        /// <summary>
        /// Queried to decide whether the menu item shows; it hides when there is no active
        /// document.
        /// </summary>
        protected override bool CommandVisible()
        {
            if (this.activeDocument == null)
                return false;
            string activeDocumentFullName = this.activeDocument.FullName;
            if (IsUIController(activeDocumentFullName))
                return true;
            return false;
        }

        /// <summary>
        /// IsUIController
        /// </summary>
        /// <param name="fileFullName"></param>
        /// <returns></returns>
        private bool IsUIController(string fileFullName)
        {
            if (string.IsNullOrEmpty(fileFullName))
                return false;

            if(!fileFullName.EndsWith(".cs"))
                return false;

            var fileName = Path.GetFileNameWithoutExtension(fileFullName);
            // Both the .cs suffix and the UIController name test are case-sensitive.
            if (fileName.EndsWith("UIController") && this.IsFromBizProject(fileFullName))
                return true;

            return false;
        }

        /// <summary>
        /// Sets the flag at the first non-metadata project named *.Biz whose items include the
        /// file; its callback returns true at that point. Any exception during the walk is caught
        /// and leaves the result false.
        /// </summary>
        private bool IsFromBizProject(string fileFullName)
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
                        if (projectItem != null && currentProject.Name.EndsWith(".Biz"))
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
        /// Same walk as IsFromBizProject, but returns the matching project itself. Returns null if
        /// nothing matches or the walk throws.
        /// </summary>
        private Project GetBizProjectBySubItem(string subItemFullName)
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
                        if (projectItem != null && currentProject.Name.EndsWith(".Biz"))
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
