/*
 * Creates a new solution holding one metadata project copied from a template folder under the
 * package folder. CommandExecute collects a solution directory and name from a dialog, and
 * CreateProjectFromTemplete turns them into the _variables map that every later step reads. The
 * template is copied into the project folder, and its project file is renamed. Placeholder tokens
 * in the copied files are then rewritten. Finally a solution is created and saved, the project
 * file is added to it, and the project is looked up in Solution Explorer. _variables must be
 * filled before AddMetadataProjectByTemplate runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;
using VSLangProj;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.Project;
using Package = Microsoft.VisualStudio.Shell.Package;
using System.Collections.Generic;
using VALRELIO.Studio.Common.Utils;
using VALRELIO.Studio.Extensibility;
using VALRELIO.Studio.VSExtension.Designer.MetadataProject;
using VALRELIO.Studio.Controls.IStudio.Wizard.NewSolution;
namespace VALRELIO.Studio.VSExtension.Designer.Commands.IStudio
{
    internal class CreateMetadataProjectCmd : MenuCommands.MenuCommandBase
    {
        #region private members


        /// <summary>
        /// Placeholder values for one creation run, keyed ProjectRootLocation, ModuleName and
        /// ProjectName; ReplaceFileVariable turns each key K into the token $K$. Each call to
        /// CreateProjectFromTemplete replaces the whole dictionary.
        /// </summary>
        private Dictionary<string, string> _variables;

        #endregion private members

        #region overrided method

        protected override uint GetCommandID()
        {
            return PkgCmdIDList.cmdidCreateMetadataProject;
        }

        protected override void CommandExecute()
        {
            using (NewTSlnDialog newSlnDialog = new NewTSlnDialog())
            {
                if (newSlnDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // The solution name doubles as the module name: directory C:\Work with name
                    // Sales gives root C:\Work\Sales and project Sales.Metadata. Cancelling the
                    // dialog does nothing.
                    CreateProjectFromTemplete(Path.Combine(newSlnDialog.SolutionDir, newSlnDialog.SolutionName), newSlnDialog.SolutionName);
                }
            }
        }
        #endregion

        public void CreateProjectFromTemplete(string solutionFolderName,  string projectName)
        {
            _variables = new Dictionary<string, string>();
            _variables["ProjectRootLocation"] = solutionFolderName;
            _variables["ModuleName"] = projectName;
            _variables["ProjectName"] = projectName + ".Metadata";
            // The project returned by AddMetadataProjectByTemplate is discarded here.
            AddMetadataProjectByTemplate(_variables["ProjectName"]);
        }
        

        #region create metadata project

        /// <summary>
        /// Returns the new project as found in Solution Explorer, or null when it is not found or
        /// any step throws. Exceptions are caught and reported only through a status-bar message,
        /// so the caller sees just null.
        /// </summary>
        private Project AddMetadataProjectByTemplate(string projectName)
        {
            Project dstProject = null;
            try
            {

                DesignerPackage pack = (ServiceProvider as DesignerPackage);

                Package.ShowPromptInStatusBar("正在创建元数据工程");
                // The template is located relative to the package's install folder, so it has to
                // ship with the package.
                string tempFolder = Path.Combine(pack.PackageFolder, @"Templates\Projects\MetadataProject");

                // The destination is root\ProjectName, for example C:\Work\Sales\Sales.Metadata.
                string tempDstFolder = Path.Combine(_variables["ProjectRootLocation"], _variables["ProjectName"]);

                DirectoryExtension.Copy(tempFolder, tempDstFolder, true);
                //rename the prj file
                string tempPrjFile = Path.Combine(tempDstFolder, "MetadataProject.mdproj");
                string dstPrjFile = Path.Combine(tempDstFolder, _variables["ProjectName"] + ".mdproj");
                // The template's MetadataProject.mdproj is renamed to ProjectName.mdproj. If a
                // file with that name already exists in the destination, it is kept and the
                // template copy is deleted instead, so only one project file remains.
                if (!File.Exists(dstPrjFile))
                {
                    File.Move(tempPrjFile, dstPrjFile);

                }
                else
                {
                    if (File.Exists(tempPrjFile))
                        File.Delete(tempPrjFile);
                }
                // Token rewriting runs after the rename, so the .mdproj branch of
                // ReplaceFileVariable acts on the renamed project file.
                ReplaceDirVariable(tempDstFolder);
                Solution solution = Package.DTE2.Solution;

                // Creates a solution named after the module in the root folder and saves it as
                // root\ModuleName, so a solution file exists before the project is added.
                solution.Create(_variables["ProjectRootLocation"], _variables["ModuleName"]);

                solution.SaveAs(Path.Combine(_variables["ProjectRootLocation"], _variables["ModuleName"]));

                if (solution != null)
                {
                    // Passing false for the exclusive flag adds the project to the current
                    // solution instead of opening it in a new one. The second SaveAs writes the
                    // project entry into the solution file.
                    solution.AddFromFile(dstPrjFile, false);
                    solution.SaveAs(Path.Combine(_variables["ProjectRootLocation"], _variables["ModuleName"]));
                }

                // DTE collections are 1-based, so Item(1) is the first top-level node. If that
                // node is a project it is taken directly; otherwise its child project named
                // projectName is searched for.
                UIHierarchyItem selectedItem = Package.DTE2.ToolWindows.SolutionExplorer.UIHierarchyItems.Item(1);
                if (selectedItem != null)
                {
                    if (UIHierarchyExtension.IsProjectNode(selectedItem))
                    {
                        dstProject = UIHierarchyExtension.GetProjectIntf(selectedItem);
                    }
                    else
                    {
                        dstProject = UIHierarchyExtension.FindChildProject(selectedItem, projectName);
                    }
                }
                Package.ShowPromptInStatusBar("元数据工程创建成功");
            }
            catch (Exception)
            {
                Package.ShowPromptInStatusBar("元数据工程创建失败");
            }
            return dstProject;
        }

        /// <summary>
        /// Rewrites tokens in every file under dir, recursively. Files ending in .snk (any case)
        /// are skipped so the text rewrite does not touch binary key files, as is any file under a
        /// .svn or _svn folder.
        /// </summary>
        private void ReplaceDirVariable(string dir)
        {
            var files = Directory.EnumerateFiles(dir, "*.*", SearchOption.AllDirectories);
            foreach (var file in files)
            {
                if (file.ToLower().EndsWith(".snk")) continue;
                // Splitting the full path tests whole path segments. A folder named exactly .svn
                // excludes the file, but a file named a.svn.txt does not.
                if (file.Split(Path.DirectorySeparatorChar).Contains(".svn")) continue;
                if (file.Split(Path.DirectorySeparatorChar).Contains("_svn")) continue;
                ReplaceFileVariable(file);
            }
        }
        
        /// <summary>
        /// Reads the whole file as text, applies the replacements, then writes the result back over
        /// the same file.
        /// </summary>
        private void ReplaceFileVariable(string file)
        {
            string content;
            using (var fs = new FileStream(file, FileMode.Open, FileAccess.Read))
            {
                using (var sr = new StreamReader(fs))
                {
                    content = sr.ReadToEnd();
                }
            }
            // For .mdproj files (case-sensitive suffix) the $Key$ tokens are not substituted.
            // Instead, Name and RootNamespace elements are inserted right after the exact
            // OutputPath text. With ModuleName Sales this adds
            // <Name>Sales.Metadata</Name><RootNamespace>Sales</RootNamespace>. If that OutputPath
            // text is absent, nothing is inserted.
            if (file.EndsWith(".mdproj"))
            {
                StringBuilder oldStr = new StringBuilder();
                oldStr.Append(@"<OutputPath>bin\</OutputPath>");
                StringBuilder newStr = new StringBuilder();
                newStr.Append(@"<OutputPath>bin\</OutputPath>");
                newStr.Append(string.Format("<Name>{0}</Name>", _variables["ModuleName"] + ".Metadata"));
                newStr.Append(string.Format("<RootNamespace>{0}</RootNamespace>", _variables["ModuleName"]));
                content = content.Replace(oldStr.ToString(), newStr.ToString());

            }
            else
            {
                // Every other file gets each $Key$ replaced by its value, for example
                // $ProjectName$ becomes Sales.Metadata.
                foreach (KeyValuePair<string, string> pair in _variables)
                {
                    content = content.Replace(string.Format("${0}$", pair.Key), pair.Value);
                }
            }
            // Runs for every file. All occurrences within one file share one new GUID in braced
            // "B" format, and each file gets a fresh one.
            content = content.Replace("$ProjectGuid$", Guid.NewGuid().ToString("B"));
            // FileMode.Truncate opens the existing file and empties it, so shorter new content
            // leaves no tail of the old text.
            using (var fs = new FileStream(file, FileMode.Truncate, FileAccess.Write))
            {
                using (var sr = new StreamWriter(fs))
                {
                    sr.Write(content);
                }
            }
        }

        private void AddAssemblyByPath(string filePath, MetadataProjectNode metadataProject)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }

            if (metadataProject == null)
            {
                return;
            }

            MetadataProjectRefContainerNode projectReference = metadataProject.GetReferenceContainer() as MetadataProjectRefContainerNode;
            if (projectReference != null && projectReference.Object != null)
            {
                try
                {
                    VSLangProj.References assembly = projectReference.Object as VSLangProj.References;
                    var assemblyPath = filePath;
                    assembly.Add(assemblyPath);
                }
                catch (Exception)
                {
                    UIUtils.ShowPrompt(string.Format("添加程序集【{0}】失败！", Path.GetFileNameWithoutExtension(filePath)));
                }
            }
        }
        #endregion
    }
}
