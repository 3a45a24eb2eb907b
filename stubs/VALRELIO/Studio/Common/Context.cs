// Stand-in for the maker's studio contexts (VALRELIO.Studio.Common.Context): per-project and global designer state.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using VALRELIO.Studio.Common.Validation;
using VALRELIO.Studio.Metadata.Engine;

namespace VALRELIO.Studio.Common.Context
{
    /// <summary>
    /// 设计器运行的环境。插件只给出 TPlatform 或 IStudio，命令以环境的其他名称判断，以别名给出同一个值：
    /// T平台（VS2010 插件）即 VS2010、Design；IStudio（租户环境，导航器不能关闭）即 VSTE、Designer、RuntimeMetadata。
    /// </summary>
    public enum StudioEnv
    {
        None,
        TPlatform,
        VS2010 = TPlatform,
        Design = TPlatform,
        IStudio,
        VSTE = IStudio,
        Designer = IStudio,
        RuntimeMetadata = IStudio,
        DSL
    }

    /// <summary>
    /// 元数据在树上的显示方式
    /// </summary>
    public enum MetadataDisplayMode
    {
        Class,
        Name,
        Alias,
        NameAndAlias
    }

    /// <summary>
    /// 受影响对象的状态与种类（可组合）
    /// </summary>
    [Flags]
    public enum DirtyState
    {
        None = 0,
        Dirty = 1,
        Added = 2,
        Removed = 4,
        Entity = 8,
        ViewModel = 16,
        UI = 32
    }

    /// <summary>
    /// 数据源配置
    /// </summary>
    [Serializable]
    public class StudioDataSource
    {
        public string Name { get; set; }
        public string ProviderName { get; set; }
        public string ConnectionString { get; set; }
        public string Description { get; set; }
        public bool IsDefault { get; set; }
    }

    /// <summary>
    /// 应用的访问地址
    /// </summary>
    public class StudioAppUrl
    {
        public string Adress { get; set; }
        public string Port { get; set; }
    }

    /// <summary>
    /// 被一个元数据对象的编辑所影响的其他对象（按编辑的对象登记）
    /// </summary>
    public class DirtyObjectContainer
    {
        private readonly Dictionary<object, List<KeyValuePair<object, DirtyState>>> _items =
            new Dictionary<object, List<KeyValuePair<object, DirtyState>>>();

        /// <summary>
        /// owner 所影响的、状态与 state 有交集的 T 类型对象
        /// </summary>
        public T[] GetRefMetadata<T>(object owner, DirtyState state)
        {
            List<KeyValuePair<object, DirtyState>> list;
            if (owner == null || !_items.TryGetValue(owner, out list))
            {
                return new T[0];
            }
            return list.Where(p => (p.Value & state) != 0 && p.Key is T).Select(p => (T)p.Key).Distinct().ToArray();
        }

        /// <summary>
        /// 登记 owner 的编辑所影响的对象及其状态
        /// </summary>
        internal void Add(object owner, object obj, DirtyState state)
        {
            List<KeyValuePair<object, DirtyState>> list;
            if (!_items.TryGetValue(owner, out list))
            {
                list = new List<KeyValuePair<object, DirtyState>>();
                _items.Add(owner, list);
            }
            list.Add(new KeyValuePair<object, DirtyState>(obj, state));
        }

        public int GetRefCount<T>(object owner)
        {
            List<KeyValuePair<object, DirtyState>> list;
            if (owner == null || !_items.TryGetValue(owner, out list))
            {
                return 0;
            }
            return list.Count(p => p.Key is T);
        }

        public void Clear(object owner)
        {
            if (owner != null)
            {
                _items.Remove(owner);
            }
        }

        public void Clear()
        {
            _items.Clear();
        }
    }

    /// <summary>
    /// 按全名定位元数据时的参数：全名及其所在的上下文
    /// </summary>
    public class MetadataLocatedInfo
    {
        public string MetadataFullName { get; set; }

        public StudioContext MetadataContext { get; set; }
    }

    /// <summary>
    /// 设计器上下文
    /// </summary>
    public interface IStudioContext
    {
        IMetadataDesigntimeEngine Engine { get; }
    }

    /// <summary>
    /// 一个元数据工程的设计器上下文：工程的引擎、路径、校验消息；其余取自全局上下文
    /// </summary>
    public class StudioContext : IStudioContext
    {
        private readonly DirtyObjectContainer _dirtyObjects = new DirtyObjectContainer();

        public StudioContext()
        {
        }

        /// <summary>
        /// 以另一个上下文的引擎与路径开始（受影响对象不复制）
        /// </summary>
        public StudioContext(StudioContext source)
        {
            if (source != null)
            {
                Engine = source.Engine;
                MetadataPath = source.MetadataPath;
            }
        }

        public IMetadataDesigntimeEngine Engine { get; set; }

        public string MetadataPath { get; set; }

        /// <summary>
        /// 所有工程共用全局的校验消息容器，消息按元数据全名区分
        /// </summary>
        public MessageContainer MessageContainer
        {
            get { return StudioGlobalContext.MessageContainer; }
        }

        public DirtyObjectContainer DirtyObjects
        {
            get { return _dirtyObjects; }
        }

        public CultureInfo CurrentCulture
        {
            get { return StudioGlobalContext.CurrentCulture; }
        }

        public List<CultureInfo> SupportCultures
        {
            get { return StudioGlobalContext.SupportCultures; }
        }

        public List<string> ResourcePaths
        {
            get { return StudioGlobalContext.ResourcePaths; }
        }

        public string SysResourcePath
        {
            get { return StudioGlobalContext.SysResourcePath; }
        }

        public string UserResourcePath
        {
            get { return StudioGlobalContext.UserResourcePath; }
        }

        public List<StudioDataSource> DataSources
        {
            get { return StudioGlobalContext.DataSources; }
        }
    }

    /// <summary>
    /// 全局上下文：选项页把各自的设置写到这里
    /// </summary>
    public static class StudioGlobalContext
    {
        private static CultureInfo _currentCulture;
        private static readonly List<CultureInfo> _supportCultures = new List<CultureInfo>();
        private static readonly List<string> _resourcePaths = new List<string>();
        private static readonly MessageContainer _messageContainer = new MessageContainer();
        private static StudioAppUrl _appUrl = new StudioAppUrl();
        private static List<StudioDataSource> _dataSources = new List<StudioDataSource>();

        public static StudioEnv CurrentEnv { get; set; }

        public static CultureInfo CurrentCulture
        {
            get { return _currentCulture ?? CultureInfo.CurrentCulture; }
            set { _currentCulture = value; }
        }

        public static List<CultureInfo> SupportCultures
        {
            get { return _supportCultures; }
        }

        public static List<string> ResourcePaths
        {
            get { return _resourcePaths; }
        }

        public static string SysResourcePath { get; set; }

        public static string UserResourcePath { get; set; }

        public static string RuntimeLibraryPath { get; set; }

        public static MetadataDisplayMode DisplayModel { get; set; }

        public static bool RefactoringEnabled { get; set; }

        public static string AppInstallPath { get; set; }

        public static StudioAppUrl AppUrl
        {
            get { return _appUrl; }
            set { _appUrl = value ?? new StudioAppUrl(); }
        }

        public static List<StudioDataSource> DataSources
        {
            get { return _dataSources; }
            set { _dataSources = value ?? new List<StudioDataSource>(); }
        }

        public static MessageContainer MessageContainer
        {
            get { return _messageContainer; }
        }
    }
}
