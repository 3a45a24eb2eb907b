/*
 * Extension helpers for a Visual Studio designer package that walk the Solution Explorer tree, the
 * DTE and IVsSolution project lists, MSBuild project files and compiled assemblies. The
 * UIHierarchyItem helpers resolve each node to a Project, ProjectItem, Solution or SolutionFolder,
 * and the project searches use that result to decide whether to descend, recursing through
 * solution folders only. SolutionExtension builds on them to collect metadata model projects.
 * MBEProjectExtension moves a metadata package file and its EmbeddedResource entry into a
 * per-project subfolder around an MSBuild build, then moves both back. AssemblyExtension turns
 * reference names stored inside an assembly into full .dll paths beside that assembly.
 */
using VALRELIO.Studio.VSExtension.Designer.MetadataProject;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VALRELIO.Studio.VSExtension.Designer
{
    using Microsoft.VisualStudio;
    using Microsoft.VisualStudio.Project;
    using Microsoft.VisualStudio.Shell;
    using Microsoft.VisualStudio.Shell.Interop;
    using Microsoft.VisualStudio.TextManager.Interop;
    using Microsoft.Win32;
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Xml.Serialization;
    using EnvDTE;
    using System.Linq;
    using EnvDTE80;
    using VALRELIO.Runtime.Metadata.Model;
    using System.Collections.Generic;
    using VSLangProj;

    /// <summary>
    /// Each project lookup here classifies a child node with IsProjectNode or IsSolutionFolderNode,
    /// and both rely on GetProjectIntf, so a node whose object is neither a Project nor a
    /// ProjectItem wrapping one is skipped by these searches.
    /// </summary>
    internal static class UIHierarchyExtension
    {
        /// <summary>
        /// 在子节点中找指定的 Project
        /// </summary>
        /// <param name="item">UIHierarchyItem</param>
        /// <param name="name">Projec名称</param>
        /// <param name="parent"></param>
        /// <returns></returns>
        internal static EnvDTE.Project FindChildProject(this EnvDTE.UIHierarchyItem item, string name, out EnvDTE.UIHierarchyItem parent)
        {
            // The out value starts as null and is overwritten by each recursive call, so it is
            // non-null only when a match is found; it then holds the node that directly contains
            // the matching project, which may be a nested solution folder rather than the item
            // passed in.
            parent = null;
            foreach (EnvDTE.UIHierarchyItem childItem in item.UIHierarchyItems)
            {
                // A match needs a real project node and an exact, case-sensitive Name comparison;
                // a project node with another name is not searched further, so projects are found
                // only at this level or under solution folders.
                if (childItem.IsProjectNode() && childItem.Name == name)
                {
                    parent = item; return childItem.GetProjectIntf();
                }
                if (childItem.IsSolutionFolderNode())
                {
                    var childProject = childItem.FindChildProject(name, out parent);
                    if (childProject != null) return childProject;
                }
            }
            return null;
        }

        /// <summary>
        /// Same depth-first search as the overload above, returning the first matching project
        /// without reporting its container.
        /// </summary>
        internal static EnvDTE.Project FindChildProject(this EnvDTE.UIHierarchyItem item, string name)
        {
            foreach (EnvDTE.UIHierarchyItem childItem in item.UIHierarchyItems)
            {
                if (childItem.IsProjectNode() && childItem.Name == name)
                {
                    return childItem.GetProjectIntf();
                }
                if (childItem.IsSolutionFolderNode())
                {
                    var childProject = childItem.FindChildProject(name);
                    if (childProject != null) return childProject;
                }
            }
            return null;
        }


        /// <summary>
        /// 针对当前节点的下类所有的节点进行遍历（如果此节点是项目节点，否则做此功能无意义）
        /// </summary>
        /// <param name="item"></param>
        /// <param name="action"></param>
        internal static void EnumChildProject(this EnvDTE.UIHierarchyItem item, Action<EnvDTE.Project> action)
        {
            // Visits projects in tree order; projects nested in solution folders are passed to the
            // action as they are reached, at any folder depth.
            foreach (EnvDTE.UIHierarchyItem uiHierarchyItem in item.UIHierarchyItems)
            {
                if (uiHierarchyItem.IsProjectNode())
                {
                    action(uiHierarchyItem.GetProjectIntf());
                }
                if (uiHierarchyItem.IsSolutionFolderNode())
                {
                    EnumChildProject(uiHierarchyItem, action);
                }
            }
        }

        internal static void EnumChildProjectUIHierarchyItem(this EnvDTE.UIHierarchyItem item, Action<EnvDTE.UIHierarchyItem> action)
        {
            foreach (EnvDTE.UIHierarchyItem uiHierarchyItem in item.UIHierarchyItems)
            {
                if (uiHierarchyItem.IsProjectNode())
                {
                    action(uiHierarchyItem);
                }
                if (uiHierarchyItem.IsSolutionFolderNode())
                {
                    EnumChildProjectUIHierarchyItem(uiHierarchyItem, action);
                }
            }
        }

        internal static void EnumChildProjectUIHierarchyItem(this EnvDTE.UIHierarchyItem item, Func<EnvDTE.UIHierarchyItem, bool> func)
        {
            foreach (EnvDTE.UIHierarchyItem uiHierarchyItem in item.UIHierarchyItems)
            {
                // Returning true from the callback stops the loop at the current level only:
                // inside a solution folder the recursive call returns and the caller keeps
                // visiting the remaining siblings, so the callback can still run for later
                // projects.
                if (uiHierarchyItem.IsProjectNode() && func(uiHierarchyItem))
                {
                    return;
                }
                if (uiHierarchyItem.IsSolutionFolderNode())
                {
                    EnumChildProjectUIHierarchyItem(uiHierarchyItem, func);
                }
            }
        }

        internal static EnvDTE.UIHierarchyItem FindUIHierarchyItemByFileName(this EnvDTE.UIHierarchyItem uiHierarchyItem, string fileName)
        {
            // Unlike the project searches, this walks every child node depth-first, including
            // items inside projects, checking each node before its descendants.
            foreach (EnvDTE.UIHierarchyItem item in uiHierarchyItem.UIHierarchyItems)
            {
                // Only nodes backed by a ProjectItem are compared, against FileNames[0] with
                // ordinal string equality, so the path passed in must match the exact form and
                // casing the IDE reports.
                if (item.Object != null && item.Object is EnvDTE.ProjectItem && item.GetProjectItemIntf().FileNames[0] == fileName) return item;
                var result = FindUIHierarchyItemByFileName(item, fileName);
                if (result != null) return result;
            }
            return null;
        }
        internal static EnvDTE.UIHierarchyItem FindChildProjectItem(this EnvDTE.UIHierarchyItem item, string name)
        {
            // Returns the hierarchy node itself rather than its Project, with the same matching
            // and descent rules as FindChildProject.
            foreach (EnvDTE.UIHierarchyItem childItem in item.UIHierarchyItems)
            {
                if (childItem.IsProjectNode() && childItem.Name == name)
                {
                    return childItem;
                }
                if (childItem.IsSolutionFolderNode())
                {
                    var childProject = childItem.FindChildProjectItem(name);
                    if (childProject != null) return childProject;
                }
            }
            return null;
        }

        /// <summary>
        /// 获得Project接口
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        internal static EnvDTE.Project GetProjectIntf(this EnvDTE.UIHierarchyItem item)
        {
            // The node's object is unwrapped until a Project appears: a ProjectItem is replaced by
            // its Object, which lets an item wrapping a project resolve to that Project; any other
            // type, or null, ends the loop with null.
            var obj = item.Object;
            while (!(obj is EnvDTE.Project) && obj != null)
            {
                if (obj is EnvDTE.ProjectItem)
                {
                    obj = (obj as EnvDTE.ProjectItem).Object;
                    continue;
                }
                else
                {
                    obj = null;
                }
            }
            return obj as EnvDTE.Project;
        }

        /// <summary>
        /// 获得ProjectItem接口
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        internal static EnvDTE.ProjectItem GetProjectItemIntf(this EnvDTE.UIHierarchyItem item)
        {
            // The node's object is returned only when it is itself a ProjectItem; any other object
            // makes the loop set it to null, so the result is null.
            var obj = item.Object;
            while (!(obj is EnvDTE.ProjectItem) && obj != null)
            {
                if (obj is EnvDTE.ProjectItem)
                {
                    obj = (obj as EnvDTE.ProjectItem).Object;
                    continue;
                }
                else
                {
                    obj = null;
                }
            }
            return obj as EnvDTE.ProjectItem;
        }

        /// <summary>
        /// 获得Solution接口
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        internal static EnvDTE.Solution GetSolutionIntf(this EnvDTE.UIHierarchyItem item)
        {
            return item.Object as EnvDTE.Solution;
        }

        /// <summary>
        /// 获得SolutionFolder接口
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        internal static EnvDTE80.SolutionFolder GetSolutionFolderIntf(this EnvDTE.UIHierarchyItem item)
        {
            var project = item.GetProjectIntf();
            // Solution folders surface in DTE as Project objects whose Kind is
            // vsProjectKindSolutionItems, and their Object carries the SolutionFolder interface.
            if (project != null && project.Kind == EnvDTE.Constants.vsProjectKindSolutionItems)
            {
                return project.Object as EnvDTE80.SolutionFolder;
            }
            return null;
        }

        /// <summary>
        /// 当前节点是否是项目节点
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        internal static bool IsProjectNode(this EnvDTE.UIHierarchyItem item)
        {
            var project = item.GetProjectIntf();
            // Project and solution-folder nodes are told apart only by Kind, so exactly one of
            // IsProjectNode and IsSolutionFolderNode is true for a node that resolves to a
            // Project, and both are false otherwise.
            return project != null && project.Kind != EnvDTE.Constants.vsProjectKindSolutionItems;
        }

        internal static bool IsSolutionFolderNode(this EnvDTE.UIHierarchyItem item)
        {
            var project = item.GetProjectIntf();
            return project != null && project.Kind == EnvDTE.Constants.vsProjectKindSolutionItems;
        }

        internal static bool IsSolutionNode(this EnvDTE.UIHierarchyItem item)
        {
            var solution = item.GetSolutionIntf();
            return solution != null;
        }
    }

    internal static class DirectoryExtension
    {
        internal static void Copy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);
            DirectoryInfo[] dirs = dir.GetDirectories();
            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourceDirName);
            }

            // Create the destination directory if it doesn't exist

            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            // Get the files in the directory and copy them to the new location

            FileInfo[] files = dir.GetFiles();
            // Files already present at the destination are left as they are rather than
            // overwritten, so copying into an existing folder merges the two trees.
            foreach (FileInfo file in files)
            {
                string temppath = Path.Combine(destDirName, file.Name);
                if (!File.Exists(temppath))
                {
                    file.CopyTo(temppath, false);
                }
            }

            // If copying subdirectories, copy them and their contents to new location

            if (copySubDirs)
            {
                // Each subdirectory is copied recursively into a same-named folder under the
                // destination, keeping the same no-overwrite rule for its files.
                foreach (DirectoryInfo subdir in dirs)
                {
                    string temppath = Path.Combine(destDirName, subdir.Name);
                    Copy(subdir.FullName, temppath, copySubDirs);
                }
            }
        }
    }

    /// <summary>
    /// 针对Solution的扩展方法
    /// </summary>
    internal static class SolutionExtension
    {
        /// <summary>
        /// 得到当前解决方案下所有项目（包括数据模型工程和传统程序项目）
        /// </summary>
        /// <param name="solution"></param>
        /// <returns></returns>
        public static EnvDTE.Project[] GetProjects(this IVsSolution solution)
        {
            List<EnvDTE.Project> list = new List<EnvDTE.Project>();
            // Returns an empty array rather than null when there is no solution, and likewise when
            // no enumerator comes back.
            if (solution == null)
            {
                return list.ToArray();
            }
            IEnumHierarchies ppenum;
            Guid empty = Guid.Empty;
            // Every project (EPF_ALLPROJECTS) is enumerated, with Guid.Empty as the type filter.
            // The filter applies to every project type.
            solution.GetProjectEnum((uint)__VSENUMPROJFLAGS.EPF_ALLPROJECTS, ref empty, out ppenum);//得到当前解决方案下所有项目
            if (ppenum != null)
            {
                uint pceltFetched = 0;
                // A one-element buffer is reused, so each Next call places a single hierarchy in
                // slot 0.
                IVsHierarchy[] ppHierarchy = new IVsHierarchy[1];
                // Next returns S_OK while a hierarchy was fetched, so the loop ends at the
                // first other result.
                while (ppenum.Next(1, ppHierarchy, out pceltFetched) == VSConstants.S_OK)//遍历所有项目
                {
                    object extObject;
                    // Only hierarchies whose root ExtObject is an EnvDTE.Project are collected.
                    // Anything else is skipped silently.
                    ppHierarchy[0].GetProperty(VSConstants.VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_ExtObject, out extObject);//得到项目
                    if (extObject is EnvDTE.Project)
                    {
                        list.Add((EnvDTE.Project)extObject);
                    }
                }
            }
            return list.ToArray();
        }


        /// <summary>
        /// 得到当前解决方案下所有数据模型项目
        /// </summary>
        /// <param name="solution"></param>
        /// <returns></returns>

        internal static MetadataProjectNode[] GetMetdataProjects(this Solution solution)
        {
            if (solution == null || !solution.IsOpen)
            {
                return new MetadataProjectNode[0];
            }
            List<MetadataProjectNode> list = new List<MetadataProjectNode>();
            // Solution Explorer's first top-level entry is taken as the solution node; the
            // collection is 1-based, so Item(1) is that entry, and an empty tree leaves nothing to
            // scan.
            if (DesignerPackage.Instance.DTE2.ToolWindows.SolutionExplorer.UIHierarchyItems.Count == 0)
            {
                return new MetadataProjectNode[0];
            }
            UIHierarchyItem solutionItem = DesignerPackage.Instance.DTE2.ToolWindows.SolutionExplorer.UIHierarchyItems.Item(1);
            // Projects are reached through EnumChildProject, so metadata projects inside solution
            // folders at any depth are included, and each one is stored as its MetadataProjectNode
            // object.
            solutionItem.EnumChildProject(delegate(EnvDTE.Project project)
            {
                if (project.IsMetadataProject())
                {
                    list.Add(project.Object as MetadataProjectNode);
                }
            });
            return list.ToArray();
        }

        internal static EnvDTE.Project FindProject(this Solution solution, string projectFullName)
        {
            if (solution != null)
            {
                // Compares FullName exactly and case-sensitively against the entries of
                // Solution.Projects; null comes back when the solution is null or nothing matches.
                foreach (EnvDTE.Project item in solution.Projects)
                {
                    if (item.FullName == projectFullName) return item;
                }
            }
            return null;
        }
    }

    internal static class ProjectExtension
    {

        internal static EnvDTE.ProjectItem FindProjectItemByFile(this ProjectItems items, string itemFileName)
        {
            // Depth-first: an item is checked before its children, and the first item whose
            // FileNames[0] equals the argument wins. Items with no files are not compared, but
            // their children are still searched.
            foreach (EnvDTE.ProjectItem item in items)
            {
                if (item.FileCount > 0 && item.FileNames[0] == itemFileName) return item;
                var findItem = FindProjectItemByFile(item.ProjectItems, itemFileName);
                if (findItem != null) return findItem;
            }
            return null;
        }

        /// <summary>
        /// 当前项目是否是数据模型工程
        /// </summary>
        /// <param name="project"></param>
        /// <returns></returns>
        internal static bool IsMetadataProject(this EnvDTE.Project project)
        {
            // A project counts as a metadata model project only when its automation Object is the
            // package's MetadataProjectNode.
            var projectNode = project.Object;
            return projectNode != null && projectNode is MetadataProjectNode;
        }

        internal static bool IsSolutionFolderNode(this EnvDTE.Project project)
        {
            return project != null && project.Kind == EnvDTE.Constants.vsProjectKindSolutionItems;
        }

        internal static bool HasProjectItemByFile(this ProjectItems items, string itemFileName)
        {
            return FindProjectItemByFile(items, itemFileName) != null;
        }

        internal static EnvDTE.ProjectItem FindProjectItemByName(this ProjectItems items, string name)
        {
            // Same depth-first order as FindProjectItemByFile, matching on Name with exact
            // equality, so the first item of that name anywhere in the tree is returned.
            foreach (EnvDTE.ProjectItem item in items)
            {
                if (item.Name == name) return item;
                var findItem = FindProjectItemByName(item.ProjectItems, name);
                if (findItem != null) return findItem;
            }
            return null;
        }

        internal static bool HasProjectItemByName(this ProjectItems items, string name)
        {
            return FindProjectItemByName(items, name) != null;
        }

        /// <summary>
        /// 编译整个项目单位
        /// </summary>
        /// <param name="project"></param>
        /// <returns></returns>
        internal static bool Build(this EnvDTE.Project project)
        {
            // A fresh MSBuild ProjectCollection loads the project file from disk rather than
            // through the IDE. Its Configuration global property is set to the solution's active
            // configuration name, so the build uses that configuration, and MSBuild's success flag
            // is returned.
            Microsoft.Build.Evaluation.ProjectCollection pc = new Microsoft.Build.Evaluation.ProjectCollection();
            pc.SetGlobalProperty("Configuration", DesignerPackage.Instance.DTE2.Solution.SolutionBuild.ActiveConfiguration.Name);
            var proj = pc.LoadProject(project.FullName);
            return proj.Build();
        }

        /// <summary>
        /// 获取项目的输出路径
        /// </summary>
        /// <param name="project"></param>
        /// <returns></returns>
        internal static string GetDebugOutputPath(this EnvDTE.Project project)
        {
            // The project is evaluated without global properties, so OutputPath comes from
            // whatever the project file yields by default rather than from the IDE's active
            // configuration. It is then combined with the project folder: C:\src\App\App.csproj
            // with bin\Debug\ gives C:\src\App\bin\Debug\.
            var cs = new Microsoft.Build.Evaluation.ProjectCollection();
            var p = cs.LoadProject(project.FullName);
            var outoutPath = p.GetPropertyValue("OutputPath");
            var dir = System.IO.Path.GetDirectoryName(project.FullName);
            return System.IO.Path.Combine(dir, outoutPath);
        }

        /// <summary>
        /// 获取项目的输出路径
        /// </summary>
        /// <param name="project"></param>
        /// <returns></returns>
        internal static string GetOutputPath(this EnvDTE.Project project)
        {
            // Reads OutputPath from the IDE's active configuration instead. A relative value is
            // resolved against the project folder, and an absolute one comes back unchanged from
            // Path.Combine.
            var outoutPath = project.ConfigurationManager.ActiveConfiguration.Properties.Item("OutputPath").Value.ToString();
            var dir = System.IO.Path.GetDirectoryName(project.FullName);
            return System.IO.Path.Combine(dir, outoutPath);
        }

        internal static string GetProjectGuid(this EnvDTE.Project project)
        {
            // Returns the part of UniqueName that follows its first Name.Length characters;
            // Substring throws when UniqueName is shorter than Name.
            return project.UniqueName.Substring(project.Name.Length);
        }

        /// <summary>
        /// 得到数据模型项目的引用路径集合
        /// </summary>
        /// <param name="project"></param>
        /// <returns></returns>

        internal static IList<Microsoft.VisualStudio.Project.ReferenceNode> GetReferenceNodes(this EnvDTE.Project project)
        {
            // Yields null for any project that is not a metadata model project; otherwise the list
            // comes straight from the MetadataProjectNode.
            if (project.Object != null && project.Object is MetadataProjectNode)
            {
                var rootnode = project.Object as MetadataProjectNode;
                if (rootnode != null)
                {
                    return rootnode.GetReferenceNodes();
                }
            }
            return null;
        }

        internal static string GetDirectoryPath(this EnvDTE.Project project)
        {
            // Cuts the full path at its last directory separator, so C:\src\App\App.csproj becomes
            // C:\src\App; a path with no separator makes LastIndexOf return -1 and Remove throw.
            return project.FullName.Remove(project.FullName.LastIndexOf(System.IO.Path.DirectorySeparatorChar));
        }
    }

    internal static class VsProjectExtension
    {
        /// <summary>
        /// 得到指定引用
        /// </summary>
        /// <param name="project"></param>
        /// <param name="refFullPath">引用路径</param>
        /// <returns>指定引用</returns>
        internal static VSLangProj.Reference FindReference(this VSLangProj.VSProject project, string refFullPath)
        {
            // References is a 1-based collection, hence the loop from 1 to Count inclusive. The
            // match is an ordinal, case-sensitive Equals on Reference.Name, not on a file path.
            if (project.References.Count > 0)
            {
                for (int i = 1; i <= project.References.Count; i++)
                {
                    VSLangProj.Reference reference = project.References.Item(i);
                    if (reference != null && reference.Name.Equals(refFullPath))
                    {
                        return reference;
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// 检查目标程序集是否已经被正确引用.
        /// </summary>
        /// <param name="project"></param>
        /// <param name="referenceName"></param>
        /// <returns>True : 已引用,False:未被引用</returns>
        internal static bool IsExistReference(this VSLangProj.VSProject project, string referenceName)
        {
            // Same scan as FindReference, reporting only whether a Reference with that exact Name
            // exists.
            if (project.References.Count > 0)
            {
                for (int i = 1; i <= project.References.Count; i++)
                {
                    VSLangProj.Reference reference = project.References.Item(i);
                    if (reference != null && reference.Name.Equals(referenceName))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }

    /// <summary>
    /// The package file name is built from the MetadataModel enum name as name, then .metadata,
    /// then the lowercased name, giving MetadataModel.metadata.metadatamodel. It serves both as a
    /// path relative to the project folder and as the Include of the package's EmbeddedResource
    /// item.
    /// </summary>
    internal static class MBEProjectExtension
    {
        /// <summary>
        /// 数据模型打包文件的包含路径
        /// </summary>
        private static string packagesInclude = string.Format("{0}{1}.{2}", RootObjectType.MetadataModel.ToString(), ".Metadata".ToLower(), RootObjectType.MetadataModel.ToString().ToLower());

        /// <summary>
        /// 获得数据模型项目的输出路径
        /// </summary>
        /// <param name="project"></param>
        /// <returns></returns>
        internal static string GetOutputPath(this Microsoft.Build.Evaluation.Project project)
        {
            // Same resolution as ProjectExtension.GetOutputPath, but OutputPath comes from this
            // MSBuild evaluation, whose global properties decide which configuration applies.
            var outoutPath = project.GetPropertyValue("OutputPath");
            var dir = System.IO.Path.GetDirectoryName(project.FullPath);
            return System.IO.Path.Combine(dir, outoutPath);
        }

        internal static bool BuildNoNameSpace(this Microsoft.Build.Evaluation.Project project)
        {
            // Only a project with an empty or whitespace RootNamespace goes through the package
            // swap and build; any other project is left untouched and false is returned.
            bool buildOK = false;
            var rootNamespace = project.GetPropertyValue("RootNamespace");
            if (string.IsNullOrWhiteSpace(rootNamespace))
            {
                var projName = System.IO.Path.GetFileName(project.FullPath).Replace(".Metadata.mdproj", "");
                try
                {
                    #region 在打包文件的根目录下创建子目录 x_Metadata
                    // Before building, the package's EmbeddedResource entry at the project root is
                    // swapped for one inside a subfolder named after the project, and the file is
                    // moved there. For example, Sales.Metadata.mdproj embeds
                    // Sales\MetadataModel.metadata.metadatamodel during the build.
                    var oldPackageEmbedded = project.GetPackagesEmbeddedResource(packagesInclude);
                    if (oldPackageEmbedded != null) project.RemoveItem(oldPackageEmbedded);

                    //向本数据模型的打包文件创建文件夹(子包)
                    project.AddPackagesEmbeddedResource(project.GetNewPackagesRelativePath());

                    var packFileDir = System.IO.Path.GetDirectoryName(project.GetNewPackagesFilePath());
                    if (!System.IO.Directory.Exists(packFileDir)) System.IO.Directory.CreateDirectory(packFileDir);

                    // File.Move throws if the source is missing or the target already exists; such
                    // failures are caught below and rethrown with the project name.
                    System.IO.File.Move(project.GetPackagesFilePath(), project.GetNewPackagesFilePath());
                    #endregion

                    #region 执行编译
                    // The build runs while the swapped item and moved file are in place; on
                    // success a line naming the project is written to the package output.
                    buildOK = project.Build();
                    if (buildOK)
                    {
                        DesignerPackage.Instance.WriteLineOutput(string.Format("项目[{0}]生成成功", System.IO.Path.GetFileNameWithoutExtension(project.FullPath)), false);
                    }
                    #endregion
                }
                catch (Exception ex)
                {
                    // Rethrown as a plain Exception that carries only the project name and the
                    // original message.
                    throw new Exception(string.Format("{0}编译失败:{1}", System.IO.Path.GetFileNameWithoutExtension(project.FullPath), ex.Message));
                }
                finally
                {
                    #region 在打包文件的根目录下删除子目录 x_Metadata
                    // Runs after both success and failure. It removes the subfolder item, restores
                    // the root include, moves the file back and deletes the subfolder with its
                    // contents, returning project and disk to their earlier layout when each step
                    // succeeds.
                    var newPackageEmbedded = project.GetPackagesEmbeddedResource(project.GetNewPackagesRelativePath());
                    if (newPackageEmbedded != null) project.RemoveItem(newPackageEmbedded);

                    project.AddPackagesEmbeddedResource(packagesInclude);

                    //移动文件
                    System.IO.File.Move(project.GetNewPackagesFilePath(), project.GetPackagesFilePath());

                    var newPackDir = System.IO.Path.GetDirectoryName(project.GetNewPackagesFilePath());
                    if (System.IO.Directory.Exists(newPackDir)) System.IO.Directory.Delete(newPackDir, true);
                    #endregion
                }
            }

            return buildOK;
        }

        /// <summary>
        /// 向项目添加作为嵌入资源的项目项
        /// </summary>
        /// <param name="project"></param>
        /// <param name="include"></param>
        /// <returns></returns>
        internal static Microsoft.Build.Evaluation.ProjectItem AddPackagesEmbeddedResource(this Microsoft.Build.Evaluation.Project project, string include)
        {
            // The added item is hidden in the IDE (Visible False), marked SubType Content, and
            // records its include as LogicPath. Only the first item that AddItem returns is
            // configured and returned; null is returned when there is none.
            var items = project.AddItem("EmbeddedResource", include);
            if (items != null && items.Count > 0)
            {
                var item = items.First();
                item.SetMetadataValue("Visible", "False");
                item.SetMetadataValue("SubType", "Content");
                item.SetMetadataValue("LogicPath", include);

                return item;
            }
            return null;
        }

        /// <summary>
        /// 获得项目下的打包文件资源项
        /// </summary>
        /// <param name="project"></param>
        /// <param name="include">打包文件的名称</param>
        /// <returns></returns>
        internal static Microsoft.Build.Evaluation.ProjectItem GetPackagesEmbeddedResource(this Microsoft.Build.Evaluation.Project project, string include)
        {
            // Looks up by evaluated Include regardless of item type and returns the first match,
            // or null.
            var items = project.GetItemsByEvaluatedInclude(include);
            if (items != null && items.Count > 0)
            {
                return items.First();
            }
            return null;
        }

        /// <summary>
        /// 得到打包文件的路径
        /// </summary>
        /// <param name="project"></param>
        /// <returns></returns>
        private static string GetPackagesFilePath(this Microsoft.Build.Evaluation.Project project)
        {
            // Resolves the package at the project root, for example
            // C:\src\Sales\MetadataModel.metadata.metadatamodel for a project in C:\src\Sales.
            return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(project.FullPath), packagesInclude);
        }

        private static string GetNewPackagesFilePath(this Microsoft.Build.Evaluation.Project project)
        {
            return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(project.FullPath), GetNewPackagesRelativePath(project));
        }

        private static string GetNewPackagesRelativePath(this Microsoft.Build.Evaluation.Project project)
        {
            // Strips .Metadata.mdproj from the project file name to get the subfolder name;
            // Replace is case-sensitive and removes every occurrence.
            var projName = System.IO.Path.GetFileName(project.FullPath).Replace(".Metadata.mdproj", "");
            return System.IO.Path.Combine(projName, packagesInclude);
        }

        /// <summary>
        /// 判定项目是否为数据模型工程类型
        /// </summary>
        /// <param name="project"></param>
        /// <returns></returns>
        internal static bool IsMetadataProject(this Microsoft.Build.Evaluation.Project project)
        {
            // Compares the trailing characters, as many as .Metadata.mdproj has, without regard to
            // case; Substring throws when the path is shorter than that suffix.
            var projFileExtension = project.FullPath.Substring(project.FullPath.Length - ".Metadata.mdproj".Length);
            return string.Compare(projFileExtension, ".Metadata.mdproj", true) == 0;
        }
    }

    internal static class AssemblyExtension
    {
        /// <summary>
        /// 获得程序集对应的数据模型元数据互操作的程序集路径
        /// </summary>
        /// <param name="assembly"></param>
        /// <returns></returns>

        internal static string[] GetMetadataRefAssemblyPaths(this Assembly assembly)
        {
            List<string> list = new List<string>();
            // Each reference name becomes a .dll path in the folder of the assembly's Location:
            // C:\bin\A.dll with names B;C gives C:\bin\B.dll and C:\bin\C.dll. With no names the
            // result is an empty array.
            var refAssemblyRefFullNames = assembly.GetMetadataRefAssemblyRefFullNames();
            if (refAssemblyRefFullNames != null && refAssemblyRefFullNames.Length > 0)
            {
                foreach (var item in refAssemblyRefFullNames)
                {
                    list.Add(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(assembly.Location), string.Format("{0}.dll", item)));
                }
            }
            return list.ToArray();
        }
        /// <summary>
        /// 获得当前程序集引用的其他数据模型超作用的程序集名称
        /// </summary>
        /// <param name="assembly"></param>
        /// <returns></returns>

        internal static string[] GetMetadataRefAssemblyRefFullNames(this Assembly assembly)
        {
            // Reference names are read from the first AssemblyConfigurationAttribute found; null
            // means there is no such attribute or its Configuration is empty.
            var objs = assembly.GetCustomAttributes(false);
            foreach (var attr in objs)
            {
                if (attr != null && attr is AssemblyConfigurationAttribute)
                {
                    var configStr = (attr as AssemblyConfigurationAttribute).Configuration;
                    if (string.IsNullOrEmpty(configStr)) return null;
                    if (configStr.Length == 1) return new string[] { configStr };
                    // Split on ';' keeps empty entries, so a trailing separator produces an empty
                    // name.
                    return configStr.Split(';');
                }
            }
            return null;
        }


              internal static string[] GetMetadataAssemblyInfoRefFullPaths(this Assembly assembly)
        {
            List<string> list = new List<string>();
            // Names from the embedded MetadataAssemblyInfo resource come first; the
            // AssemblyConfigurationAttribute list is used only when that resource or its
            // AssemblyReferences value is missing.
            var refAssemblyRefFullNames = assembly.GetMetadataAssemblyInfoRefFullNames();
            if (refAssemblyRefFullNames == null)
            {
                refAssemblyRefFullNames = assembly.GetMetadataRefAssemblyRefFullNames();
            }
            
            if (refAssemblyRefFullNames != null && refAssemblyRefFullNames.Length > 0)
            {
                foreach (var item in refAssemblyRefFullNames)
                {
                    list.Add(Path.Combine(Path.GetDirectoryName(assembly.Location), string.Format("{0}.dll", item)));
                }
            }
            return list.ToArray();
        }


              internal static string[] GetMetadataAssemblyInfoRefFullNames(this Assembly assembly)
        {
            var assemblyInfo = assembly.GetMetadataAssemblyInfo();
            if (assemblyInfo == null) return null;
            if (string.IsNullOrEmpty(assemblyInfo.AssemblyReferences)) return null;
            // Empty entries are dropped here, unlike in the split of the configuration attribute.
            return assemblyInfo.AssemblyReferences.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
        }

        internal static MetadataAssemblyInfo GetMetadataAssemblyInfo(this Assembly assembly)
        {
            if (assembly == null) return null;
            // The exact resource name is tried first; failing that, the first resource whose name
            // ends with MetadataAssemblyInfo.xml, ignoring case, is used, which covers names with
            // a namespace prefix. The stream is then deserialized with XmlSerializer, which throws
            // on XML that does not fit MetadataAssemblyInfo.
            Stream stream = assembly.GetManifestResourceStream("MetadataAssemblyInfo.xml");
            if (stream == null)
            {
                string[] resNames = assembly.GetManifestResourceNames();
                var realName = resNames.FirstOrDefault(resName => resName.EndsWith("MetadataAssemblyInfo.xml",
                            StringComparison.InvariantCultureIgnoreCase) || string.Compare(resName, "MetadataAssemblyInfo.xml", true) == 0);
                if (realName == null)
                {
                    return null;
                }
                stream = assembly.GetManifestResourceStream(realName);
            }
            if (stream == null) return null;
            XmlSerializer serializer = new XmlSerializer(typeof(MetadataAssemblyInfo));
            return (MetadataAssemblyInfo)serializer.Deserialize(stream);
        }

        internal static string[] GetCurrentAndRefAssemblyFullPath(this Assembly assembly)
        {
            List<string> list = new List<string>();
            var refpaths = assembly.GetMetadataAssemblyInfoRefFullPaths();
            if (refpaths != null && refpaths.Length > 0)
            {
                list.AddRange(refpaths);
            }
            // The assembly's own location is appended after its references unless an entry already
            // equals it, ignoring case, so it appears only once.
            if (!list.Any(item => string.Compare(item,assembly.Location,true) == 0))
            {
                list.Add(assembly.Location);
            }
            return list.ToArray();
        }
    }

    /// <summary>
    /// 对 IVsHierarchy 的扩展业务
    /// </summary>
    internal static class IVsHierarchyExtension
    {
        /// <summary>
        /// 是否是数据模型项目节点
        /// </summary>
        /// <param name="vsHierarchy"></param>
        /// <returns></returns>

        internal static bool IsMetadataProjectNode(this IVsHierarchy vsHierarchy)
        {
            // Only hierarchies implementing IVsProject3 are checked. The root document path must
            // end with .Metadata.mdproj under a case-sensitive EndsWith, unlike the MSBuild check,
            // and any exception from the lookup is swallowed, giving false.
            IVsProject3 proj3 = vsHierarchy as IVsProject3;
            try
            {
                if (proj3 != null)
                {
                    string projectPath = string.Empty;
                    ErrorHandler.ThrowOnFailure(proj3.GetMkDocument(VSConstants.VSITEMID_ROOT, out projectPath));
                    if (!string.IsNullOrEmpty(projectPath) && projectPath.EndsWith(".Metadata.mdproj"))
                        return true;
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// 获得当前对象的完整路径
        /// </summary>
        /// <param name="vsHierarchy"></param>
        /// <returns></returns>
        internal static string GetMetadataProjectFullName(this IVsHierarchy vsHierarchy)
        {
            // Returns the root document path reported by IVsProject3, or null when the hierarchy
            // lacks that interface or the lookup throws.
            IVsProject3 proj3 = vsHierarchy as IVsProject3;
            try
            {
                if (proj3 != null)
                {
                    string projectPath = string.Empty;
                    ErrorHandler.ThrowOnFailure(proj3.GetMkDocument(VSConstants.VSITEMID_ROOT, out projectPath));
                    return projectPath;
                }
            }
            catch { }

            return null;
        }
    }
}
