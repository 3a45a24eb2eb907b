/*
 * Deletes a metadata project together with its companion Biz and WebSite projects, whose paths are
 * derived from the project's AssemblyName. It removes the project from the solution and the
 * navigator tree, deletes the folders on disk and saves the solution. Rename and publish fall back
 * to the base, which returns false.
 */
using System.Collections.Generic;
using VALRELIO.Studio.Controls.IStudio.Model;
using EnvDTE;
using Microsoft.Build.Evaluation;
using VALRELIO.Studio.VSExtension.Designer.MetadataProject;
using VALRELIO.Studio.VSExtension.Designer.IStudio.Projects;
using System.IO;
using Microsoft.Build.Construction;
using System.Runtime.InteropServices;

namespace VALRELIO.Studio.VSExtension.Designer.IStudio.ModuleNode.NodeProcess
{
    internal class ProjectNodeProcess : NavigatorNodeProcessBase
    {
        public ProjectNodeProcess(INavigatorNode node) : base(node) { }

        #region overrides
        protected override bool DoRename(INavigatorNode node)
        {
            return base.DoRename(node);
        }

        protected override bool DoDelete(INavigatorNode node)
        {
            MetadataNavigatorNode nodeDesigner = (node as MetadataNavigatorNode);
            VALRELIO.Studio.VSExtension.Designer.MetadataProject.MetadataProjectNode projectNode = nodeDesigner.NodeTag as MetadataProject.MetadataProjectNode;

            MetadataNavigatorNode parent = node.Parent as MetadataNavigatorNode;

            Solution solutionInner = DesignerPackage.Instance.DTE2.Solution;
            string projectPath = Path.Combine(projectNode.ProjectFolder, projectNode.ProjectFile);
            string solutionPath = Path.GetDirectoryName(solutionInner.FullName);
            Microsoft.Build.Evaluation.Project msDynSolutionProject = DynamicSynSolutionToFile.CreateMsProject(projectPath);
            
            // AssemblyName must end with ".Metadata", whose nine characters are cut off. For
            // example, "Foo.Metadata" becomes "Foo". A name shorter than nine characters makes
            // Substring throw.
            var assemblyNamePinyin = msDynSolutionProject.GetPropertyValue("AssemblyName");
            var assemblyName = assemblyNamePinyin.Substring(0, assemblyNamePinyin.Length - ".Metadata".Length);
            // For "Foo", the paths are <solution dir>/Foo.Biz/Foo.Biz.csproj and <solution
            // dir>/Foo.WebSite/Foo.WebSite.csproj.
            string bizProjPath = Path.Combine(solutionPath,assemblyName +".Biz", assemblyName + ".Biz.csproj");
            string webSiteProjPath = Path.Combine(solutionPath, assemblyName + ".WebSite", assemblyName+ ".WebSite.csproj");

            //删除部分
            if (File.Exists(bizProjPath))
            {
                // Each companion is handed to RemoveGlobalMsProject before its whole folder is
                // deleted recursively. Both steps run only if the csproj exists.
                DynamicSynSolutionToFile.RemoveGlobalMsProject(bizProjPath);
                Directory.Delete(Path.GetDirectoryName(bizProjPath), true);
            }
            if (File.Exists(webSiteProjPath))
            {
                DynamicSynSolutionToFile.RemoveGlobalMsProject(webSiteProjPath);
                Directory.Delete(Path.GetDirectoryName(webSiteProjPath), true);
            }

            //简单的项目Remove无法删除物理文件,真坑爹
            EnvDTE.ProjectItem prjItem = InternalIStudioHelper.GetDTEProjItem(projectNode);
            // Removes the project from the solution through DTE, then releases the COM wrapper if
            // the item is one.
            prjItem.Remove();
            if (Marshal.IsComObject(prjItem))
            {
                Marshal.ReleaseComObject(prjItem);
            }
            // The navigator node is removed from its parent's list directly, rather than through
            // the hierarchy events.
            parent.Nodes.Remove(node);
            // The project directory is deleted recursively only after the project has left the
            // solution.
            Directory.Delete(Path.GetDirectoryName(projectPath),true);

            //刷新下解决方案
            solutionInner.SaveAs(solutionInner.FullName);
            DynamicSynSolutionToFile.Instance.Save();
            return true;
          

        }

        protected override bool DoPublish(INavigatorNode node)
        {
            return base.DoPublish(node); 
        }
        #endregion

    }
}
