// Stand-in for the maker's design-time metadata engine (VALRELIO.Studio.Metadata.Engine): a project's storage plus referenced engines and assemblies.
using System;
using System.Collections.Generic;
using System.Linq;
using VALRELIO.Runtime.Metadata.Engine;
using VALRELIO.Runtime.Metadata.Engine.Containers;
using VALRELIO.Runtime.Metadata.Engine.Storages;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Studio.Metadata.References.Process;

namespace VALRELIO.Studio.Metadata.Engine
{
    /// <summary>
    /// 设计时元数据引擎：可增、删、存，可引用其他引擎与程序集
    /// </summary>
    public interface IMetadataDesigntimeEngine : IMetadataEngine, IMetadataAliasRepository
    {
        event MetadataAddedHandler MetadataAdded;
        event MetadataRemovedHandler MetadataRemoved;
        event MetadataSavedHandler MetadataSaved;
        event EventHandler AllMetadataRefreshed;

        IReferenceManager RefManager { get; }

        bool HasObjectInCache(string fullName);

        void AddObject(IRootMetadataObject rootObject);

        MetadataStorageInfo SaveObject(IRootMetadataObject rootObject);

        void RemoveObject(string fullName);

        void RefreshObject(string fullName);

        void Refresh();

        /// <summary>
        /// 指定容器（工程路径、引用的键或程序集路径）中的元数据全名
        /// </summary>
        string[] GetFullNames(string containerKey);

        bool IsFromRefEngineOrRefAssembly(string metadataFullName);

        string GetRefEngineFullPath(string metadataFullName);

        void AddRefEngine(string key, IMetadataDesigntimeEngine engine);

        void RemoveRefEngine(string key);

        void AddRefAssembly(string assemblyFile);

        void RemoveAssembly(string assemblyFile);
    }

    /// <summary>
    /// 给出工程存储之上的设计时引擎
    /// </summary>
    public static class MetadataDesigntimeEngineFactory
    {
        /// <param name="path">工程所在目录，作为引擎默认容器的键</param>
        /// <param name="storage">工程的元数据存储</param>
        public static IMetadataDesigntimeEngine GetEngine(string path, IEditableMetadataStorage storage)
        {
            if (storage == null)
            {
                throw new ArgumentNullException("storage");
            }
            return new MetadataDesigntimeEngine(path, storage);
        }
    }

    /// <summary>
    /// 默认容器是工程自己的存储；引用的引擎、程序集作为只读容器加在其后
    /// </summary>
    internal class MetadataDesigntimeEngine : AbstractMetadataEngine, IMetadataDesigntimeEngine
    {
        private readonly string _key;
        private readonly EditableAliasCompositeMetadataContainer _container;
        private readonly ReferenceManager _refManager;
        // 引用的引擎与程序集的键，按加入的顺序
        private readonly List<string> _refKeys = new List<string>();

        internal MetadataDesigntimeEngine(string key, IEditableMetadataStorage storage)
        {
            _key = key ?? string.Empty;
            _container = new EditableAliasCompositeMetadataContainer(_key, new EditableAliasMetadataContainer(_key, storage), true);
            _container.Engine = this;
            _container.MetadataAdded += (s, o) => { if (MetadataAdded != null) MetadataAdded(this, o); };
            _container.MetadataRemoved += (s, n) => { if (MetadataRemoved != null) MetadataRemoved(this, n); };
            _container.MetadataSaved += (s, o) => { if (MetadataSaved != null) MetadataSaved(this, o); };
            _container.AllMetadataRefreshed += (s, e) => { if (AllMetadataRefreshed != null) AllMetadataRefreshed(this, e); };
            _refManager = new ReferenceManager(this);
        }

        public event MetadataAddedHandler MetadataAdded;
        public event MetadataRemovedHandler MetadataRemoved;
        public event MetadataSavedHandler MetadataSaved;
        public event EventHandler AllMetadataRefreshed;

        /// <summary>
        /// 默认容器（工程自己的存储）的键
        /// </summary>
        internal string Key
        {
            get { return _key; }
        }

        protected override IMetadataContainer Container
        {
            get { return _container; }
        }

        public IReferenceManager RefManager
        {
            get { return _refManager; }
        }

        public bool HasObjectInCache(string fullName)
        {
            return !string.IsNullOrEmpty(fullName) && _container.HasObjectInCache(fullName);
        }

        public void AddObject(IRootMetadataObject rootObject)
        {
            _container.AddObject(rootObject);
        }

        public MetadataStorageInfo SaveObject(IRootMetadataObject rootObject)
        {
            return _container.SaveObject(rootObject);
        }

        public void RemoveObject(string fullName)
        {
            _container.RemoveObject(fullName);
        }

        public void RefreshObject(string fullName)
        {
            _container.RefreshObject(fullName);
        }

        public void Refresh()
        {
            _container.Refresh();
        }

        public string[] GetFullNames(string containerKey)
        {
            IMetadataContainer container = FindContainer(containerKey);
            return container == null ? new string[0] : container.GetFullNames();
        }

        public bool IsFromRefEngineOrRefAssembly(string metadataFullName)
        {
            if (string.IsNullOrEmpty(metadataFullName) || _container.DefaultContainer.HasObject(metadataFullName))
            {
                return false;
            }
            return _container.HasObject(metadataFullName);
        }

        /// <summary>
        /// 持有该元数据的引用（引擎的键或程序集路径）；工程自己的或不存在的给出空串
        /// </summary>
        public string GetRefEngineFullPath(string metadataFullName)
        {
            if (!IsFromRefEngineOrRefAssembly(metadataFullName))
            {
                return string.Empty;
            }
            foreach (IMetadataContainer container in RefContainers())
            {
                if (container.HasObject(metadataFullName))
                {
                    return container.Key;
                }
            }
            return string.Empty;
        }

        public void AddRefEngine(string key, IMetadataDesigntimeEngine engine)
        {
            if (engine == null || engine == this)
            {
                return;
            }
            AddRefContainer(new RefEngineContainer(key, engine));
        }

        public void RemoveRefEngine(string key)
        {
            RemoveRefContainer(key);
        }

        public void AddRefAssembly(string assemblyFile)
        {
            AddRefContainer(new RefStorageContainer(assemblyFile, new AssemblyFileMetadataStorage(assemblyFile)));
        }

        public void RemoveAssembly(string assemblyFile)
        {
            RemoveRefContainer(assemblyFile);
        }

        private void AddRefContainer(IMetadataContainer container)
        {
            _container.AddContainer(container);
            _refKeys.Remove(container.Key);
            _refKeys.Add(container.Key);
        }

        private void RemoveRefContainer(string key)
        {
            _container.RemoveContainer(key);
            _refKeys.Remove(key);
        }

        public IMultilingualField GetMetadataAlias(string metadataFullName)
        {
            return _container.GetMetadataAlias(metadataFullName);
        }

        public IMultilingualField GetMetadataDescription(string metadataFullName)
        {
            return _container.GetMetadataDescription(metadataFullName);
        }

        public RootObjectType? GetMetadataType(string metadataFullName)
        {
            return _container.GetMetadataType(metadataFullName);
        }

        private IMetadataContainer FindContainer(string key)
        {
            if (key == null)
            {
                return null;
            }
            if (SameKey(key, _key))
            {
                return _container.DefaultContainer;
            }
            return RefContainers().FirstOrDefault(c => SameKey(c.Key, key));
        }

        // 路径作键：不区分大小写，忽略末尾的分隔符
        private static bool SameKey(string a, string b)
        {
            if (a == null || b == null)
            {
                return false;
            }
            return string.Equals(a.TrimEnd('\\', '/'), b.TrimEnd('\\', '/'), StringComparison.OrdinalIgnoreCase);
        }

        private IEnumerable<IMetadataContainer> RefContainers()
        {
            return _refKeys.Select(k => _container.GetContainer(k)).Where(c => c != null).ToList();
        }
    }

    /// <summary>
    /// 把另一个设计时引擎作为只读容器
    /// </summary>
    internal class RefEngineContainer : IMetadataContainer
    {
        private readonly IMetadataDesigntimeEngine _engine;

        internal RefEngineContainer(string key, IMetadataDesigntimeEngine engine)
        {
            Key = key;
            _engine = engine;
        }

        public string Key { get; private set; }

        // 被引用的引擎自己的对象不改属主
        public IMetadataEngine Engine { get; set; }

        public bool HasObject(string fullName)
        {
            return _engine.HasObject(fullName);
        }

        public bool HasObjectInCache(string fullName)
        {
            return _engine.HasObjectInCache(fullName);
        }

        public IRootMetadataObject GetObject(string fullName)
        {
            return _engine.TryGetObject(fullName);
        }

        /// <summary>
        /// 被引用的设计时引擎自己工程里的全名
        /// </summary>
        public string[] GetFullNames()
        {
            var designtime = _engine as MetadataDesigntimeEngine;
            return designtime != null ? designtime.GetFullNames(designtime.Key) : _engine.GetFullNames();
        }

        public string[] GetFullNames(RootObjectType objectType)
        {
            return _engine.GetFullNames(objectType);
        }

        public void Refresh()
        {
        }
    }

    /// <summary>
    /// 把一个只读存储（如引用的程序集）作为容器，读出的对象缓存起来
    /// </summary>
    internal class RefStorageContainer : IMetadataContainer
    {
        private readonly IMetadataStorage _storage;
        private readonly Dictionary<string, IRootMetadataObject> _cache = new Dictionary<string, IRootMetadataObject>(StringComparer.OrdinalIgnoreCase);
        private IMetadataEngine _engine;

        internal RefStorageContainer(string key, IMetadataStorage storage)
        {
            Key = key;
            _storage = storage;
        }

        public string Key { get; private set; }

        public IMetadataEngine Engine
        {
            get { return _engine; }
            set
            {
                _engine = value;
                _storage.Engine = value;
            }
        }

        public bool HasObject(string fullName)
        {
            return _storage.HasObject(fullName);
        }

        public bool HasObjectInCache(string fullName)
        {
            return fullName != null && _cache.ContainsKey(fullName);
        }

        public IRootMetadataObject GetObject(string fullName)
        {
            IRootMetadataObject result;
            if (_cache.TryGetValue(fullName, out result))
            {
                return result;
            }
            if (!_storage.HasObject(fullName))
            {
                return null;
            }
            var pair = _storage.GetObjectPair(fullName);
            if (pair == null || pair.MetadataObject == null)
            {
                return null;
            }
            result = pair.MetadataObject;
            var aware = result as IMetadataEngineAware;
            if (aware != null)
            {
                aware.Engine = _engine;
            }
            _cache[fullName] = result;
            return result;
        }

        public string[] GetFullNames()
        {
            return _storage.GetFullNames();
        }

        public string[] GetFullNames(RootObjectType objectType)
        {
            return _storage.GetFullNames(objectType);
        }

        public void Refresh()
        {
            _storage.Reload();
            _cache.Clear();
        }
    }
}

namespace VALRELIO.Studio.Metadata.Engine
{
    /// <summary>
    /// 元数据选择时的筛选
    /// </summary>
    public interface IMetadataFilter
    {
        bool Accept(IMetadataDesigntimeEngine engine, string fullName, RootObjectType objType);
    }
}
