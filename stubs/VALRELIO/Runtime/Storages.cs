// Stand-in for the maker's metadata storages (VALRELIO.Runtime.Metadata.Engine.Storages): where metadata files live and how they are listed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using VALRELIO.Runtime.Metadata.Engine.Serialization;
using VALRELIO.Runtime.Metadata.Model;

namespace VALRELIO.Runtime.Metadata.Engine.Storages
{
    /// <summary>
    /// 一个元数据对象在存储中的位置
    /// </summary>
    public class MetadataStorageInfo
    {
        public static readonly MetadataStorageInfo Empty = new MetadataStorageInfo();

        public string MetadataFullName { get; set; }

        public RootObjectType MetadataType { get; set; }

        public string StorageURL { get; set; }
    }

    /// <summary>
    /// 不加载对象即可取得别名、描述、类型的仓库
    /// </summary>
    public interface IMetadataAliasRepository
    {
        IMultilingualField GetMetadataAlias(string metadataFullName);

        IMultilingualField GetMetadataDescription(string metadataFullName);

        RootObjectType? GetMetadataType(string metadataFullName);
    }

    /// <summary>
    /// 元数据存储
    /// </summary>
    public interface IMetadataStorage : IMetadataEngineAware
    {
        void Reload();

        string[] GetFullNames();

        string[] GetFullNames(RootObjectType objectType);

        bool HasObject(string fullName);

        MetadataPair GetObjectPair(string fullName);

        MetadataStorageInfo GetStorageInfo(string metadataFullName);
    }

    /// <summary>
    /// 可写的元数据存储
    /// </summary>
    public interface IEditableMetadataStorage : IMetadataStorage
    {
        void AddObject(IRootMetadataObject rootObject);

        void RemoveObject(string fullName);

        MetadataStorageInfo SaveObject(IRootMetadataObject rootObject);
    }

    /// <summary>
    /// 可写存储的基类；读出的对象交给所属引擎
    /// </summary>
    public abstract class AbstractEditableMetadataStorage : IEditableMetadataStorage
    {
        public IMetadataEngine Engine { get; set; }

        public abstract void Reload();

        public abstract void AddObject(IRootMetadataObject rootObject);

        public abstract void RemoveObject(string fullName);

        public abstract MetadataStorageInfo SaveObject(IRootMetadataObject rootObject);

        public abstract string[] GetFullNames();

        public abstract string[] GetFullNames(RootObjectType objectType);

        public abstract bool HasObject(string fullName);

        public abstract MetadataStorageInfo GetStorageInfo(string metadataFullName);

        public abstract MetadataStorageInfo[] StorageInfo { get; }

        public MetadataPair GetObjectPair(string fullName)
        {
            MetadataPair pair = InnerGetObjectPair(fullName);
            if (pair != null && pair.MetadataObject is IMetadataEngineAware)
            {
                ((IMetadataEngineAware)pair.MetadataObject).Engine = Engine;
            }
            return pair;
        }

        protected abstract MetadataPair InnerGetObjectPair(string fullName);
    }

    /// <summary>
    /// 只读存储：一个程序集中作为嵌入资源的元数据文件（资源名 = 全名 + 扩展名）
    /// </summary>
    public class AssemblyFileMetadataStorage : IMetadataStorage, IMetadataAliasRepository
    {
        private readonly string _assemblyFile;
        private Assembly _assembly;
        private readonly Dictionary<string, MetadataStorageInfo> _infos = new Dictionary<string, MetadataStorageInfo>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> _resourceNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public AssemblyFileMetadataStorage(string assemblyFile)
        {
            _assemblyFile = assemblyFile;
            Reload();
        }

        public IMetadataEngine Engine { get; set; }

        public void Reload()
        {
            _infos.Clear();
            _resourceNames.Clear();
            _assembly = Assembly.Load(File.ReadAllBytes(_assemblyFile));
            foreach (string resourceName in _assembly.GetManifestResourceNames())
            {
                RootObjectType type = resourceName.GetRootObjectType();
                if (type == RootObjectType.Unknown)
                {
                    continue;
                }
                string fullName = resourceName.Substring(0, resourceName.Length - type.GetExtension().Length);
                _resourceNames[fullName] = resourceName;
                _infos[fullName] = new MetadataStorageInfo
                {
                    MetadataFullName = fullName,
                    MetadataType = type,
                    StorageURL = _assemblyFile + "#" + resourceName
                };
            }
        }

        public string[] GetFullNames()
        {
            return _infos.Keys.ToArray();
        }

        public string[] GetFullNames(RootObjectType objectType)
        {
            return _infos.Values.Where(i => i.MetadataType == objectType).Select(i => i.MetadataFullName).ToArray();
        }

        public bool HasObject(string fullName)
        {
            return fullName != null && _infos.ContainsKey(fullName);
        }

        public Stream GetObjectStream(string fullName)
        {
            string resourceName;
            if (fullName == null || !_resourceNames.TryGetValue(fullName, out resourceName))
            {
                return null;
            }
            return _assembly.GetManifestResourceStream(resourceName);
        }

        public MetadataPair GetObjectPair(string fullName)
        {
            using (Stream stream = GetObjectStream(fullName))
            {
                if (stream == null)
                {
                    return null;
                }
                return MetadataSerializer.Instance.Deserialize(stream, fullName, _infos[fullName].MetadataType, Engine);
            }
        }

        public MetadataStorageInfo GetStorageInfo(string metadataFullName)
        {
            MetadataStorageInfo info;
            if (metadataFullName != null && _infos.TryGetValue(metadataFullName, out info))
            {
                return info;
            }
            return MetadataStorageInfo.Empty;
        }

        public MetadataStorageInfo[] StorageInfo
        {
            get { return _infos.Values.ToArray(); }
        }

        public IMultilingualField GetMetadataAlias(string metadataFullName)
        {
            using (Stream stream = GetObjectStream(metadataFullName))
            {
                return stream == null ? null : MetadataFileAliasHelper.ReadAlias(stream, false);
            }
        }

        public IMultilingualField GetMetadataDescription(string metadataFullName)
        {
            using (Stream stream = GetObjectStream(metadataFullName))
            {
                return stream == null ? null : MetadataFileAliasHelper.ReadDescription(stream, false);
            }
        }

        public RootObjectType? GetMetadataType(string metadataFullName)
        {
            if (!HasObject(metadataFullName))
            {
                return null;
            }
            return _infos[metadataFullName].MetadataType;
        }
    }
}
