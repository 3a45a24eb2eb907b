/*
 * Builds and keeps current the project's Packages metadata object, whose multilingual fields hold
 * one item per namespace level: each prefix of the root namespace and each folder's namespace.
 * Execution finds or creates the object named "<namespace>.Packages", refreshes it from the
 * project tree and opens it in an editor. Refreshing adds root-namespace items, giving the
 * innermost one the project alias. It then adds missing folder items, drops items whose full name
 * no longer occurs in the project, and saves through the engine. RefactorPackagesInfo clears the
 * object first so it is rebuilt rather than merged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands
{
    using VALRELIO.Runtime.Metadata.Engine;
    using VALRELIO.Runtime.Metadata.Model;
    using VALRELIO.Runtime.Metadata.Model.Packages;
    using VALRELIO.Studio.Metadata.Engine;
    using VALRELIO.Studio.VSExtension.Designer.MetadataProject;    
    using System.IO;
    using Microsoft.VisualStudio.Project;
    using VALRELIO.Runtime.Common;

    internal class MaintainPackagesInfoCmd : NodeCommandBase
    {
        /// <summary>
        /// Object name appended to the package namespace, e.g. namespace "Sales" gives the full
        /// name "Sales.Packages".
        /// </summary>
        internal const string PackagesName = "Packages";

        protected override uint GetCommandID()
        {
            return PkgCmdIDList.cmdidMaintainPackagesInfo;
        }

        protected override void CommandExecute()
        {
            string packagesFullName = GetPackageFullName(this.TargetNode.ProjectMgr);
            IPackagesInfo packagesInfo = this.StudioContext.Engine.TryGetObject(packagesFullName) as IPackagesInfo;

            // Reached when the engine has no object of that name or it is not a packages object;
            // CreatePackages also registers the new object with the engine and the project tree.
            if (packagesInfo == null)
            {
                // 如果模型中没有此对象新建
                packagesInfo = this.CreatePackages(this.StudioContext.Engine);
            }

            this.RefreshPackagesInfo(packagesInfo, (MetadataProjectNode)this.TargetNode.ProjectMgr);

            // Looked up after the refresh, so the editor opens on the state just saved.
            MetadataFileNode node = this.TargetNode.ProjectMgr.FindNodeByFullName(packagesInfo.FullName);
            node.OpenEditor(true);

        }

        /// <summary>
        /// Wipes the namespace and every field before refreshing, so items left from a former root
        /// namespace or removed folders do not survive.
        /// </summary>
        public void RefactorPackagesInfo(IPackagesInfo packagesInfo, MetadataProjectNode metadataProjectNode)
        {
            this.ClearPackageInfo(packagesInfo);
            this.RefreshPackagesInfo(packagesInfo, metadataProjectNode);
        }

        #region private methord
        /// <summary>
        /// Sets the namespace, removes dotted-name items, then adds one item per root-namespace
        /// prefix. Root "A.B.C" yields Name/FullName pairs A/A, B/A.B and C/A.B.C. A null project
        /// leaves the object untouched.
        /// </summary>
        internal static void AddRootNamespace(IPackagesInfo packagesInfo, MetadataProjectNode projNode)
        {
            if (projNode == null)
                return;

            string rootNamespace = projNode.GetRootNamespace();

            // 将项目属性中的RootNamespace作为Packages所在的命名空间
            packagesInfo.Namespace = GetPackageNamespace(projNode);

            // 除开RootNamespace以外，从一级目录开始的命名空间级别都为多语言字段,并已命名空间为ID
            foreach (IPackageItemInfo item in packagesInfo.MultilangualFields.ToArray())
            {
                // Items whose Name contains a dot are dropped; names produced by the split below
                // never contain one.
                if (item.Name.IndexOf('.') != -1)
                {
                    packagesInfo.MultilangualFields.Remove(item);
                }
            }

            // With an empty root namespace only the namespace setting and the removal above take
            // effect.
            if (string.IsNullOrEmpty(rootNamespace))
                return;

            string[] nameSplits = rootNamespace.Split('.');
            for (int i = 0; i < nameSplits.Length; i++)
            {
                string name = nameSplits[i];
                string fullName = name;

                // Prepends the earlier segments, e.g. i = 2 over [A, B, C] builds "A.B.C".
                for (int j = i - 1; j >= 0; j--)
                {
                    fullName = nameSplits[j] + '.' + fullName;
                }

                // An existing item with the same full name is kept as is, so an alias already
                // edited is not overwritten.
                if (!packagesInfo.MultilangualFields.Any(packageItem => packageItem.FullName.Equals(fullName)))
                {
                    MultilingualField multilangualField = new MultilingualField();

                    string projectAlias = projNode.GetProjectProperty(GeneralPropertyPageTag.ProjectAlias.ToString());
                    // Only the innermost segment gets the project alias, stored under the current
                    // culture; other levels get an empty field.
                    if (i == nameSplits.Length - 1 && !string.IsNullOrEmpty(projectAlias))
                    {
                        multilangualField.SetValue(VALRELIO.Studio.Common.Context.StudioGlobalContext.CurrentCulture, projectAlias);
                    }

                    packagesInfo.MultilangualFields.Add(new PackageItemInfo()
                    {
                        Name = name,
                        FullName = fullName,
                        Alias = multilangualField
                    });
                }
            }
        }

        /// <summary>
        /// Removes each item whose full name is absent from the given list. An empty list removes
        /// nothing, so an empty project never wipes every item.
        /// </summary>
        internal static void RemoveRedundancyPackagesInfo(string[] projectPackagesFullName, IPackagesInfo packagesInfo)
        {
            if (projectPackagesFullName.Length == 0)
                return;

            var redundantPackageInfos = packagesInfo.MultilangualFields.Select(packageItem => packageItem.FullName).Except(projectPackagesFullName);

            // The Except query is lazy; ToArray takes a snapshot before any removal, so removing
            // items does not disturb the sequence being walked.
            if (redundantPackageInfos != null && redundantPackageInfos.Count<string>() > 0)
            {
                var keys = redundantPackageInfos.ToArray();
                Array.ForEach(keys, key =>
                {
                    if (key != null)
                    {
                        // Except yields distinct names, so when two items share a redundant full
                        // name only the first match is removed.
                        IPackageItemInfo packageItem = packagesInfo.MultilangualFields.Where(pitem => pitem.FullName.Equals(key)).First();
                        packagesInfo.MultilangualFields.Remove(packageItem);
                    }
                });
            }
        }

        /// <summary>
        /// Lists the full names that should keep items: every folder node's namespace plus each
        /// prefix of the project namespace, e.g. "A.B" adds "A" and "A.B". A null project yields an
        /// empty list.
        /// </summary>
        internal static List<string> GetProjectPackagesFullName(MetadataProjectNode metadataProjectNode)
        {
            List<string> folderFullNames = new List<string>();
            if (metadataProjectNode != null)
            {
                foreach (var node in metadataProjectNode.ItemIdMap)
                {
                    if (node != null && node is MetadataFolderNode)
                    {
                        MetadataFolderNode metadataFolderNode = node as MetadataFolderNode;
                        folderFullNames.Add(metadataFolderNode.GetNameSpace());
                    }
                }

                string rootNamespace = metadataProjectNode.GetNameSpace();

                if (!rootNamespace.Contains('.'))
                {
                    folderFullNames.Add(rootNamespace);
                }
                else
                {
                    string[] nameSplits = rootNamespace.Split('.');

                    string folderFullName = null;
                    Array.ForEach(nameSplits, item =>
                    {
                        folderFullName = folderFullName == null ? item : folderFullName + '.' + item;
                        folderFullNames.Add(folderFullName);
                    });   
                }
            }

            return folderFullNames;
        }

        /// <summary>
        /// 刷新Packages信息
        /// </summary>
        /// <param name="packagesInfo"></param>
        private void RefreshPackagesInfo(IPackagesInfo packagesInfo, MetadataProjectNode metadataProjectNode)
        {
            #region 根命名空间
            AddRootNamespace(packagesInfo, metadataProjectNode);
            #endregion

            #region 添加目录信息
            // Folder items use the folder caption as Name and its namespace as FullName, with no
            // alias.
            if (metadataProjectNode != null && metadataProjectNode.ItemIdMap.Count > 0)
            {
                foreach (var item in metadataProjectNode.ItemIdMap)
                {
                    if (item != null && item is MetadataFolderNode)
                    {

                        if (!packagesInfo.MultilangualFields.Any(packageItem => packageItem.FullName.Equals((item as MetadataFolderNode).GetNameSpace())))
                        {
                            MetadataFolderNode metadataFolderNode = item as MetadataFolderNode;
                            packagesInfo.MultilangualFields.Add(new PackageItemInfo()
                            {
                                Name = metadataFolderNode.Caption,
                                FullName = metadataFolderNode.GetNameSpace()
                            });
                        }
                    }
                }
            }
            #endregion

            #region 清除多余的节点
            // Computed after the additions, so the items just added for folders and the root
            // namespace are in the keep list.
            string[] projectPackagesFullName = GetProjectPackagesFullName(metadataProjectNode).ToArray();
            if (projectPackagesFullName.Length > 0)
            {
                RemoveRedundancyPackagesInfo(projectPackagesFullName, packagesInfo);
            }
            #endregion

            // Persists all additions and removals through the engine.
            metadataProjectNode.StudioContext.Engine.SaveObject(packagesInfo);
        }

        /// <summary>
        /// 创建Packages
        /// </summary>
        /// <returns></returns>
        private IPackagesInfo CreatePackages(IMetadataDesigntimeEngine engine)
        {
            PackagesInfo packagesInfo = new PackagesInfo();
            packagesInfo.Name = PackagesName;
            packagesInfo.SysVersion = "1.0.0.0";

            string packagesNamespace = GetPackageNamespace(this.TargetNode.ProjectMgr);
            packagesInfo.Namespace = packagesNamespace;

            // 如果模型中没有此对象新建
            if (!engine.HasObject(packagesInfo.FullName))
            {
                engine.AddObject(packagesInfo);
                // A null parent is passed for placing the new node in the project tree.
                this.TargetNode.ProjectMgr.AddMetadataObject(packagesInfo, null);
                return packagesInfo;
            }

            return null;
        }

        private void ClearPackageInfo(IPackagesInfo packagesInfo)
        {
            packagesInfo.Namespace = "";
            packagesInfo.MultilangualFields.Clear();
        }

        /// <summary>
        /// Prefers the project's root namespace. When it is empty, a ProjectFile ending in
        /// ".Metadata.mdproj" (any case) has that suffix cut as it stands, e.g.
        /// "Sales.Metadata.mdproj" gives "Sales". Otherwise only the file name without its
        /// extension is kept.
        /// </summary>
        internal static string GetPackageNamespace(ProjectNode projNode)
        {
            string rootNamespace = projNode.GetRootNamespace();

            if (string.IsNullOrEmpty(rootNamespace))
            {
                string fullProjectName = projNode.ProjectFile;
                string projectNameSuffix = ".Metadata.mdproj".ToLower();

                if (fullProjectName.ToLower().EndsWith(projectNameSuffix.ToLower()))
                {
                    return fullProjectName.Substring(0, fullProjectName.Length - projectNameSuffix.Length);
                }
                else
                {
                    return Path.GetFileNameWithoutExtension(fullProjectName);
                }
            }
            else
            {
                return rootNamespace;
            }
        }

        /// <summary>
        /// Combines the package namespace and PackagesName with a dot.
        /// </summary>
        internal static string GetPackageFullName(ProjectNode projNode)
        {
            return string.Format("{0}.{1}", GetPackageNamespace(projNode), PackagesName);
        }
        #endregion
    }
}
