// Stand-in for the maker's studio common types (VALRELIO.Studio.Common): node types, project items for the move dialog.
using System;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Studio.Metadata.Engine;

namespace VALRELIO.Studio.Common
{
    /// <summary>
    /// 工程树上节点的类型。同一种节点在调用方有几个名称的（工程、文件夹、虚拟文件夹、文件、引用），以别名给出同一个值：
    /// 工程节点以 Project 查询命令状态，命令以 ProjectNode、MetadataProject 判断；文件夹节点以 Package 查询，
    /// 命令以 Folder、MetadataFolder、MetaDataFolderNode 判断；虚拟文件夹、文件、引用同理。
    /// </summary>
    public enum MetadataNodeType
    {
        Unknow,
        Project,
        ProjectNode = Project,
        MetadataProject = Project,
        Package,
        Folder = Package,
        MetadataFolder = Package,
        MetaDataFolderNode = Package,
        MetadataVirtualFolder,
        VirtualFolderNode = MetadataVirtualFolder,
        MetadataFile,
        MetadataFileNode = MetadataFile,
        References,
        MetadataReferences = References,
        FakeNode,
        Other,
        PhysicalFile,
        BinClassFile,
        CS,
        Entity,
        EntityVO,
        EntityDiagram,
        Enum,
        Service,
        ServiceTree,
        Page,
        BizForm,
        BizFormNode,
        PackageDefinition,
        Resource,
        NamedSql,
        DataTable,
        DataProcess,
        DataRelation,
        BusinessRule,
        DynamicValidation,
        LinkComplexView,
        Class,
        ClassEntityDefinition,
        Interface,
        Delegate,
        Struct,
        Value,
        Event,
        EventProcedure,
        StateMachine,
        WorkFlow,
        Activity,
        Command,
        UIHandler,
        Form,
        Report,
        ReportForm,
        ResultTree,
        OperationPlanTree,
        ProcessDiagram,
        ToolBox,
        WebService,
        Component,
        Biz,
        Contract,
        ControlLibrary,
        Feature,
        // 文件节点以元数据类型的另一套名称给出类型（MetadataFileNode.GetNodeType），命令以下列名称判断：同一个值
        EntityType = Entity,
        BusinessDataView = Page,
        BizPage = Page,
        DataStore = DataTable
    }

    /// <summary>
    /// 工程项的种类（可组合，用于筛选子项）
    /// </summary>
    [Flags]
    public enum ProjectItemType
    {
        None = 0,
        MetadataProject = 1,
        MetadataFolder = 2,
        VirtualFolder = 4,
        MetadataFile = 8
    }

    /// <summary>
    /// 移动元数据对话框看到的工程项
    /// </summary>
    public interface IProjectItem
    {
        string FullName { get; }

        string DisplayName { get; }

        IProjectItem[] GetChildren(ProjectItemType childType);
    }

    /// <summary>
    /// 移动元数据：要移动的对象、可选的目标树、选中的目标
    /// </summary>
    public class MoveMetadataContext
    {
        public IProjectItem[] RootItem { get; set; }

        public IRootMetadataObject[] MetadataObjects { get; set; }

        public IMetadataDesigntimeEngine Engine { get; set; }

        public IProjectItem DestItem { get; set; }
    }
}
