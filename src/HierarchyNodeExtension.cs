/*
 * Extension methods on Visual Studio project hierarchy nodes for a metadata project. They map
 * folder nodes to namespaces and back, place and register metadata objects in the tree, search and
 * walk nodes, read and write project-level generation settings, and manage assembly references. A
 * namespace is the project's root namespace plus the folder path relative to the project folder,
 * and AddMetadataObject reverses that mapping to choose or create the folder for a new object
 * before the metadata engine in the project's StudioContext writes its file. A ConfirmResult
 * passed by ref carries a Yes-to-all or No-to-all answer across a batch, and
 * NodeCommandCenter.State decides in ResetConfirmResult when that carried answer is dropped so the
 * user is asked again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.VisualStudio.Project;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using VALRELIO.Studio.Common.Context;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Studio.VSExtension.Designer.MetadataProject;
using EnvDTE;
using VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands;
using VALRELIO.Studio.Common.Utils;


namespace VALRELIO.Studio.VSExtension.Designer
{
    #region ## HierarchyNodeExtension

    /// <summary>
    /// Holds no state of its own; the only shared state it reads or changes is
    /// NodeCommandCenter.State.
    /// </summary>
    internal static class HierarchyNodeExtension
    {
        internal static StudioContext GetStudioContext(this HierarchyNode node)
        {
            // Yields null when the node's project manager is not a MetadataProjectNode.
            return (node.ProjectMgr as MetadataProjectNode)?.StudioContext;
        }

        /// <summary>
        /// A folder node yields its own path; any other node yields the path of its nearest
        /// ancestor folder, or "" when it has none. Example: project folder "C:\P" and folder Url
        /// "C:\P\B\C\" give "B\C".
        /// </summary>
        internal static string GetRelativePath(this HierarchyNode node)
        {
            if (node is FolderNode)
                return GetFolderNodeRelativePath(node as FolderNode);
            var pNode = GetParentFolderNode(node);
            if (pNode != null)
                return GetFolderNodeRelativePath(pNode);
            return "";
        }

        internal static string GetNameSpace(this HierarchyNode node)
        {
            // Stays "" for a node with no ancestor folder, so such a node gets only the root
            // namespace.
            var subfix = "";
            if (node is FolderNode)
            {
                subfix = GetFolderNodeNamespace(node as FolderNode);
            }
            else
            {
                var pNode = GetParentFolderNode(node);
                if (pNode != null)
                    subfix = GetFolderNodeNamespace(pNode);
            }

            // Example: root "A" and folder path "B\C" give "A.B.C"; with an empty suffix, "A." is
            // trimmed to "A"; with no root namespace, the suffix alone is used.
            if (string.IsNullOrEmpty(GetRootNamespace(node)))
                return subfix.Trim('.');
            return $"{GetRootNamespace(node)}.{subfix}".Trim('.');
        }

        /// <summary>
        /// The walk starts at the parent, so the node itself is never returned even if it is a
        /// folder; null means no ancestor is a FolderNode.
        /// </summary>
        internal static FolderNode GetParentFolderNode(this HierarchyNode node)
        {
            var tempNode = node;
            while (tempNode.Parent != null)
            {
                tempNode = tempNode.Parent;
                if (tempNode is FolderNode)
                    return tempNode as FolderNode;
            }
            return null;
        }

        private static string GetFolderNodeRelativePath(FolderNode node)
        {
            // Removing the project folder text and trimming separators on both ends makes the
            // result independent of whether either path ends in a separator.
            return node.Url.Replace(node.ProjectMgr.ProjectFolder, "").Trim(Path.DirectorySeparatorChar);
        }

        private static string GetFolderNodeNamespace(FolderNode node)
        {
            // Same relative path as GetFolderNodeRelativePath, with each separator turned into a
            // dot: "B\C" becomes "B.C".
            var nameSpace = node.Url.Replace(node.ProjectMgr.ProjectFolder, "").Trim(Path.DirectorySeparatorChar)
                .Replace(Path.DirectorySeparatorChar, '.');
            return nameSpace;
        }




        /// <summary>
        /// Reverse of GetNameSpace. Example: root "A" and namespace "A.B.C" give ProjectFolder\B\C;
        /// namespace "X.Y", not under "A", gives ProjectFolder\X\Y.
        /// </summary>
        internal static string GetMetadataFileFolder(this ProjectNode node, string nameSpace)
        {
            var diff = string.Empty;
            // Appending "." to both sides makes the prefix test match whole segments, so root "A"
            // does not claim namespace "AB.C".
            if (string.IsNullOrEmpty(GetRootNamespace(node)) || !(nameSpace + ".").StartsWith(GetRootNamespace(node) + "."))
                diff = nameSpace.Trim('.');
            else
                diff = nameSpace.Substring(GetRootNamespace(node).Length).Trim('.');
            var rPath = diff.Replace('.', Path.DirectorySeparatorChar);

            return Path.Combine(node.ProjectFolder, rPath);
        }


        /// <summary>
        /// Only MetadataProjectNode is accepted. The folder comes from the difference between the
        /// object's namespace and the parent's namespace. For example, parent namespace "A.B" and
        /// object namespace "A.B.C.D" give relative path "C\D" under the parent; an object whose
        /// namespace is not under the parent's is placed from the project node. If that folder
        /// already exists on disk, its node is looked up; otherwise folder nodes are created along
        /// the logical path.
        /// </summary>
        internal static MetadataFileNode AddMetadataObject(this ProjectNode projectNode, IRootMetadataObject rootObj, HierarchyNode parentNode = null)
        {
            // Throws for any other project type, since the StudioContext and the project-file save
            // below exist only on MetadataProjectNode.
            var metadata = projectNode as MetadataProjectNode;
            if (metadata == null)
                throw new Exception("只支持MetadataProjectNode");
            var studioContext = metadata.StudioContext;


            //步骤1：确定目录，创建目录
            HierarchyNode pNode = projectNode;
            if (parentNode != null)
                pNode = parentNode;

            // If the object's namespace is not under the chosen parent's namespace, placement
            // restarts from the project node, so the parent argument is only a hint.
            var pNameSpace = pNode.GetNameSpace();
            // 不在父节点命名空间下：从工程节点放置
            if (pNode != projectNode && !(rootObj.Namespace + ".").StartsWith(pNameSpace + "."))
            {
                pNode = projectNode;
                pNameSpace = pNode.GetNameSpace();
            }

            // 计算相对路径
            string relativePath = null;
            // Same whole-segment prefix test as GetMetadataFileFolder. Example: parent namespace
            // "A.B" and object namespace "A.B.C.D" give "C\D"; an object whose namespace equals
            // the parent's gives "" and is placed directly under the parent.
            if (string.IsNullOrEmpty(pNameSpace) || !(rootObj.Namespace + ".").StartsWith(pNameSpace + "."))
                relativePath = rootObj.Namespace.Trim('.').Replace('.', Path.DirectorySeparatorChar);
            else
                relativePath = rootObj.Namespace.Substring(pNameSpace.Length).Trim('.').Replace('.', Path.DirectorySeparatorChar);

            // 目标新目录
            if (!string.IsNullOrEmpty(relativePath))
            {
                // A folder already on disk is found by its full physical path; otherwise the
                // folders are created from the parent's logical path, which does not require them
                // to exist on disk.
                if (Directory.Exists(Path.Combine(pNode.Url, relativePath)))
                {
                    // The trailing separator puts the key in the form folder Urls take, as
                    // GetName's TrimEnd also expects; FindChild is called on the project node, so
                    // the search covers the whole tree.
                    relativePath = Path.Combine(pNode.Url, relativePath) + Path.DirectorySeparatorChar;
                    // 查找 目录节点
                    pNode = projectNode.FindChild(relativePath);
                }
                else
                {
                    // Combining with the parent's logical path makes CreateFolderNodes, run from
                    // the project node, build the chain beneath that parent.
                    relativePath = Path.Combine(pNode.GetLogicPath(), relativePath);
                    // 创建目录节点
                    pNode = projectNode.CreateFolderNodes(relativePath);
                }
            }

            // An object the engine already knows is not added twice; either way it is saved, and
            // StorageURL names the file that was written.
            if (studioContext.Engine.HasObject(rootObj.FullName) == false)
            {
                studioContext.Engine.AddObject(rootObj);
            }
            var metadataFile = studioContext.Engine.SaveObject(rootObj).StorageURL;

            // The saved file is attached under the chosen folder node; the result is null if the
            // new node is not a MetadataFileNode.
            var child = projectNode.AddNewFileNodeToHierarchy(pNode, metadataFile) as MetadataFileNode;

            // The hierarchy is told about the new item before the project file is written, so the
            // tree and the file stay consistent.
            projectNode.OnItemsAppended(pNode);
            metadata.SaveProjectFileOnly();
            return child;
        }



        /// <summary>
        /// Adds the object like AddMetadataObject, or, when a node with the same full name
        /// (case-insensitive) already exists, overwrites it only if the user agrees. confirmResult
        /// is shared across a batch: a stored YesToAll or NoToAll answers without asking, and a
        /// fresh answer is written back for the next call.
        /// </summary>
        internal static MetadataFileNode TryAddMetadataObject(this ProjectNode projectNode, IRootMetadataObject rootObj, ref ConfirmResult confirmResult, HierarchyNode parentNode = null)
        {
            var metadata = projectNode as MetadataProjectNode;
            if (metadata == null)
                throw new Exception("只支持MetadataProjectNode");
            var studioContext = metadata.StudioContext;

            //步骤1：先确定工程元数据文件是否已经存在
            MetadataFileNode existNode = projectNode.FindNodeByFullName(rootObj.FullName);
            // The search is case-insensitive and covers nested folders, so an existing object is
            // found wherever it sits in the tree.
            if (existNode != null)
            {
                //要确定 要覆盖 还是 Cancel
                bool fOverwrite = false;
                if (confirmResult == ConfirmResult.YesToAll)
                {
                    fOverwrite = true;
                }
                else if (confirmResult == ConfirmResult.NoToAll)
                {
                    fOverwrite = false;
                }
                else
                {
                    string msg = $"元数据对象 [{rootObj.FullName}] 已经在工程中存在，确定要覆盖吗？";
                    // Any answer other than Yes or YesToAll, including a cancel, leaves the
                    // existing node untouched.
                    confirmResult = UIUtils.ConfirmYesNo(msg, false);
                    fOverwrite = (confirmResult == ConfirmResult.Yes || confirmResult == ConfirmResult.YesToAll);
                }

                if (fOverwrite)
                {
                    // Any open editor for the existing node is closed without saving first, so its
                    // unsaved state cannot later overwrite the new content.
                    existNode.CancelAndClose();

                    // The new object is written over the existing file, then the engine reloads
                    // its copy by full name so later reads see the saved version.
                    studioContext.Engine.SaveObject(rootObj);
                    studioContext.Engine.RefreshObject(rootObj.FullName);
                }
            }
            else
            {
                existNode = projectNode.AddMetadataObject(rootObj, parentNode);

            }
            // The existing node is returned whether or not it was overwritten; only the new-object
            // path returns a freshly created node.
            return existNode;
        }

        internal static void SaveMetadata(this MetadataFileNode node)
        {
            var metadata = node.ProjectMgr as MetadataProjectNode;
            var studioContext = metadata.StudioContext;
            // The object is fetched from the engine by the node's full name, so this saves the
            // engine's current copy, not anything held by the node.
            var rootObj = studioContext.Engine.GetObject(node.MetadataFullName);

            studioContext.Engine.SaveObject(rootObj);
        }

        internal static void Save(this HierarchyNode node)
        {
            // Each of these three helpers does nothing for a node whose automation object is not
            // an OAMetadataFileItem.
            var fileItem = node.GetAutomationObject() as OAMetadataFileItem;
            fileItem?.Save();
        }

        internal static void SaveAndClose(this HierarchyNode node)
        {
            var fileItem = node.GetAutomationObject() as OAMetadataFileItem;
            fileItem?.SaveAndClose();
        }

        internal static void CancelAndClose(this HierarchyNode node)
        {
            var fileItem = node.GetAutomationObject() as OAMetadataFileItem;
            fileItem?.CancelAndClose();
        }



        internal static void SaveProject(this ProjectNode node)
        {
            object obj = node.GetAutomationObject();
            // Does nothing unless the node's automation object is an EnvDTE.Project.
            if (!(obj is EnvDTE.Project))
            {
                return;
            }
            var prj = obj as EnvDTE.Project;
            prj.Save();
            return;
        }


        internal static void SaveProjectFileOnly(this MetadataProjectNode node)
        {
            // The flag is raised only for the duration of this save; the finally clears it again
            // even on the early return or when Save throws.
            node.SavingProjectFileOnly = true;
            try
            {
                object obj = node.GetAutomationObject();
                if (!(obj is EnvDTE.Project))
                {
                    return;
                }
                var prj = obj as EnvDTE.Project;
                prj.Save();
            }
            finally
            {
                node.SavingProjectFileOnly = false;
            }
        }

        /// <summary>
        /// Runs a node command as a programmatic call; while it runs, ResetConfirmResult clears any
        /// carried Yes-to-all or No-to-all answer, so each prompt is shown.
        /// </summary>
        internal static void ExecuteNodeCommand(this HierarchyNode node, uint cmdId, object param = null)
        {
            // The previous state is kept and restored in the finally, so nested or failing calls
            // put back the caller's state rather than a fixed default.
            var savedState = NodeCommandCenter.State;
            NodeCommandCenter.State = CommandCenterState.ExecutingProgrammatically;
            try
            {
                NodeCommandCenter.ExecCommand(cmdId, node, param);
            }
            finally
            {
                NodeCommandCenter.State = savedState;
            }
        }

        /// <summary>
        /// Depth-first, pre-order: each node is passed to the action before its own children; the
        /// starting node itself is never passed.
        /// </summary>
        internal static void EnumChildNode(this HierarchyNode node, Action<HierarchyNode> action)
        {
            var tempNode = node.FirstChild;
            while (tempNode != null)
            {
                //################业务代码
                action(tempNode);

                //递归
                EnumChildNode(tempNode, action);

                // Siblings are taken after the whole subtree of the current node has been visited.
                tempNode = tempNode.NextSibling;
            }
        }

        /// <summary>
        /// 枚举第一级别的第一级结点
        /// </summary>
        /// <param name="node"></param>
        /// <param name="action"></param>
        internal static void EnumFirstLevelChildNode(this HierarchyNode node, Action<HierarchyNode> action)
        {
            // Calls the action on the topmost metadata file and metadata folder nodes only:
            // descent stops at such a node, while any other node is descended through without
            // being passed to the action.
            var tempNode = node.FirstChild;
            while (tempNode != null)
            {
                //################业务代码
                if (tempNode is MetadataFileNode || tempNode is MetadataFolderNode)
                    action(tempNode);
                else
                    //递归
                    EnumFirstLevelChildNode(tempNode, action);

                tempNode = tempNode.NextSibling;
            }
        }

        /// <summary>
        /// Walks the whole tree and keeps the last match, so with duplicate full names the file
        /// found latest in depth-first order wins; returns "" when there is no match.
        /// </summary>
        internal static string GetMetadataFilePath(this ProjectNode node, string fullName)
        {
            string filePath = "";
            node.EnumChildNode((childNode) =>
            {
                if (childNode is MetadataFileNode)
                {
                    var childFile = childNode as MetadataFileNode;
                    // Both sides are lower-cased, so the comparison ignores case.
                    if (childFile.MetadataFullName.ToLower() == fullName.ToLower())
                    {
                        filePath = childFile.Url;
                    }
                }
            });

            return filePath;
        }

        internal static string GetRootNamespace(this HierarchyNode node)
        {
            var xNode = node.ProjectMgr as MetadataProjectNode;
            if (xNode != null)
                return xNode.RootNamespace;

            // For projects other than MetadataProjectNode the value comes from the project
            // property.
            return node.ProjectMgr.GetProjectProperty(GeneralPropertyPageTag.RootNamespace.ToString(), true);
        }

        /// <summary>
        /// Reads a boolean project property; an empty or missing value gives false here. Setters
        /// store bool.ToString(), "True" or "False", which Convert.ToBoolean reads back; any other
        /// non-empty text makes it throw a FormatException.
        /// </summary>
        internal static bool GetGenerateConsoleTest(this HierarchyNode node)
        {
            string projectPropertyValue = null;
            projectPropertyValue = node.ProjectMgr.GetProjectProperty(GeneralPropertyPageTag.GenerateConsoleTest.ToString(), true);
            if (string.IsNullOrEmpty(projectPropertyValue))
            {
                return false;
            }
            return Convert.ToBoolean(projectPropertyValue);
        }


        internal static void SetGenerateConsoleTest(this HierarchyNode node, bool value)
        {
            node.ProjectMgr.SetProjectProperty(GeneralPropertyPageTag.GenerateConsoleTest.ToString(), value.ToString());
        }


        /// <summary>
        /// Defaults to true when the property is empty or missing.
        /// </summary>
        internal static bool GetGenerateWebSite(this HierarchyNode node)
        {
            string projectPropertyValue = null;
            projectPropertyValue = node.ProjectMgr.GetProjectProperty(GeneralPropertyPageTag.GenerateWebSite.ToString(), true);
            if (string.IsNullOrEmpty(projectPropertyValue))
            {
                return true;
            }
            return Convert.ToBoolean(projectPropertyValue);
        }

        internal static void SetGenerateWebSite(this HierarchyNode node, bool value)
        {
            node.ProjectMgr.SetProjectProperty(GeneralPropertyPageTag.GenerateWebSite.ToString(), value.ToString());
        }

        /// <summary>
        /// Defaults to true when the property is empty or missing.
        /// </summary>
        internal static bool GetShowGeneratePrompt(this HierarchyNode node)
        {
            string projectPropertyValue = null;
            projectPropertyValue = node.ProjectMgr.GetProjectProperty(GeneralPropertyPageTag.ShowGeneratePrompt.ToString(), true);
            if (string.IsNullOrEmpty(projectPropertyValue))
            {
                return true;
            }
            return Convert.ToBoolean(projectPropertyValue);
        }

        internal static void SetShowGeneratePrompt(this HierarchyNode node, bool value)
        {
            node.ProjectMgr.SetProjectProperty(GeneralPropertyPageTag.ShowGeneratePrompt.ToString(), value.ToString());
        }

        /// <summary>
        /// Defaults to false when the property is empty or missing.
        /// </summary>
        internal static bool GetGenerateOnSave(this HierarchyNode node)
        {
            string projectPropertyValue = null;
            projectPropertyValue = node.ProjectMgr.GetProjectProperty(GeneralPropertyPageTag.GenerateOnSave.ToString(), true);
            if (string.IsNullOrEmpty(projectPropertyValue))
            {
                return false;
            }
            return Convert.ToBoolean(projectPropertyValue);
        }


        /// <summary>
        /// Defaults to true when the property is empty or missing.
        /// </summary>
        internal static bool GetSynTableOnEntitySave(this HierarchyNode node)
        {
            string projectPropertyValue = null;
            projectPropertyValue = node.ProjectMgr.GetProjectProperty(GeneralPropertyPageTag.SynTableOnEntitySave.ToString(), true);
            if (string.IsNullOrEmpty(projectPropertyValue))
            {
                return true;
            }
            return Convert.ToBoolean(projectPropertyValue);
        }

        internal static void SetSynTableOnEntitySave(this HierarchyNode node, bool synTable)
        {
            node.ProjectMgr.SetProjectProperty(GeneralPropertyPageTag.SynTableOnEntitySave.ToString(), synTable.ToString());
        }

        internal static void SetGenerateOnSave(this HierarchyNode node, bool value)
        {
            node.ProjectMgr.SetProjectProperty(GeneralPropertyPageTag.GenerateOnSave.ToString(), value.ToString());
        }

        /// <summary>
        /// Defaults to true when the property is empty or missing; SeperatePageAndJs below uses it
        /// when a page defers to the project.
        /// </summary>
        internal static bool GetSeperatePageAndJs(this HierarchyNode node)
        {
            string projectPropertyValue = null;
            projectPropertyValue = node.ProjectMgr.GetProjectProperty(GeneralPropertyPageTag.SeperatePageAndJs.ToString(), true);
            if (string.IsNullOrEmpty(projectPropertyValue))
            {
                return true;
            }

            return Convert.ToBoolean(projectPropertyValue);
        }

        internal static void SetSeperatePageAndJs(this HierarchyNode node, bool value)
        {
            node.ProjectMgr.SetProjectProperty(GeneralPropertyPageTag.SeperatePageAndJs.ToString(), value.ToString());
        }

        /// <summary>
        /// Non-entity objects report true; entities read the flag from their EntityNodeProperties.
        /// </summary>
        internal static bool GenerateService(this MetadataFileNode node)
        {
            //非实体类对象不关心该属性
            if (node.MetadataType != RootObjectType.Entity)
                return true;

            return (node.NodeProperties as EntityNodeProperties).GenerateService;
        }


        /// <summary>
        /// Only AspxPage nodes can report true; the flag comes from their PageNodeProperties.
        /// </summary>
        internal static bool GeneratePage(this MetadataFileNode node)
        {
            if (node.MetadataType != RootObjectType.AspxPage)
                return false;

            return (node.NodeProperties as PageNodeProperties).GeneratePage;
        }

        internal static bool GenerateController(this MetadataFileNode node)
        {
            if (node.MetadataType != RootObjectType.AspxPage)
                return false;

            return (node.NodeProperties as PageNodeProperties).GenerateController;
        }


        /// <summary>
        /// A page's own option overrides the project setting unless it is SameAsProjectDefine.
        /// Example: a page set to SameAsProjectDefine in a project with no stored value falls back
        /// to the project default, true.
        /// </summary>
        internal static bool SeperatePageAndJs(this MetadataFileNode node)
        {
            if (node.MetadataType == RootObjectType.AspxPage)
            {
                var seperatePJ = (node.NodeProperties as PageNodeProperties).SeperatePageAndJs;
                switch (seperatePJ)
                {
                    case SeperatePageAndJsOption.SameAsProjectDefine:
                        return node.GetSeperatePageAndJs();
                    case SeperatePageAndJsOption.True:
                        return true;
                    case SeperatePageAndJsOption.False:
                        return false;
                }
            }
            else
                return false;

            // Reached only by a page option that matches none of the three cases.
            return false;
        }

        internal static void Select(this HierarchyNode node)
        {
            // Asks the shell for the UI hierarchy window with this GUID; nothing happens if it is
            // not available.
            var uiHierarchyWindow =
                                VsShellUtilities.GetUIHierarchyWindow(node.ProjectMgr.Site, new Guid("{3AE79031-E1BC-11D0-8F78-00A0C9110057}"));

            if (uiHierarchyWindow != null)
            {
                // EXPF_SelectItem selects the node in that window by its item ID within its
                // project.
                uiHierarchyWindow.ExpandItem(node.ProjectMgr,
                    node.ID, EXPANDFLAGS.EXPF_SelectItem);
            }
        }


        /// <summary>
        /// 递归检查
        /// </summary>
        /// <param name="node"></param>
        /// <param name="metadataFullName"></param>
        /// <returns></returns>
        internal static MetadataFileNode FindNodeByFullName(this HierarchyNode node, string metadataFullName)
        {
            // Depth-first and case-insensitive; returns the first match in tree order and null for
            // an empty name or no match.
            if (string.IsNullOrEmpty(metadataFullName))
                return null;

            var tempNode = node.FirstChild;
            while (tempNode != null)
            {
                if ((tempNode is MetadataFileNode) && string.Equals((tempNode as MetadataFileNode).MetadataFullName, metadataFullName, StringComparison.OrdinalIgnoreCase))
                {
                    return tempNode as MetadataFileNode;
                }

                //如果是目录或者是工程节点，则递归
                if (tempNode is FolderNode || tempNode is ProjectNode)
                {
                    // Nested folders and nested project nodes are both searched; a null result
                    // from a subtree moves the search on to the next sibling.
                    HierarchyNode tempChildNode = FindNodeByFullName(tempNode, metadataFullName);
                    if (tempChildNode != null && (tempChildNode is MetadataFileNode))
                    {
                        return tempChildNode as MetadataFileNode;
                    }
                }

                tempNode = tempNode.NextSibling;

            }

            return null;
        }

        /// <summary>
        /// 如果脏了，询问用户是否保存，不论保存还是不保存都返回true；如果取消了则返回false
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        internal static bool IsSaveDirty(this MetadataFileNode node, ref ConfirmResult confirmResult)
        {
            var fileItem = node.GetAutomationObject() as OAMetadataFileItem;
            // A clean file counts as handled and never prompts.
            if (fileItem.IsDirty == false)
                return true;

            //在执行批量处理前不给出询问是否保存的提示框，时选择默认直接保存。通过confirmResult判断
            ResetConfirmResult(ref confirmResult);
            //处理前选择不保存元数据，则不保存
            if (confirmResult == ConfirmResult.YesToAll)
            {
                // A carried YesToAll saves without asking and a carried NoToAll skips without
                // asking; both still return true so the batch goes on.
                Save(node);
                return true;
            }
            else if (confirmResult == ConfirmResult.NoToAll)
            {
                return true;
            }
            else
            {
                //处理保存元数据
                string msg = $"元数据对象 [{node.MetadataFullName}] 已被修改，确定要保存吗？";
                // The answer is written back to the caller, so a YesToAll or NoToAll given here
                // applies to the following files of the same batch.
                confirmResult = UIUtils.ConfirmYesNo(msg, false);
                if (confirmResult == ConfirmResult.Yes || confirmResult == ConfirmResult.YesToAll)
                {
                    Save(node);
                    return true;
                }
                if (confirmResult == ConfirmResult.No || confirmResult == ConfirmResult.NoToAll)
                    return true;
                // Reached for any answer other than Yes, YesToAll, No or NoToAll, such as a
                // cancel, which tells the caller to stop.
                return false;
            }
        }

        private static void ResetConfirmResult(ref ConfirmResult confirmResult)
        {
            // In these three states the carried answer is dropped, so the user is asked again; in
            // any other state a YesToAll or NoToAll keeps applying.
            if (NodeCommandCenter.State == CommandCenterState.ExecutingOnSingleNode ||
                NodeCommandCenter.State == CommandCenterState.StartExecuteOnMultiNodes ||
                NodeCommandCenter.State == CommandCenterState.ExecutingProgrammatically)
            {
                confirmResult = ConfirmResult.None;
            }

        }

        /// <summary>
        /// 获得目录节点的名字
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        internal static string GetName(this MetadataFolderNode node)
        {
            //去掉最后面的\\
            var folderPath = node.Url.TrimEnd(Path.DirectorySeparatorChar);

            // Trimming first matters: for "C:\P\B\C\" GetFileName would return "", while
            // "C:\P\B\C" gives "C".
            return Path.GetFileName(folderPath);
        }

        /// <summary>
        /// 获得目录节点的名字
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        internal static string GetName(this MetadataVirtualFolderNode node)
        {
            //去掉最后面的\\
            var folderPath = node.GetLogicPath().TrimEnd(Path.DirectorySeparatorChar);

            // Uses the logical path, not a disk Url, so the name is taken from where the folder
            // sits in the project tree.
            return Path.GetFileName(folderPath);
        }

        /// <summary>
        /// 按文件名查找文件节点
        /// </summary>
        /// <param name="node"></param>
        /// <param name="metadataFullName"></param>
        /// <returns></returns>
        internal static FileNode FindNodeByName(this HierarchyNode node, string metadataFullName)
        {
            if (string.IsNullOrEmpty(metadataFullName))
                return null;

            var tempNode = node.FirstChild;
            while (tempNode != null)
            {
                // Matches on FileName case-insensitively, with the same depth-first order and
                // nested-folder recursion as FindNodeByFullName.
                if ((tempNode is FileNode) && string.Equals((tempNode as FileNode).FileName, metadataFullName, StringComparison.OrdinalIgnoreCase))
                {
                    return tempNode as FileNode;
                }

                //如果是目录或者是工程节点，则递归
                if (tempNode is FolderNode || tempNode is ProjectNode)
                {
                    HierarchyNode tempChildNode = FindNodeByName(tempNode, metadataFullName);
                    if (tempChildNode != null && (tempChildNode is FileNode))
                    {
                        return tempChildNode as FileNode;
                    }
                }

                tempNode = tempNode.NextSibling;

            }

            return null;
        }

        /// <summary>
        /// 查找目录结点或根节点
        /// </summary>
        /// <param name="node">根节点</param>
        /// <param name="fullName">命名空间</param>
        /// <returns></returns>
        internal static HierarchyNode FindFolderOrProjectByFullName(this HierarchyNode node, string fullName)
        {
            if (string.IsNullOrEmpty(fullName))
                return null;
            // The starting node is tested first, so a project or folder whose own namespace
            // matches is returned at once; the comparison ignores case.
            if (string.Compare(node.GetNameSpace(), fullName, true) == 0)
                return node;

            var tempNode = node.FirstChild;
            while (tempNode != null)
            {
                if (tempNode is FolderNode)
                {
                    // A direct child folder matches whatever its folder type.
                    if (string.Compare(tempNode.GetNameSpace(), fullName, true) == 0)
                        return tempNode;
                    else
                    {
                        HierarchyNode tempChildNode = FindFolderOrProjectByFullName(tempNode, fullName);
                        // A match found deeper in the tree is returned only when it is a
                        // MetadataFolderNode; otherwise the search moves on to the next sibling.
                        if (tempChildNode != null && (tempChildNode is MetadataFolderNode))
                        {
                            return tempChildNode;
                        }
                    }
                }

                tempNode = tempNode.NextSibling;

            }

            return null;
        }

        /// <summary>
        /// 校验不符合的字符
        /// </summary>
        /// <param name="node"></param>
        /// <param name="hierarchyName">节点名称</param>
        /// <param name="invalidString">不符合字符</param>
        /// <returns></returns>
        internal static bool IsEffectiveName(this HierarchyNode node, string hierarchyName, out string invalidString)
        {
            invalidString = null;
            //设置无效字符
            string previous = string.Join(" ", new List<char>(Path.GetInvalidFileNameChars()).ConvertAll<string>((input) => { return input.ToString(); }).ToArray()) + " ."; // List invalid characters on one line
            // Characters are checked in list order, so the reported character is the first one
            // from the list found in the name, not necessarily the first bad one in the name.
            // Example: "a.b" reports ".".
            foreach (var c in previous)
            {
                if (hierarchyName.IndexOf(c) > -1)
                {
                    invalidString = c.ToString();
                    return false;
                }
            }
            return true;
        }

        #region 添加引用
        /// <summary>
        /// 获取元数据工程内的引用结点
        /// </summary>
        /// <param name="metadata"></param>
        /// <returns></returns>
        internal static IList<ReferenceNode> GetReferenceNodes(this MetadataProjectNode metadata)
        {
            // Returns null when the project has no reference container.
            IReferenceContainer container = (IReferenceContainer)metadata.GetReferenceContainer();
            if (container != null)
                return container.EnumReferences();
            else
                return null;
        }

        internal static void AddAssemblyReferences(this MetadataProjectNode metadata, string[] addAssemblyFullPaths)
        {
            try
            {
                // Returns quietly when the container or its automation object is missing.
                var addRefContainerNode = metadata.GetReferenceContainer() as MetadataProjectRefContainerNode;
                if (addRefContainerNode == null || addRefContainerNode.Object == null)
                    return;

                var references = addRefContainerNode.Object as VSLangProj.References;

                string existRefFullPath;
                IList<ReferenceNode> referenceNodes;

                //遍历判断是否已经存在此类引用
                foreach (string assemblyFullPath in addAssemblyFullPaths)
                {
                    // Paths whose file does not exist are skipped without a message.
                    if (File.Exists(assemblyFullPath))
                    {
                        //存在同名不同路径的引用，则删除之前引用
                        if (IsSameCaptionButFullPathReference(metadata, assemblyFullPath, out existRefFullPath))
                        {
                            //删除引用
                            referenceNodes = GetReferenceNodes(metadata);
                            foreach (var refNode in referenceNodes)
                            {
                                if (refNode != null && string.Compare(refNode.Url, existRefFullPath, true) == 0)
                                {
                                    addRefContainerNode.RemoveChild(refNode);
                                    break;
                                }
                            }
                        }

                        // The exact path, compared case-insensitively, is added only once, and the
                        // project is saved after each addition.
                        if (!IsExistReference(metadata, assemblyFullPath))
                        {
                            references.Add(assemblyFullPath);
                            metadata.Save();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure ends the whole loop, so the remaining paths are not processed, and
                // is reported in a prompt instead of being thrown.
                UIUtils.ShowPrompt($"添加程序集引用失败:{ex.Message}！");
            }
        }

        /// <summary>
        /// 如果之前没有引用此程序集(路径),返回FALSE
        /// </summary>
        /// <param name="metadata"></param>
        /// <param name="newAssemblyFullPath"></param>
        /// <returns></returns>
        internal static bool IsExistReference(this MetadataProjectNode metadata, string newAssemblyFullPath)
        {
            foreach (var refNode in metadata.GetReferenceNodes())
            {
                // Full paths are compared case-insensitively.
                if (string.Compare(refNode.Url, newAssemblyFullPath, true) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 如果之前没有引用此程序集(名称)但路径不同,返回FALSE
        /// </summary>
        /// <param name="metadata"></param>
        /// <param name="newAssemblyFullPath"></param>
        /// <returns></returns>
        internal static bool IsSameCaptionButFullPathReference(this MetadataProjectNode metadata, string newAssemblyFullPath, out string existRefFullPath)
        {
            existRefFullPath = null;
            foreach (var refNode in metadata.GetReferenceNodes())
            {
                // Only the file names must match, case-insensitively, while the full paths differ;
                // the first such reference is reported through existRefFullPath.
                if (string.Compare(Path.GetFileName(refNode.Url), Path.GetFileName(newAssemblyFullPath), true) == 0 &&
                    string.Compare(refNode.Url, newAssemblyFullPath, true) != 0)
                {
                    existRefFullPath = refNode.Url;
                    return true;
                }
            }
            return false;
        }


        #endregion
    }

    #endregion


}
