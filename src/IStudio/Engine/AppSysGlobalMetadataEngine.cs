/*
 * Gives the Visual Studio designer a design-time metadata engine over the metadata found in the
 * open solution's business-system assemblies. Instance builds one engine on first use. Its
 * constructor takes the AppSysGlobalMetadataStorage singleton and wraps it in an editable alias
 * composite container tied to this engine. Alias, description, type, cache checks, saving and
 * refreshing are answered by that container, while per-assembly name lists and assembly-path
 * lookups go straight to the storage. Creating the engine also creates the storage if needed, and
 * the storage's constructor scans the solution, so the first Instance access does disk work.
 */
using System;
using System.Collections.Generic;
using VALRELIO.Studio.Metadata.Engine;
using VALRELIO.Runtime.Metadata.Engine;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Studio.Metadata.References;
using VALRELIO.Runtime.Metadata.Engine.Containers;
using VALRELIO.Runtime.Metadata.Engine.Storages;
using VALRELIO.Runtime.Metadata.ModelTree;
using VALRELIO.Runtime.Common;

namespace VALRELIO.Studio.VSExtension.Designer.IStudio.Engine
{
    /// <summary>
    /// 代表带有Editable的元数据引擎
    /// </summary>
    public class AppSysGlobalMetadataEngine : AbstractMetadataEngine, IMetadataDesigntimeEngine
    {
        #region Fields

        /// <summary>
        /// 从解决方案的业务系统程序集中读取元数据的存储
        /// </summary>
        private AppSysGlobalMetadataStorage _storage;
        /// <summary>
        /// 所有管理容器
        /// </summary>
        private EditableAliasCompositeMetadataContainer _container;

        //为了实现Singleton多线程友好
        private static object _Lock = new object();

        /// <summary>
        /// 缓存存储的对象实例
        /// </summary>
        private Dictionary<string, IRootMetadataObject> _rootObjects = new Dictionary<string, IRootMetadataObject>();
        
        /// <summary>
        /// 按类型分类缓存
        /// </summary>
        private Dictionary<RootObjectType, IList<IRootMetadataObject>> _objectsByType = new Dictionary<RootObjectType, IList<IRootMetadataObject>>();

        /// <summary>
        /// 单例实例
        /// </summary>
        private static AppSysGlobalMetadataEngine _engine;

        #endregion

        #region Constructors
        /// <summary>
        /// 私有构造函数，以确保创建一次
        /// </summary>
        private AppSysGlobalMetadataEngine()
        {
            // Shares the process-wide storage instance; the first access here builds it, which
            // runs its Reload and scans the solution's assemblies.
            _storage = AppSysGlobalMetadataStorage.Instance;
            // The composite holds a single EditableAliasMetadataContainer over _storage, keyed by
            // that container type's full name. Engine is set by the initializer so the container
            // can refer back to this engine, and the Container property hands this same object to
            // the base class.
            _container = new EditableAliasCompositeMetadataContainer(typeof(EditableAliasMetadataContainer).FullName,
                new EditableAliasMetadataContainer(_storage), true) { Engine = this };
        }
        #endregion

        #region Properties

        /// <summary>
        /// 确保在Singleton类中使用的静态成员
        /// </summary>
        public static AppSysGlobalMetadataEngine Instance
        {
            get
            {
                // The first check runs without locking, so once the engine exists, reads skip the
                // lock.
                if (_engine == null)
                {
                    lock (_Lock)
                    {
                        // Checked again inside the lock: two threads that both saw null at the
                        // outer check enter one after the other, and only the first constructs an
                        // engine.
                        if (_engine == null)
                        {
                            _engine = new AppSysGlobalMetadataEngine();
                        }
                    }
                }
                return _engine;
            }
        }

        /// <summary>
        /// 当前是否为设计器模式
        /// </summary>
        public override bool DesignMode
        {
            // Always true for this engine, whether or not a solution is open.
            get { return true; }
        }

        /// <summary>
        /// 用于查询所有的元数据
        /// </summary>
        protected override IMetadataContainer Container
        {
            // Exposes the composite container built in the constructor to AbstractMetadataEngine.
            get { return _container; }
        }

        #endregion

        #region Methods
        /// <summary>
        /// 判断指定的对象是否存储在缓存中
        /// </summary>
        /// <param name="fullName">对象的全名</param>
        /// <returns>如果存储在缓存中返回true；否则返回false</returns>
        public bool HasObjectInCache(string fullName)
        {
            // The answer comes from the composite container's own cache check.
            return _container.HasObjectInCache(fullName);
        }
        /// <summary>
        /// 保存元数据对象
        /// </summary>
        /// <param name="rootObject">要保存的对象</param>
        /// <returns>保存在存储中的信息</returns>
        public MetadataStorageInfo SaveObject(IRootMetadataObject rootObject)
        {
            // Saving is routed through the container rather than directly to _storage;
            // AppSysGlobalMetadataStorage.SaveObject itself writes nothing and returns
            // MetadataStorageInfo.Empty.
            return _container.SaveObject(rootObject);
        }

        /// <summary>
        /// 刷新用于获取指定元数据对象的容器信息
        /// </summary>
        /// <param name="fullName">要刷新的元数据对象的全名</param>
        public void RefreshObject(string fullName)
        {
            // Refreshing one object is done by removing it from the container, so whatever the
            // container holds for fullName is discarded.
            _container.RemoveObject(fullName);
        }
        /// <summary>
        /// 刷新当前对象管理容器
        /// </summary>
        public void Refresh()
        {
            // Delegates the full refresh to the composite container.
            _container.Refresh();
        }

        /// <summary>
        /// 指定的元数据实例是否是位于已配置的引用元数据引擎或引用库中
        /// </summary>
        /// <param name="metadataFullName">要判断的元数据实例的全名</param>
        /// <returns>如果存在于引用元数据引擎或引用库中则返回true；否则返回false</returns>
        public bool IsFromRefEngineOrRefAssembly(string metadataFullName)
        {
            return true;
        }

        public string[] GetFullNames(string containerKey)
        {
            // containerKey is matched against the assembly file paths found by the storage's scan,
            // compared exactly and with case; no match gives an empty array.
            return _storage.GetFullNames(containerKey);
        }

        public string GetRefEngineFullPath(string metadataFullName)
        {
            // Returns the path of the first scanned assembly that reports the name, or an empty
            // string when none does.
            return _storage.GetRefEngineFullPath(metadataFullName);
        }

        /// <summary>
        /// 添加对元数据引擎的引用
        /// </summary>
        /// <param name="key">用于查找引用的引擎的键值</param>
        /// <param name="engine">要引用的引擎</param>
        public void AddRefEngine(string key, IMetadataDesigntimeEngine engine)
        {
        }

        /// <summary>
        /// 从配置删除指定的对其他元数据引擎的引用
        /// </summary>
        /// <param name="key">用于查找引用的引擎的键</param>
        public void RemoveRefEngine(string key)
        {
        }

        /// <summary>
        /// 添加引用的程序集文件
        /// </summary>
        /// <param name="assemblyFile">要添加的程序集文件路径</param>
        public void AddRefAssembly(string assemblyFile)
        {
        }

        /// <summary>
        /// 从配置中删除指定的对元数据引导他引用的程序集文件
        /// </summary>
        /// <param name="assemblyFile">要删除的程序集文件的路径</param>
        public void RemoveAssembly(string assemblyFile)
        {
        }

        /// <summary>
        /// 添加元数据对象到配置中，保存时将生成特殊的引用文件
        /// </summary>
        /// <param name="rootObject">要添加的元数据对象</param>
        public void AddObject(IRootMetadataObject rootObject)
        {
        }

        /// <summary>
        /// 从配置中删除指定的元数据对象
        /// </summary>
        /// <param name="fullName">要删除的元数据对象的全名</param>
        public void RemoveObject(string fullName)
        {
        }

        public event MetadataAddedHandler MetadataAdded;
        public event MetadataRemovedHandler MetadataRemoved;
        public event MetadataSavedHandler MetadataSaved;
        public event MetadataAddedHandler MetadataLoaded;
        public event MetadataRemovedHandler MetadataRefreshed;
        public event EventHandler AllMetadataRefreshed;

        /// <summary>
        /// 对此引擎的引用管理器
        /// </summary>
        public IReferenceManager RefManager
        {
            get { return null; }
        }
        /// <summary>
        /// 获取指定的树节点列表
        /// </summary>
        /// <param name="treeId">指定的树形设计器注册的Id</param>
        /// <param name="parentFullName">父节点全名，该节点在服务端为JSON格式的字符串，包括了父节点全名和参数等信息，客户端作为透明处理；如果需获取根节点则传递null值；</param>
        /// <param name="recursiveLevel">递归层级</param>
        /// <returns>获取的树节点列表</returns>
        public IModelTreeNode[] GetTreeNode(string treeId, string parentFullName, int recursiveLevel = 1)
        {
            return new IModelTreeNode[] { };
        }
        /// <summary>
        /// 获取指定的元数据实例的别名
        /// </summary>
        /// <param name="metadataFullName">指定的元数据实例全名</param>
        /// <returns>获取的别名；如果不存在则返回null值</returns>
        public IMultilingualField GetMetadataAlias(string metadataFullName)
        {
            // Null and empty names are rejected before the container is asked; the description and
            // type lookups below use the same check.
            if (string.IsNullOrEmpty(metadataFullName))
                throw new ArgumentNullException("获取别名时，指定的元数据全名不能为空.");

            return _container.GetMetadataAlias(metadataFullName);
        }
        /// <summary>
        /// 获取指定元数据实例的描述
        /// </summary>
        /// <param name="metadataFullName">指定的元数据实例全名</param>
        /// <returns>获取的描述；如果不存在则返回null值</returns>
        public IMultilingualField GetMetadataDescription(string metadataFullName)
        {
            if (string.IsNullOrEmpty(metadataFullName))
                throw new ArgumentNullException("获取描述时，指定的元数据全名不能为空.");

            return _container.GetMetadataDescription(metadataFullName);
        }

        /// <summary>
        /// 获取指定的元数据实例的类型
        /// </summary>
        /// <param name="metadataFullName">指定的元数据实例全名</param>
        /// <returns>获取的元数据类型；如果不存在则返回null值</returns>
        public RootObjectType? GetMetadataType(string metadataFullName)
        {
            if (string.IsNullOrEmpty(metadataFullName))
                throw new ArgumentNullException("获取元数据类型时，指定的元数据全名不能为空.");

            // A null result carries no RootObjectType, so callers must check HasValue before using
            // it.
            return _container.GetMetadataType(metadataFullName);
        }
        #endregion
    }
}
