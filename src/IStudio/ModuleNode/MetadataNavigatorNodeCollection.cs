/*
 * Builds the navigator tree nodes that mirror the solution's structure. Each CreateNode overload
 * wraps one kind of solution item: it keeps the item in NodeTag and sets a NodeType string, an
 * image and the text to display, preferring an alias over the plain name where one exists. Other
 * code branches on these NodeType strings and tags, for example to find the projects to publish.
 * The collection class adds no behaviour of its own and passes every insert, remove and replace to
 * its base.
 */
namespace VALRELIO.Studio.VSExtension.Designer.IStudio.ModuleNode
{
    using System.Linq;
    using VALRELIO.Runtime.Metadata.Model.Packages;
    using VALRELIO.Studio.Controls.IStudio;
    using VALRELIO.Studio.Controls.IStudio.Model;
    using EnvDTE;
    using EnvDTE80;
    using VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands;
    using VALRELIO.Studio.VSExtension.Designer.MetadataProject;

    public class MetadataNavigatorNodeCollection : NavigatorNodeCollection
    {
        public MetadataNavigatorNodeCollection(MetadataNavigatorNode owner)
            : base(owner)
        {

        }

        protected override void InsertItem(int index, INavigatorNode item)
        {
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
        }

        protected override void SetItem(int index, INavigatorNode item)
        {
            base.SetItem(index, item);
        }

    }

    /// <summary>
    /// 节点工厂
    /// </summary>
    public class NavigatorNodeFactory
    {
        /// <summary>
        /// 创建Solution
        /// </summary>
        /// <param name="solution">解决方案</param>
        /// <returns>返回Solution节点</returns>
        public static MetadataNavigatorNode CreateNode(Solution solution)
        {
            MetadataNavigatorNode node = new MetadataNavigatorNode();
            node.NodeType = "Solution";
            node.Image = IStudioResource.ImageSolution;
            // The solution's display name is read from the Name property in the automation model.
            Property prop = solution.Properties.Item("Name");
            node.Name = (prop.Value as string);
            node.DisplayText = (prop.Value as string);
            node.NodeTag = solution;
            return node;
        }

        /// <summary>
        /// 创建SolutionFolder节点
        /// </summary>
        /// <param name="sFolder">解决方案目录</param>
        /// <returns>返回 Solution Folder 节点</returns>
        public static MetadataNavigatorNode CreateNode(SolutionFolder sFolder)
        {
            MetadataNavigatorNode node = new MetadataNavigatorNode();
            node.NodeType = "SolutionFolder";
            // In the automation model a solution folder's Parent is the Project object that
            // represents it, and that object carries the folder's name.
            Project prj = sFolder.Parent;
            node.Image = IStudioResource.ImageSolutionFolder;
            node.Name = prj.Name;
            node.DisplayText = prj.Name;
            node.NodeTag = sFolder;
            return node;
        }

        /// <summary>
        /// 创建Project节点
        /// </summary>
        /// <param name="node">工程管理节点</param>
        /// <returns>返回 Project 节点</returns>
        public static MetadataNavigatorNode CreateNode(MetadataProjectNode node)
        {
            MetadataNavigatorNode item = new MetadataNavigatorNode();
            item.NodeType = "Project";
            item.Image = IStudioResource.ImageProject;
            item.Name = node.Caption;
            // The alias comes from the project properties; an unset or empty alias falls back to
            // the caption.
            string projectAlias = node.GetProjectProperty(GeneralPropertyPageTag.ProjectAlias.ToString());
            if (string.IsNullOrEmpty(projectAlias))
            {
                projectAlias = node.Caption;
            }
            item.DisplayText = projectAlias;
            item.FullName = node.RootNamespace;
            item.NodeTag = node;
            return item;
        }

        /// <summary>
        /// 创建MetadataFileNode节点
        /// </summary>
        /// <param name="node">元数据项节点</param>
        /// <returns>返回 MetadataFileNode 节点</returns>
        public static MetadataNavigatorNode CreateNode(MetadataFileNode node)
        {
            MetadataNavigatorNode item = new MetadataNavigatorNode();
            // Every metadata file node, whatever its metadata kind, gets the BizForm type and
            // image.
            item.NodeType = "BizForm";
            item.Image = IStudioResource.ImageBizForm;

            item.Name = node.Caption;
            // The display text prefers the loaded object's alias, then its name; when the engine
            // returns no object, the file caption is shown.
            var tag = node.GetStudioContext().Engine.TryGetObject(node.MetadataFullName);
            if (tag != null)
            {
                string alias = tag.Alias.ToString();
                item.DisplayText = string.IsNullOrEmpty(alias) ? tag.Name : alias;
            }
            else
            {
                item.DisplayText = node.Caption;
            }
            item.FullName = node.MetadataFullName;
            item.NodeTag = node;
            return item;
        }

        /// <summary>
        /// 创建 MetadataFolderNode节点
        /// </summary>
        /// <param name="node">元数据目录节点</param>
        /// <returns>返回 MetadataFolderNode 节点</returns>
        public static MetadataNavigatorNode CreateNode(MetadataFolderNode node)
        {
            MetadataNavigatorNode item = new MetadataNavigatorNode();
            item.NodeType = "Package";
            item.Image = IStudioResource.ImagePackage;
            item.Name = node.Caption;
            // Package info is keyed by the project's package full name, so all folders of one
            // project look up the same object.
            string nodeFullName = MaintainPackagesInfoCmd.GetPackageFullName(node.ProjectMgr);
            // When the package info is not loaded in the engine, the caption is shown.
            IPackagesInfo packagesInfo = node.GetStudioContext().Engine.TryGetObject<IPackagesInfo>(nodeFullName);
            string nodeNamespace = node.GetNameSpace();
            // The folder's entry is the item whose FullName equals the folder namespace; without a
            // match the caption is shown.
            IPackageItemInfo packageItem = packagesInfo == null ? null : packagesInfo.MultilangualFields.Where<IPackageItemInfo>(info => info.FullName == nodeNamespace).FirstOrDefault<IPackageItemInfo>();
            if (packageItem != null)
            {
                item.DisplayText = packageItem.Alias.ToString();
            }
            else
            {
                item.DisplayText = node.Caption;
            }
            item.NodeTag = node;
            // FullName gets the folder namespace, the same value used for the lookup above.
            item.FullName = node.GetNameSpace();
            return item;
        }
    }
}
