/*
 * Maintains a metadata project's references and keeps its designtime engine in step with them.
 * Each of the four creation overrides builds an assembly or project reference node and throws when
 * the reference's name equals the current project's. It then registers the referenced assembly
 * path, or the matching project's engine, with this project's engine, and compares metadata full
 * names between the project folder and the reference folder. Any duplicates are written one per
 * line to the "Studio" output pane. The name check runs before registration, so a rejected
 * reference never reaches the engine.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using EnvDTE;
using VALRELIO.Studio.Metadata.Engine;
using Microsoft.VisualStudio.Project;
using Microsoft.VisualStudio.Shell.Interop;

namespace VALRELIO.Studio.VSExtension.Designer.MetadataProject
{
    /// <summary>
    /// 元数据工程的“引用”节点
    /// </summary>
    public class MetadataProjectRefContainerNode : ReferenceContainerNode
    {
        /// <summary>
        /// 构造
        /// </summary>
        public MetadataProjectRefContainerNode(ProjectNode root) : base(root) { }

        /// <summary>
        /// Compares the path with the ProjectFolder of each metadata project known to
        /// DesignerPackage, ignoring case and trailing separators, so "C:\Work\Demo\" matches
        /// "c:\work\demo". The first match's engine is added as a referenced engine under this
        /// path, and no match adds nothing.
        /// </summary>
        public void AddRefProject(string path)
        {
            foreach (var project in DesignerPackage.Instance.MetadataProjects)
            {
                string oneProjectAssemblyOutputFolder = project.ProjectFolder.TrimEnd(Path.DirectorySeparatorChar).ToLower();
                string referenceAssembyFilePath = path.TrimEnd(Path.DirectorySeparatorChar).ToLower();
                if (referenceAssembyFilePath == oneProjectAssemblyOutputFolder)
                {
                    this.GetStudioContext().Engine.AddRefEngine(path, project.StudioContext.Engine);
                    break;
                }
            }

        }

        private void AddRefAssembly(string assembly)
        {
            this.GetStudioContext().Engine.AddRefAssembly(assembly);
        }

        /// <summary>
        /// 创建程序集引用节点
        /// </summary>
        /// <param name="element">节点所在的Outline XML元素</param>
        /// <returns>程序集引用节点</returns>
        protected override AssemblyReferenceNode CreateAssemblyReferenceNode(ProjectElement element)
        {
            // The exceptions caught below are only traced and leave node null, making the method
            // return null; any other exception propagates to the caller.
            MetadataAssemblyReferenceNode node = null;
            try
            {
                node = new MetadataAssemblyReferenceNode(this.ProjectMgr, element);
            }
            catch (ArgumentNullException exc)
            {
                Trace.WriteLine("Exception : " + exc.Message);
            }
            catch (FileNotFoundException fnf)
            {
                Trace.WriteLine("Exception : " + fnf.Message);
            }
            catch (BadImageFormatException bif)
            {
                Trace.WriteLine("Exception : " + bif.Message);
            }
            catch (FileLoadException floadException)
            {
                Trace.WriteLine("Exception : " + floadException.Message);
            }
            catch (System.Security.SecurityException secException)
            {
                Trace.WriteLine("Exception : " + secException.Message);
            }
            if (node == null)
            {
                return null;
            }
            // The rejection message names the last backslash-separated segment of the reference
            // Url, which is the file name.
            if (CheckSameReferenseName(node))
            {
                throw new Exception(string.Format("引用程序集：{0}与当前工程重名，无法添加！",
                                                   node.Url.Split('\\').Last()));
            }
            AddRefAssembly(node.Url);
            CheckSameMetadataFullName(node);
            return node;
        }

        /// <summary>
        /// 创建程序集引用节点
        /// </summary>
        /// <param name="fileName">程序集的文件名</param>
        /// <returns>程序集引用节点</returns>
        protected override AssemblyReferenceNode CreateAssemblyReferenceNode(string fileName)
        {
            // Behaves like the element overload, but builds the reference from a file name.
            MetadataAssemblyReferenceNode node = null;
            try
            {
                node = new MetadataAssemblyReferenceNode(this.ProjectMgr, fileName);
            }
            catch (ArgumentNullException exc)
            {
                Trace.WriteLine("Exception : " + exc.Message);
            }
            catch (FileNotFoundException fnf)
            {
                Trace.WriteLine("Exception : " + fnf.Message);
            }
            catch (BadImageFormatException bif)
            {
                Trace.WriteLine("Exception : " + bif.Message);
            }
            catch (FileLoadException floadException)
            {
                Trace.WriteLine("Exception : " + floadException.Message);
            }
            catch (System.Security.SecurityException secException)
            {
                Trace.WriteLine("Exception : " + secException.Message);
            }

            if (node == null)
            {
                return null;
            }
            if (CheckSameReferenseName(node))
            {
                throw new Exception(string.Format("引用程序集：{0}与当前工程重名，无法添加！",
                                                   node.Url.Split('\\').Last()));
            }
            AddRefAssembly(node.Url);
            CheckSameMetadataFullName(node);

            return node;
        }

        /// <summary>
        /// 创建项目引用节点
        /// </summary>
        protected override ProjectReferenceNode CreateProjectReferenceNode(
            VSCOMPONENTSELECTORDATA selectorData)
        {
            // If the base returns null, the name check gives false, the folder is empty and the
            // duplicate report is empty. AddRefProject then matches no project with a non-empty
            // folder, so a null node passes through silently.
            ProjectReferenceNode node = base.CreateProjectReferenceNode(selectorData);
            if (CheckSameReferenseName(node))
            {
                throw new Exception(string.Format("引用程序集：{0}与当前工程重名，无法添加！",
                                                   node.Url.Split('\\').Last()));

            }
            // The folder of the referenced project is passed, not its file path, because
            // AddRefProject compares against ProjectFolder.
            AddRefProject(GetProjRefNodeFolder(node));
            CheckSameMetadataFullName(node);
            return node;
        }

        /// <summary>
        /// 创建项目引用节点
        /// </summary>
        protected override ProjectReferenceNode CreateProjectReferenceNode(ProjectElement element)
        {
            ProjectReferenceNode node = base.CreateProjectReferenceNode(element);
            if (CheckSameReferenseName(node))
            {
                throw new Exception(string.Format("引用程序集：{0}与当前工程重名，无法添加！",
                                                   node.Url.Split('\\').Last()));
            }
            AddRefProject(GetProjRefNodeFolder(node));
            CheckSameMetadataFullName(node);

            return node;
        }

        /// <summary>
        /// Duplicates are only reported; they do not block or remove the reference.
        /// </summary>
        private void CheckSameMetadataFullName(ReferenceNode referenceNode)
        {
            var sameItems = GetSameMetadataFullName(referenceNode);
            SetOutputWindowState(sameItems);
        }

        public string GetSameMetadataFullName(ReferenceNode referenceNode)
        {
            if (referenceNode == null) return string.Empty;
            var outputSameItem = new StringBuilder();

            //项目名称空间
            IMetadataDesigntimeEngine engine = this.ProjectMgr.GetStudioContext().Engine;

            // The engine returns the metadata full names found under the given folder; the same
            // call is used for the reference folder below.
            var projectNamespace = engine.GetFullNames(this.ProjectMgr.ProjectFolder);

            string referenceNode_ProjFolder = GetProjRefNodeFolder(referenceNode);
            // Reference kinds other than project or assembly give an empty folder and so produce
            // no report.
            if (string.IsNullOrEmpty(referenceNode_ProjFolder)) return string.Empty;

            string[] referenseFullNameArray = engine.GetFullNames(referenceNode_ProjFolder);

            if (projectNamespace.Length > 0 && referenseFullNameArray.Length > 0)
            {
                Array.ForEach(projectNamespace, fullName =>
                {
                    // Matching is exact and case-sensitive. If "Sales.Order" is in both lists,
                    // exactly one line is appended naming the reference, this project's caption
                    // and Sales.Order.
                    string sameFullName = referenseFullNameArray.Where(s => s.Equals(fullName)).FirstOrDefault();
                    if (!string.IsNullOrEmpty(sameFullName))
                    {
                        if (referenceNode is ProjectReferenceNode)
                        {
                            outputSameItem.AppendFormat("元数据工程引用：{0} 与工程{1}存在重复项：{2}{3}",
                                                        ((ProjectReferenceNode)referenceNode).ReferencedProjectName,
                                                        this.ProjectMgr.Caption,
                                                        sameFullName, Environment.NewLine);
                        }
                        else if (referenceNode is AssemblyReferenceNode)
                        {
                            outputSameItem.AppendFormat("元数据程序集引用：{0} 与工程{1}存在重复项：{2}{3}",
                                                        ((AssemblyReferenceNode)referenceNode).AssemblyName.ToString(),
                                                        this.ProjectMgr.Caption,
                                                        sameFullName, Environment.NewLine);
                        }
                    }
                }
                    );
            }
            return outputSameItem.ToString();
        }

        private bool CheckSameReferenseName(ReferenceNode referenceNode)
        {
            // The result starts true, so a node that is neither a project nor an assembly
            // reference counts as a clash, while null counts as none.
            bool bResult = true;
            if (referenceNode == null) return false;

            if (referenceNode is ProjectReferenceNode)
            {
                var projectNode = referenceNode as ProjectReferenceNode;
                if (!projectNode.ReferencedProjectName.Equals(this.ProjectMgr.Caption))
                    bResult = false;
            }
            else if (referenceNode is AssemblyReferenceNode)
            {
                var projectNode = referenceNode as AssemblyReferenceNode;
                // The assembly caption is compared, exactly and case-sensitively, with the caption
                // of ProjectMgr's own ProjectMgr.
                if (!projectNode.Caption.Equals(this.ProjectMgr.ProjectMgr.Caption))
                    bResult = false;
            }
            return bResult;
        }

        //获取项目或程序集引用文件夹
        public string GetProjRefNodeFolder(ReferenceNode referenceNode)
        {
            string folder = "";
            if (referenceNode is ProjectReferenceNode)
            {
                // Drops the last path segment, so "C:\Work\Demo\Demo.proj" becomes "C:\Work\Demo".
                // A Url with no separator makes LastIndexOf return -1, and Remove then throws
                // ArgumentOutOfRangeException.
                folder = referenceNode.Url.Remove(referenceNode.Url.LastIndexOf(Path.DirectorySeparatorChar));
            }
            else if (referenceNode is AssemblyReferenceNode)
            {
                // An assembly reference uses its full Url unchanged, so the engine is queried with
                // the assembly's path.
                folder = referenceNode.Url;
            }

            return folder;
        }

        /// <summary>
        /// 输出窗口信息
        /// </summary>
        /// <param name="outString">要输出的字符</param>
        public static void SetOutputWindowState(string outString)
        {
            // The pane is cleared and written only for non-empty text, so a reference without
            // duplicates leaves earlier output in place. Callers pass GetSameMetadataFullName's
            // result, which is never null.
            if (outString.Length > 0)
            {
                OutputWindowPane window = DesignerPackage.Instance.GetOutputWindow(false, "Studio");
                window.Clear();
                window.OutputString(outString.ToString());
            }
        }

    }


}
