/*
 * Builds and serves an index of the metadata packaged in "*.Metadata.dll" files under the
 * business-system assembly directory of the solution open in Visual Studio. Reload clears all
 * state, finds the solution directory through the DTE automation object, and wraps each assembly
 * found, subfolders included, in an AssemblyFileMetadataStorage. It records one
 * MetadataStorageInfo per full name in a map that ignores case. A lookup by full name first checks
 * that map, then asks the per-assembly storages in _assemblyStorages order and uses the first that
 * reports the name. Per-type name lists are built on first request and kept until the next Reload,
 * and adding, removing and saving change nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using VALRELIO.Runtime.Metadata.Engine;
using VALRELIO.Runtime.Metadata.Engine.Serialization;
using VALRELIO.Runtime.Metadata.Engine.Storages;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Studio.Metadata.Engine;
using System.Linq;
using VALRELIO.Studio.Metadata.References;
using VALRELIO.Runtime.Common;
using System.Xml.Serialization;
using log4net;
using System.IO.Pipes;
using System.Security.Principal;
using VALRELIO.Runtime.Metadata.Engine.Containers;

namespace VALRELIO.Studio.VSExtension.Designer.IStudio.Engine
{
    /// <summary>
    /// 从解决方案的业务系统程序集中读取元数据的存储
    /// </summary>
    internal class AppSysGlobalMetadataStorage : IEditableMetadataStorage, IMetadataAliasRepository
    {
        /// <summary>
        /// Used only to serialize creation of _instance.
        /// </summary>
        private static object LOCK = new object();

        /// <summary>
        /// 为强制Singleton定义的静态变量
        /// </summary>
        private static AppSysGlobalMetadataStorage _instance;
        /// <summary>
        /// 为支持Singleton提供的静态属性
        /// </summary>
        public static AppSysGlobalMetadataStorage Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (LOCK)
                    {
                        // Same double-checked creation as the engine's Instance: an unlocked test
                        // first, then a second test under LOCK so only one storage gets built.
                        if (_instance == null)
                        {
                            _instance = new AppSysGlobalMetadataStorage();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// 存储的程序集相关信息
        /// </summary>
        private Dictionary<string, AssemblyFileMetadataStorage> _assemblyStorages = new Dictionary<string, AssemblyFileMetadataStorage>();

        /// <summary>
        /// 所有的对象及所在存储的对应关系
        /// </summary>
        private Dictionary<string, MetadataStorageInfo> _allMetadataFullNames =
            new Dictionary<string, MetadataStorageInfo>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// 按类型分类缓存的对象所在存储的对应关系
        /// </summary>
        private Dictionary<RootObjectType, string[]> _allMetadataFullNamesByType =
            new Dictionary<RootObjectType, string[]>();
        /// <summary>
        /// 构造函数
        /// </summary>
        private AppSysGlobalMetadataStorage()
        {
            // Indexing happens at construction, so if no solution is open when Instance is first
            // read, the index stays empty until Reload is called again.
            Reload();
        }

        #region public methods

        /// <summary>
        /// 重新加载
        /// </summary>
        public void Reload()
        {
            // All three collections are cleared together, including the lazily built per-type
            // arrays, so none of them can describe assemblies from an earlier scan.
            _allMetadataFullNames.Clear();
            _allMetadataFullNamesByType.Clear();
            _assemblyStorages.Clear();

            // 获取解决方案所在的目录
            string slnDir = GetSolutionDir();
            // No open solution, or a solution folder that no longer exists, leaves the index empty
            // instead of throwing.
            if (string.IsNullOrEmpty(slnDir) || !Directory.Exists(slnDir))
            {
                return;
            }
            string assemblyDir = InternalIStudioHelper.GetSlnBizSysAssemblyDir(slnDir);
            // A solution without the business-system assembly folder also ends with an empty
            // index.
            if (!Directory.Exists(assemblyDir))
            {
                return;
            }
            HashSet<string> checkedAssemblyFiles = new HashSet<string>();
            // The search is recursive, so metadata assemblies in any subfolder are indexed; the
            // returned paths are combined with assemblyDir, and these exact strings become the
            // _assemblyStorages keys.
            string[] assemblyFiles = Directory.GetFiles(assemblyDir, "*.Metadata.dll", SearchOption.AllDirectories);
            foreach (string assemblyFile in assemblyFiles)
            {
                // Guards the Add on _assemblyStorages below, which would throw if the same path
                // came up twice in one pass.
                if (checkedAssemblyFiles.Contains(assemblyFile)) continue;
                AssemblyFileMetadataStorage assemblyStorage = new AssemblyFileMetadataStorage(assemblyFile);
                MetadataStorageInfo[] storageInfos = assemblyStorage.StorageInfo;
                Array.ForEach(storageInfos, (info) =>
                {
                    // Full names compare without case; a name found in two assemblies, even
                    // differing only in case, keeps the entry of the first assembly.
                    if (!_allMetadataFullNames.ContainsKey(info.MetadataFullName))
                    {
                        _allMetadataFullNames.Add(info.MetadataFullName, info);
                    }
                });
                // Each scanned assembly is kept even when an earlier one shadowed all its names,
                // so path lookups and per-type lists still see it. For example, "Sales.Order" in
                // two assemblies appears once in GetFullNames() but may appear twice in
                // GetFullNames(type) if both report it for that type.
                _assemblyStorages.Add(assemblyFile, assemblyStorage);
                checkedAssemblyFiles.Add(assemblyFile);
            }

            checkedAssemblyFiles.Clear();
        }

        /// <summary>
        /// 获取当前解决方案的工作目录（包括解决方案文件）
        /// </summary>
        /// <returns></returns>
        private string GetSolutionDir()
        {
            // Reads the open solution from Visual Studio's automation model through the designer
            // package.
            EnvDTE80.DTE2 dte = DesignerPackage.Instance.DTE2;
            EnvDTE.Solution sln = dte.Solution;
            // A closed or absent solution yields null, which Reload treats as nothing to index.
            if (sln == null || !sln.IsOpen)
            {
                return null;
            }
            string fullName = sln.FullName;
            if (string.IsNullOrEmpty(fullName))
            {
                return null;
            }
            // The directory that contains the .sln file, not the file itself.
            return Path.GetDirectoryName(fullName);
        }
        /// <summary>
        /// 添加对象
        /// </summary>
        /// <param name="rootObject"></param>
        public void AddObject(IRootMetadataObject rootObject)
        {
            // Returns at once; objects enter the index only when Reload finds them in an assembly.
            return;
        }

        /// <summary>
        /// 移除对象
        /// </summary>
        /// <param name="fullName"></param>
        public void RemoveObject(string fullName)
        {
            // Nothing is removed; a name stays indexed until a Reload no longer finds it.
            return;
        }

        /// <summary>
        /// 保存对象
        /// </summary>
        /// <param name="rootObject"></param>
        /// <returns></returns>
        public MetadataStorageInfo SaveObject(IRootMetadataObject rootObject)
        {
            // Nothing is written; callers get MetadataStorageInfo.Empty rather than a location.
            return MetadataStorageInfo.Empty;
        }
        #endregion


        #region IMetadataStorage members

        /// <summary>
        /// 获取所有元数据全名
        /// </summary>
        /// <returns></returns>
        public string[] GetFullNames()
        {
            // One entry per name, ignoring case, spelled as in the first assembly that supplied
            // it.
            return _allMetadataFullNames.Keys.ToArray();
        }
        /// <summary>
        /// 根据指定的元数据类型获取元数据全名
        /// </summary>
        /// <param name="objectType"></param>
        /// <returns></returns>
        public string[] GetFullNames(RootObjectType objectType)
        {
            // Built on first request for each type and then cached; an empty array is cached too,
            // so a type with no objects is not rescanned until Reload clears the cache.
            if (!_allMetadataFullNamesByType.ContainsKey(objectType))
            {
                List<string> fullNames = new List<string>();
                foreach (AssemblyFileMetadataStorage storage in _assemblyStorages.Values)
                {
                    string[] curFullNames = storage.GetFullNames(objectType);
                    // Names are appended as each assembly reports them, and duplicates across
                    // assemblies are not removed.
                    fullNames.AddRange(curFullNames);
                }
                _allMetadataFullNamesByType.Add(objectType, fullNames.ToArray());
            }
            return _allMetadataFullNamesByType[objectType];
        }
        /// <summary>
        /// 判断指定的对象是否存在
        /// </summary>
        /// <param name="fullName"></param>
        /// <returns></returns>
        public bool HasObject(string fullName)
        {
            // The index's comparer ignores case, so "sales.order" finds an entry stored as
            // "Sales.Order".
            return _allMetadataFullNames.ContainsKey(fullName);
        }
        /// <summary>
        /// 获取对象对（实际类型全名＋内容流）
        /// </summary>
        /// <param name="fullName"></param>
        /// <returns></returns>
        public MetadataPair GetObjectPair(string fullName)
        {
            // Names unknown to the index give null before any assembly is scanned.
            if (!HasObject(fullName))
            {
                return null;
            }
            // The first assembly whose own HasObject accepts the name supplies the pair; later
            // assemblies that hold the same name are not read.
            foreach (KeyValuePair<string, AssemblyFileMetadataStorage> pair in _assemblyStorages)
            {
                if (pair.Value.HasObject(fullName))
                {
                    return pair.Value.GetObjectPair(fullName);
                }
            }
            return null;
        }
        /// <summary>
        /// 获取对象内容流
        /// </summary>
        /// <param name="fullName"></param>
        /// <returns></returns>
        public Stream GetObjectStream(string fullName)
        {
            if (!HasObject(fullName))
            {
                return null;
            }
            foreach (KeyValuePair<string, AssemblyFileMetadataStorage> pair in _assemblyStorages)
            {
                if (pair.Value.HasObject(fullName))
                {
                    return pair.Value.GetObjectStream(fullName);
                }
            }
            return null;
        }
        /// <summary>
        /// 获取对象元数据对应的内容
        /// </summary>
        /// <param name="metadataFullName"></param>
        /// <returns></returns>
        public MetadataStorageInfo GetStorageInfo(string metadataFullName)
        {
            if (!HasObject(metadataFullName))
            {
                return null;
            }
            foreach (KeyValuePair<string, AssemblyFileMetadataStorage> pair in _assemblyStorages)
            {
                if (pair.Value.HasObject(metadataFullName))
                {
                    return pair.Value.GetStorageInfo(metadataFullName);
                }
            }
            // Reached when the index knows the name but no assembly storage reports it; this case
            // returns MetadataStorageInfo.Empty, while an unknown name returns null above.
            return MetadataStorageInfo.Empty;
        }
        /// <summary>
        /// 获取对象存储的信息(只读)
        /// </summary>
        public MetadataStorageInfo[] StorageInfo
        {
            // A new array of the index's values, one per distinct name ignoring case, so callers
            // cannot add or remove index entries through it.
            get { return _allMetadataFullNames.Values.ToArray(); }
        }
        /// <summary>
        /// 获取指定程序集文件中的所有元数据全名
        /// </summary>
        /// <param name="containerKey">程序集文件路径</param>
        /// <returns>获取的元数据全名；如果未找到则返回空数组</returns>
        public string[] GetFullNames(string containerKey)
        {
            // A linear scan over the assembly paths using an ordinal, case-sensitive comparison,
            // so containerKey must match the path exactly as the scan produced it.
            foreach (KeyValuePair<string, AssemblyFileMetadataStorage> pair in _assemblyStorages)
            {
                if (string.Equals(containerKey, pair.Key))
                {
                    return pair.Value.GetFullNames();
                }
            }
            // An unknown path gives an empty array, not null.
            return new string[0];
        }
        /// <summary>
        /// 获取包含指定元数据实例的程序集文件路径
        /// </summary>
        /// <param name="metadataFullName">指定的元数据实例全名</param>
        /// <returns>程序集文件路径；如果未找到则返回空字符串</returns>
        public string GetRefEngineFullPath(string metadataFullName)
        {
            // Unlike the other lookups, there is no index check first; each assembly is asked in
            // turn and the first holder's path is returned.
            foreach (KeyValuePair<string, AssemblyFileMetadataStorage> pair in _assemblyStorages)
            {
                if (pair.Value.HasObject(metadataFullName))
                {
                    return pair.Key;
                }
            }
            return string.Empty;
        }
        #endregion
        #region IMetadataEngineAware members

        /// <summary>
        /// 通过元数据引擎管理器实例化的引擎实例
        /// </summary>
        public IMetadataEngine Engine
        {
            get;
            set;
        }
        #endregion
        #region IMetadataAliasRepository members
        /// <summary>
        /// 获取指定的元数据实例全名的别名
        /// </summary>
        /// <param name="metadataFullName">指定的元数据实例全名</param>
        /// <returns>获取到的别名；如果仓库中未找到指定的元数据实例全名对应的别名则返回null值</returns>
        public IMultilingualField GetMetadataAlias(string metadataFullName)
        {
            // Alias, description and type lookups follow one pattern: an index check, then the
            // first assembly storage that reports the name answers; unknown names give null.
            if (!HasObject(metadataFullName))
            {
                return null;
            }
            ICollection<AssemblyFileMetadataStorage> list = _assemblyStorages.Values;
            foreach (AssemblyFileMetadataStorage storage in list)
            {
                if (storage.HasObject(metadataFullName))
                {
                    return storage.GetMetadataAlias(metadataFullName);
                }
            }
            return null;
        }
        /// <summary>
        /// 获取指定的元数据实例全名的描述
        /// </summary>
        /// <param name="metadataFullName">指定的元数据实例全名</param>
        /// <returns>获取到的描述；如果仓库中未找到指定的元数据实例全名对应的描述则返回null值</returns>
        public IMultilingualField GetMetadataDescription(string metadataFullName)
        {
            if (!HasObject(metadataFullName))
            {
                return null;
            }
            ICollection<AssemblyFileMetadataStorage> list = _assemblyStorages.Values;
            foreach (AssemblyFileMetadataStorage storage in list)
            {
                if (storage.HasObject(metadataFullName))
                {
                    return storage.GetMetadataDescription(metadataFullName);
                }
            }
            return null;
        }
        /// <summary>
        /// 获取指定的元数据实例全名的类型
        /// </summary>
        /// <param name="metadataFullName">指定的元数据实例全名</param>
        /// <returns>获取到的类型；如果仓库中未找到指定的元数据实例全名对应的类型则返回null值</returns>
        public RootObjectType? GetMetadataType(string metadataFullName)
        {
            if (!HasObject(metadataFullName))
            {
                return null;
            }
            ICollection<AssemblyFileMetadataStorage> list = _assemblyStorages.Values;
            foreach (AssemblyFileMetadataStorage storage in list)
            {
                if (storage.HasObject(metadataFullName))
                {
                    // The type comes from the assembly storage, and a null from it is passed on
                    // unchanged.
                    return storage.GetMetadataType(metadataFullName);
                }
            }
            return null;
        }
        #endregion
    }
}
