/*
 * Supplies the names already used under a parent node, for a dialog that asks for a full name. The
 * parent is looked up by full name as a folder or project node in each open metadata project. The
 * captions of its direct children are then collected. Both public methods return null when no
 * parent is found, and an empty array when nothing qualifies.
 */
using System.Collections.Generic;
using System.Linq;
using VALRELIO.Studio.VSExtension.Designer.MetadataProject;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Studio.Controls.Common.Service;
using Microsoft.VisualStudio.Project;

namespace VALRELIO.Studio.VSExtension.Designer.Services.Impl
{
    /// <summary>
    /// 根据父节点的元数据全名，获取该父节点下的所有子节点的名称
    /// </summary>
    internal class StudioQueryFullNameDialogService : IStudioQueryFullNameDialogService
    {
      
        /// <summary>
        /// Every direct child contributes its caption, whatever its node kind.
        /// </summary>
        public string[] GetValidateFileNodeNames(string parentFullName)
        {
            HierarchyNode currentHierarchyNode = GetParentNodeByFullName(parentFullName);
            if (currentHierarchyNode == null)
            {
                return null;
            }
            List<string> resultList=new List<string>();
            currentHierarchyNode.EnumFirstLevelChildNode(
                 delegate(HierarchyNode node)
                 {
                     resultList.Add(node.Caption);
                 });

            return resultList.ToArray();
        }

        /// <summary>
        /// Only direct children that are MetadataFileNode instances contribute their caption. Other
        /// node kinds are left out.
        /// </summary>
        public string[] GetValidateFolderNodeNames(string parentFullName)
        {
            HierarchyNode currentHierarchyNode = GetParentNodeByFullName(parentFullName);
            if (currentHierarchyNode == null)
            {
                return null;
            }
            List<string> resultList = new List<string>();
            currentHierarchyNode.EnumFirstLevelChildNode(
                 delegate(HierarchyNode node)
                 {
                     if (node is MetadataFileNode)
                     {
                         resultList.Add(node.Caption);
                     }
                 });

            return resultList.ToArray();
        }

        /// <summary>
        /// Projects are searched in solution order and the first hit wins. Later projects that
        /// resolve the same full name are not consulted.
        /// </summary>
        private HierarchyNode GetParentNodeByFullName(string parentFullName)
        {
            foreach (MetadataProjectNode projectNode in DesignerPackage.Instance.MetadataProjects)
            {
                HierarchyNode currentHierarchyNode = projectNode.FindFolderOrProjectByFullName(parentFullName);
                if (currentHierarchyNode != null)
                {
                    return currentHierarchyNode;
                }
            }
            return null;
        }
    }
}
