// Stand-in for the maker's metadata containers (VALRELIO.Runtime.Metadata.Engine.Containers): a cache of loaded objects over a storage, and a composite of containers.
using System;
using System.Collections.Generic;
using System.Linq;
using VALRELIO.Runtime.Metadata.Engine.Serialization;
using VALRELIO.Runtime.Metadata.Engine.Storages;
using VALRELIO.Runtime.Metadata.Model;

namespace VALRELIO.Runtime.Metadata.Engine.Containers
{
    /// <summary>
    /// 元数据容器：按全名给出对象
    /// </summary>
    public interface IMetadataContainer : IMetadataEngineAware
    {
        string Key { get; }

        bool HasObject(string fullName);

        bool HasObjectInCache(string fullName);

        IRootMetadataObject GetObject(string fullName);

        string[] GetFullNames();

        string[] GetFullNames(RootObjectType objectType);

        void Refresh();
    }

    /// <summary>
    /// 可编辑的容器：缓存从存储读出的对象，增、删、存都写到存储并发出事件
    /// </summary>
    public class EditableAliasMetadataContainer : IMetadataContainer, IMetadataAliasRepository
    {
        private readonly IEditableMetadataStorage _storage;
        private readonly Dictionary<string, IRootMetadataObject> _cache = new Dictionary<string, IRootMetadataObject>(StringComparer.OrdinalIgnoreCase);
        private readonly object _lock = new object();
        private IMetadataEngine _engine;

        public EditableAliasMetadataContainer(IEditableMetadataStorage storage)
            : this(storage.GetType().FullName, storage)
        {
        }

        public EditableAliasMetadataContainer(string key, IEditableMetadataStorage storage)
        {
            if (storage == null)
            {
                throw new ArgumentNullException("storage");
            }
            Key = key;
            _storage = storage;
        }

        public event MetadataAddedHandler MetadataAdded;
        public event MetadataRemovedHandler MetadataRemoved;
        public event MetadataSavedHandler MetadataSaved;
        public event EventHandler AllMetadataRefreshed;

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
            return HasObjectInCache(fullName) || _storage.HasObject(fullName);
        }

        public bool HasObjectInCache(string fullName)
        {
            lock (_lock)
            {
                return fullName != null && _cache.ContainsKey(fullName);
            }
        }

        public IRootMetadataObject GetObject(string fullName)
        {
            IRootMetadataObject result;
            lock (_lock)
            {
                if (_cache.TryGetValue(fullName, out result))
                {
                    return result;
                }
            }
            if (!_storage.HasObject(fullName))
            {
                return null;
            }
            MetadataPair pair = _storage.GetObjectPair(fullName);
            if (pair == null || pair.MetadataObject == null)
            {
                return null;
            }
            result = pair.MetadataObject;
            SetEngine(result);
            lock (_lock)
            {
                _cache[fullName] = result;
            }
            return result;
        }

        public string[] GetFullNames()
        {
            lock (_lock)
            {
                return _storage.GetFullNames().Union(_cache.Keys, StringComparer.OrdinalIgnoreCase).ToArray();
            }
        }

        public string[] GetFullNames(RootObjectType objectType)
        {
            lock (_lock)
            {
                var cached = _cache.Values.Where(o => o.ObjectType == objectType).Select(o => o.FullName);
                return _storage.GetFullNames(objectType).Union(cached, StringComparer.OrdinalIgnoreCase).ToArray();
            }
        }

        public void AddObject(IRootMetadataObject rootObject)
        {
            _storage.AddObject(rootObject);
            SetEngine(rootObject);
            lock (_lock)
            {
                _cache[rootObject.FullName] = rootObject;
            }
            Raise(MetadataAdded, rootObject);
        }

        public MetadataStorageInfo SaveObject(IRootMetadataObject rootObject)
        {
            MetadataStorageInfo info = _storage.SaveObject(rootObject);
            SetEngine(rootObject);
            lock (_lock)
            {
                _cache[rootObject.FullName] = rootObject;
            }
            Raise(MetadataSaved, rootObject);
            return info;
        }

        public void RemoveObject(string fullName)
        {
            _storage.RemoveObject(fullName);
            lock (_lock)
            {
                _cache.Remove(fullName);
            }
            if (MetadataRemoved != null)
            {
                MetadataRemoved(this, fullName);
            }
        }

        /// <summary>
        /// 丢弃缓存的对象，下次读取时从存储重新加载
        /// </summary>
        public void RefreshObject(string fullName)
        {
            lock (_lock)
            {
                _cache.Remove(fullName);
            }
        }

        public void Refresh()
        {
            _storage.Reload();
            lock (_lock)
            {
                _cache.Clear();
            }
            if (AllMetadataRefreshed != null)
            {
                AllMetadataRefreshed(this, EventArgs.Empty);
            }
        }

        public IMultilingualField GetMetadataAlias(string metadataFullName)
        {
            IRootMetadataObject cached = Cached(metadataFullName);
            if (cached != null)
            {
                return cached.Alias;
            }
            var repository = _storage as IMetadataAliasRepository;
            if (repository != null)
            {
                return repository.GetMetadataAlias(metadataFullName);
            }
            IRootMetadataObject loaded = GetObject(metadataFullName);
            return loaded == null ? null : loaded.Alias;
        }

        public IMultilingualField GetMetadataDescription(string metadataFullName)
        {
            IRootMetadataObject cached = Cached(metadataFullName);
            if (cached != null)
            {
                return cached.Description;
            }
            var repository = _storage as IMetadataAliasRepository;
            if (repository != null)
            {
                return repository.GetMetadataDescription(metadataFullName);
            }
            IRootMetadataObject loaded = GetObject(metadataFullName);
            return loaded == null ? null : loaded.Description;
        }

        public RootObjectType? GetMetadataType(string metadataFullName)
        {
            IRootMetadataObject cached = Cached(metadataFullName);
            if (cached != null)
            {
                return cached.ObjectType;
            }
            var repository = _storage as IMetadataAliasRepository;
            if (repository != null)
            {
                return repository.GetMetadataType(metadataFullName);
            }
            if (!_storage.HasObject(metadataFullName))
            {
                return null;
            }
            MetadataStorageInfo info = _storage.GetStorageInfo(metadataFullName);
            return info == null ? (RootObjectType?)null : info.MetadataType;
        }

        private IRootMetadataObject Cached(string fullName)
        {
            IRootMetadataObject result;
            lock (_lock)
            {
                return fullName != null && _cache.TryGetValue(fullName, out result) ? result : null;
            }
        }

        private void SetEngine(IRootMetadataObject rootObject)
        {
            var aware = rootObject as IMetadataEngineAware;
            if (aware != null && _engine != null)
            {
                aware.Engine = _engine;
            }
        }

        private void Raise(MetadataAddedHandler handler, IRootMetadataObject rootObject)
        {
            if (handler != null)
            {
                handler(this, rootObject);
            }
        }

        private void Raise(MetadataSavedHandler handler, IRootMetadataObject rootObject)
        {
            if (handler != null)
            {
                handler(this, rootObject);
            }
        }
    }

    /// <summary>
    /// 组合容器：第一个（默认）容器可编辑，其余按加入顺序只用于查询
    /// </summary>
    public class EditableAliasCompositeMetadataContainer : IMetadataContainer, IMetadataAliasRepository
    {
        private readonly EditableAliasMetadataContainer _default;
        private readonly List<IMetadataContainer> _containers = new List<IMetadataContainer>();
        private IMetadataEngine _engine;

        /// <param name="key">容器的键</param>
        /// <param name="defaultContainer">可编辑的默认容器</param>
        /// <param name="forwardEvents">是否转发默认容器的事件</param>
        public EditableAliasCompositeMetadataContainer(string key, EditableAliasMetadataContainer defaultContainer, bool forwardEvents)
        {
            if (defaultContainer == null)
            {
                throw new ArgumentNullException("defaultContainer");
            }
            Key = key;
            _default = defaultContainer;
            _containers.Add(defaultContainer);
            if (forwardEvents)
            {
                _default.MetadataAdded += (s, o) => { if (MetadataAdded != null) MetadataAdded(this, o); };
                _default.MetadataRemoved += (s, n) => { if (MetadataRemoved != null) MetadataRemoved(this, n); };
                _default.MetadataSaved += (s, o) => { if (MetadataSaved != null) MetadataSaved(this, o); };
                _default.AllMetadataRefreshed += (s, e) => { if (AllMetadataRefreshed != null) AllMetadataRefreshed(this, e); };
            }
        }

        public event MetadataAddedHandler MetadataAdded;
        public event MetadataRemovedHandler MetadataRemoved;
        public event MetadataSavedHandler MetadataSaved;
        public event EventHandler AllMetadataRefreshed;

        public string Key { get; private set; }

        public EditableAliasMetadataContainer DefaultContainer
        {
            get { return _default; }
        }

        public IMetadataEngine Engine
        {
            get { return _engine; }
            set
            {
                _engine = value;
                foreach (IMetadataContainer container in _containers)
                {
                    container.Engine = value;
                }
            }
        }

        /// <summary>
        /// 加入一个只读的引用容器
        /// </summary>
        public void AddContainer(IMetadataContainer container)
        {
            RemoveContainer(container.Key);
            container.Engine = _engine;
            _containers.Add(container);
        }

        public void RemoveContainer(string key)
        {
            _containers.RemoveAll(c => c != _default && c.Key == key);
        }

        public IMetadataContainer GetContainer(string key)
        {
            return _containers.FirstOrDefault(c => c.Key == key);
        }

        public bool HasObject(string fullName)
        {
            return _containers.Any(c => c.HasObject(fullName));
        }

        public bool HasObjectInCache(string fullName)
        {
            return _containers.Any(c => c.HasObjectInCache(fullName));
        }

        public IRootMetadataObject GetObject(string fullName)
        {
            foreach (IMetadataContainer container in _containers)
            {
                if (container.HasObject(fullName))
                {
                    IRootMetadataObject result = container.GetObject(fullName);
                    if (result != null)
                    {
                        return result;
                    }
                }
            }
            return null;
        }

        public string[] GetFullNames()
        {
            return _containers.SelectMany(c => c.GetFullNames()).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
        }

        public string[] GetFullNames(RootObjectType objectType)
        {
            return _containers.SelectMany(c => c.GetFullNames(objectType)).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
        }

        public void AddObject(IRootMetadataObject rootObject)
        {
            _default.AddObject(rootObject);
        }

        public MetadataStorageInfo SaveObject(IRootMetadataObject rootObject)
        {
            return _default.SaveObject(rootObject);
        }

        public void RemoveObject(string fullName)
        {
            _default.RemoveObject(fullName);
        }

        public void RefreshObject(string fullName)
        {
            _default.RefreshObject(fullName);
        }

        public void Refresh()
        {
            foreach (IMetadataContainer container in _containers)
            {
                container.Refresh();
            }
        }

        public IMultilingualField GetMetadataAlias(string metadataFullName)
        {
            IMetadataContainer container = Find(metadataFullName);
            var repository = container as IMetadataAliasRepository;
            if (repository != null)
            {
                return repository.GetMetadataAlias(metadataFullName);
            }
            IRootMetadataObject rootObject = container == null ? null : container.GetObject(metadataFullName);
            return rootObject == null ? null : rootObject.Alias;
        }

        public IMultilingualField GetMetadataDescription(string metadataFullName)
        {
            IMetadataContainer container = Find(metadataFullName);
            var repository = container as IMetadataAliasRepository;
            if (repository != null)
            {
                return repository.GetMetadataDescription(metadataFullName);
            }
            IRootMetadataObject rootObject = container == null ? null : container.GetObject(metadataFullName);
            return rootObject == null ? null : rootObject.Description;
        }

        public RootObjectType? GetMetadataType(string metadataFullName)
        {
            IMetadataContainer container = Find(metadataFullName);
            var repository = container as IMetadataAliasRepository;
            if (repository != null)
            {
                return repository.GetMetadataType(metadataFullName);
            }
            IRootMetadataObject rootObject = container == null ? null : container.GetObject(metadataFullName);
            return rootObject == null ? (RootObjectType?)null : rootObject.ObjectType;
        }

        private IMetadataContainer Find(string fullName)
        {
            return _containers.FirstOrDefault(c => c.HasObject(fullName));
        }
    }
}
