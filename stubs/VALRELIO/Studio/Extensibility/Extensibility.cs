// Stand-in for the maker's add-in API (VALRELIO.Studio.Extensibility): what an add-in sees of the studio and what it offers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using VALRELIO.Runtime.Metadata.Engine;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Studio.Extensibility.Service;

namespace VALRELIO.Studio.Extensibility
{
    /// <summary>
    /// 发布选项
    /// </summary>
    [Serializable]
    public class PublishContext
    {
        public bool GenerateCode { get; set; }
        public bool PublishAuth { get; set; }
        public bool PublishPortalMenu { get; set; }
        public bool CreateTable { get; set; }
        public bool IsIStudioEnv { get; set; }
        public bool HideWizard { get; set; }
        public bool ShowCreateTableWarning { get; set; }
        public bool HideOutputWinPane { get; set; }
        public bool DeployCurrProjOnly { get; set; }
        public bool DeployToUserDir { get; set; }
        public bool HideCompletedDialog { get; set; }
        public bool IgnoreValidateFailed { get; set; }
        public bool IgnoreGenerateCodeFailed { get; set; }
    }

    /// <summary>
    /// 发布的结果
    /// </summary>
    public class PublishResult
    {
        public PublishResult(bool sucessed, string message)
        {
            Sucessed = sucessed;
            FailMessage = sucessed ? null : message;
        }

        public bool Sucessed { get; private set; }

        public string FailMessage { get; private set; }
    }

    /// <summary>
    /// 执行命令的结果
    /// </summary>
    public class ExecuteCommandResult
    {
        private ExecuteCommandResult(bool success, object returnValue, string errorMessage)
        {
            Success = success;
            ReturnValue = returnValue;
            ErrorMessage = errorMessage;
        }

        public bool Success { get; private set; }

        public object ReturnValue { get; private set; }

        public string ErrorMessage { get; private set; }

        public static ExecuteCommandResult SuccessResult(object returnValue)
        {
            return new ExecuteCommandResult(true, returnValue, null);
        }

        public static ExecuteCommandResult FailResult(string errorMessage)
        {
            return new ExecuteCommandResult(false, null, errorMessage);
        }
    }

    /// <summary>
    /// 打开命令的名称
    /// </summary>
    public static class StudioOpenCmdNames
    {
        public const string DeployToFolderCmdName = "DeployToFolder";
        public const string DeployFileToAppCmdName = "DeployFileToApp";
        public const string ShowOptionPageCmdName = "ShowOptionPage";
        public const string WriteOutputWindowPaneCmdName = "WriteOutputWindowPane";
    }

    /// <summary>
    /// 由打开命令显示的选项页
    /// </summary>
    public enum StudioOptionType
    {
        ExternalOption
    }

    /// <summary>
    /// 插件节点命令可见的节点类型
    /// </summary>
    public enum ExtenMetadataNodeType
    {
        Other,
        ProjectNode,
        WinForm,
        WorkFlowOrApprovalPage,
        ToolBox,
        EntityDiagram,
        ProcessDiagram,
        PhysicalFile,
        WebService,
        BizFormNode,
        BizForm,
        Service,
        ResultTree,
        OperationPlanTree,
        ServiceTree,
        ReportForm,
        Component,
        Biz,
        Contract,
        ControlLibrary,
        Entity,
        CS,
        Feature
    }

    /// <summary>
    /// 设计器的配置
    /// </summary>
    public interface IStudioConfig
    {
        string AssembliesPath { get; }
        CultureInfo CurrentCulture { get; }
        ImeMode ImeMode { get; }
        string[] ResourcePath { get; }
        List<CultureInfo> SupportCultures { get; }
        string AppAddress { get; }
        string AppPort { get; }
        string AppInstallPath { get; }
        PublishContext PublishContext { get; set; }
        object GetConfig(string key);
    }

    /// <summary>
    /// 插件看到的设计器环境
    /// </summary>
    public interface IStudioEnviroment
    {
        IStudioConfig StudioConfig { get; set; }

        ExecuteCommandResult ExecuteOpenCommand(string commandName, params object[] args);

        bool HasOpenCommand(string commandName);
    }

    /// <summary>
    /// 需要设计器环境的插件对象
    /// </summary>
    public interface IStudioEnviromentAware
    {
        void SetStudioEnviroment(IStudioEnviroment enviroment);
    }

    /// <summary>
    /// 插件提供的工程树节点命令
    /// </summary>
    public interface IStudioNodeCommand
    {
        /// <summary>
        /// 命令的标识；为数字时可指定命令号
        /// </summary>
        string ID { get; }

        string Text { get; }

        /// <summary>
        /// 分配命令号的先后，小的在先
        /// </summary>
        int Priority { get; }

        /// <summary>
        /// 查询状态时记下的当前节点类型
        /// </summary>
        ExtenMetadataNodeType ExecuteNodeType { get; set; }

        bool IsVisable(ExtenMetadataNodeType nodeType);

        /// <summary>
        /// 工程级执行时，该类型节点的元数据是否交给命令
        /// </summary>
        bool AccessNodeType(ExtenMetadataNodeType nodeType);

        void Execute(IRootMetadataObject[] rootObjects, IMetadataEngine engine, object param);
    }

    /// <summary>
    /// 插件
    /// </summary>
    public interface IStudioAddin
    {
        IStudioNodeCommand[] QueryCommands();

        IStudioServiceProvider GetServiceProvider();
    }

    /// <summary>
    /// 标记插件程序集中的插件类
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class StudioAddinAttribute : Attribute
    {
    }
}
