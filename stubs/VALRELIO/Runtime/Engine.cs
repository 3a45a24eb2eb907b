// Stand-in for the maker's metadata engine (VALRELIO.Runtime.Metadata.Engine): objects by full name, held in containers over storages.
using System;
using System.Collections.Generic;
using System.Linq;
using VALRELIO.Runtime.Metadata.Engine.Containers;
using VALRELIO.Runtime.Metadata.Model;

namespace VALRELIO.Runtime.Metadata.Engine
{
    /// <summary>
    /// 元数据引擎：按全名（Namespace.Name）读取元数据对象
    /// </summary>
    public interface IMetadataEngine
    {
        IRootMetadataObject GetObject(string fullName);

        T GetObject<T>(string fullName) where T : class;

        IRootMetadataObject TryGetObject(string fullName);

        T TryGetObject<T>(string fullName) where T : class;

        bool HasObject(string fullName);

        string[] GetFullNames();

        string[] GetFullNames(RootObjectType objectType);

        void VisitObjects(MetadataVisitor visitor, RootObjectType objectType);
    }

    /// <summary>
    /// 知道自己所属元数据引擎的对象
    /// </summary>
    public interface IMetadataEngineAware
    {
        IMetadataEngine Engine { get; set; }
    }

    /// <summary>
    /// 元数据引用管理器
    /// </summary>
    public interface IReferenceManager
    {
        void CheckAllReferences(bool rebuild);
    }

    /// <summary>
    /// 遍历元数据对象；将 cancel 置为 true 结束遍历
    /// </summary>
    public delegate void MetadataVisitor(IRootMetadataObject rootObject, ref bool cancel);

    public delegate void MetadataAddedHandler(object sender, IRootMetadataObject rootObject);

    public delegate void MetadataRemovedHandler(object sender, string fullName);

    public delegate void MetadataSavedHandler(object sender, IRootMetadataObject rootObject);

    /// <summary>
    /// 元数据引擎的异常：代码（"编号$名称"）加参数
    /// </summary>
    [Serializable]
    public class VALRELIOMetadataException : Exception
    {
        public VALRELIOMetadataException(string code, params object[] args)
            : this(null, code, args)
        {
        }

        public VALRELIOMetadataException(Exception innerException, string code, params object[] args)
            : base(FormatMessage(code, args), innerException)
        {
        }

        private static string FormatMessage(string code, object[] args)
        {
            if (args == null || args.Length == 0)
            {
                return code;
            }
            return code + ": " + string.Join(", ", args.Select(a => Convert.ToString(a)).ToArray());
        }
    }

    /// <summary>
    /// 元数据引擎的基类：查询都交给 Container
    /// </summary>
    public abstract class AbstractMetadataEngine : IMetadataEngine
    {
        public virtual bool DesignMode
        {
            get { return false; }
        }

        /// <summary>
        /// 用于查询所有的元数据
        /// </summary>
        protected abstract IMetadataContainer Container { get; }

        public IRootMetadataObject GetObject(string fullName)
        {
            IRootMetadataObject result = TryGetObject(fullName);
            if (result == null)
            {
                throw new VALRELIOMetadataException("000001$METADATA_NOT_FOUND", fullName);
            }
            return result;
        }

        public T GetObject<T>(string fullName) where T : class
        {
            IRootMetadataObject result = GetObject(fullName);
            T typed = result as T;
            if (typed == null)
            {
                throw new VALRELIOMetadataException("000002$METADATA_TYPE_MISMATCH", fullName, typeof(T).Name, result.GetType().Name);
            }
            return typed;
        }

        public IRootMetadataObject TryGetObject(string fullName)
        {
            if (string.IsNullOrEmpty(fullName))
            {
                return null;
            }
            return Container.GetObject(fullName);
        }

        public T TryGetObject<T>(string fullName) where T : class
        {
            return TryGetObject(fullName) as T;
        }

        public bool HasObject(string fullName)
        {
            return !string.IsNullOrEmpty(fullName) && Container.HasObject(fullName);
        }

        public string[] GetFullNames()
        {
            return Container.GetFullNames();
        }

        public string[] GetFullNames(RootObjectType objectType)
        {
            return Container.GetFullNames(objectType);
        }

        public void VisitObjects(MetadataVisitor visitor, RootObjectType objectType)
        {
            bool cancel = false;
            foreach (string fullName in GetFullNames(objectType))
            {
                IRootMetadataObject rootObject = TryGetObject(fullName);
                if (rootObject == null)
                {
                    continue;
                }
                visitor(rootObject, ref cancel);
                if (cancel)
                {
                    break;
                }
            }
        }
    }
}
