// Stand-in for the maker's metadata reference tracking and refactoring (VALRELIO.Studio.Metadata.References.*): finds the properties that hold another object's full name and rewrites them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using VALRELIO.Runtime.Metadata.Engine;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Studio.Common.Utils;
using VALRELIO.Studio.Metadata.Engine;
using VALRELIO.Studio.Metadata.References.Change;
using VALRELIO.Studio.Metadata.References.Command;
using VALRELIO.Studio.Metadata.References.Process;

namespace VALRELIO.Studio.Metadata.References.Process
{
    /// <summary>
    /// 一处引用：referrer 的 objectPath 处的字符串属性值为被引用对象的全名
    /// </summary>
    public class MetadataReference
    {
        internal MetadataReference(IRootMetadataObject referrer, string objectPath, object owner, PropertyInfo property, IList list, int index)
        {
            Referrer = referrer;
            ObjectPath = objectPath;
            Owner = owner;
            Property = property;
            List = list;
            Index = index;
        }

        public IRootMetadataObject Referrer { get; private set; }

        public string ObjectPath { get; private set; }

        internal object Owner { get; private set; }

        internal PropertyInfo Property { get; private set; }

        internal IList List { get; private set; }

        internal int Index { get; private set; }

        internal string Value
        {
            get { return List != null ? List[Index] as string : Property.GetValue(Owner, null) as string; }
        }

        internal void SetValue(string value)
        {
            if (List != null)
            {
                List[Index] = value;
            }
            else
            {
                Property.SetValue(Owner, value, null);
            }
        }
    }

    /// <summary>
    /// 一个设计时引擎的引用管理：索引引擎自己的对象里出现的其他对象全名
    /// </summary>
    public class ReferenceManager : IReferenceManager
    {
        private readonly IMetadataDesigntimeEngine _engine;
        // 被引用的全名 -> 引用它的对象全名
        private Dictionary<string, HashSet<string>> _index;

        public ReferenceManager(IMetadataDesigntimeEngine engine)
        {
            _engine = engine;
            _engine.MetadataSaved += (s, o) => Reindex(o.FullName, o);
            _engine.MetadataAdded += (s, o) => Reindex(o.FullName, o);
            _engine.MetadataRemoved += (s, n) => Reindex(n, null);
            _engine.AllMetadataRefreshed += (s, e) => _index = null;
        }

        public IMetadataDesigntimeEngine Engine
        {
            get { return _engine; }
        }

        /// <summary>
        /// 建立引用索引；rebuild 为 false 时已建立的索引保持不变
        /// </summary>
        public void CheckAllReferences(bool rebuild)
        {
            if (_index != null && !rebuild)
            {
                return;
            }
            var index = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
            var names = new HashSet<string>(_engine.GetFullNames(), StringComparer.OrdinalIgnoreCase);
            foreach (string fullName in names.ToArray())
            {
                if (_engine.IsFromRefEngineOrRefAssembly(fullName))
                {
                    continue;
                }
                IRootMetadataObject obj = _engine.TryGetObject(fullName);
                if (obj == null)
                {
                    continue;
                }
                foreach (var value in ReferenceScanner.Scan(obj).Select(r => r.Value).Where(v => v != null && names.Contains(v)))
                {
                    AddToIndex(index, value, fullName);
                }
            }
            _index = index;
        }

        /// <summary>
        /// 引擎自己的对象中引用 targetFullName 的所有位置
        /// </summary>
        public MetadataReference[] FindReferences(string targetFullName)
        {
            CheckAllReferences(false);
            HashSet<string> referrers;
            if (string.IsNullOrEmpty(targetFullName) || !_index.TryGetValue(targetFullName, out referrers))
            {
                return new MetadataReference[0];
            }
            var result = new List<MetadataReference>();
            foreach (string referrerName in referrers.ToArray())
            {
                IRootMetadataObject referrer = _engine.TryGetObject(referrerName);
                if (referrer == null)
                {
                    continue;
                }
                result.AddRange(ReferenceScanner.Scan(referrer).Where(r => string.Equals(r.Value, targetFullName, StringComparison.OrdinalIgnoreCase)));
            }
            return result.ToArray();
        }

        private void Reindex(string fullName, IRootMetadataObject obj)
        {
            if (_index == null || string.IsNullOrEmpty(fullName))
            {
                return;
            }
            foreach (var set in _index.Values)
            {
                set.Remove(fullName);
            }
            if (obj == null)
            {
                return;
            }
            foreach (var value in ReferenceScanner.Scan(obj).Select(r => r.Value).Where(v => !string.IsNullOrEmpty(v) && v.Contains('.')))
            {
                AddToIndex(_index, value, fullName);
            }
        }

        private static void AddToIndex(Dictionary<string, HashSet<string>> index, string target, string referrer)
        {
            if (string.Equals(target, referrer, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            HashSet<string> set;
            if (!index.TryGetValue(target, out set))
            {
                set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                index.Add(target, set);
            }
            set.Add(referrer);
        }
    }

    /// <summary>
    /// 遍历元数据对象的可写字符串属性（含集合中的模型对象与字符串）
    /// </summary>
    internal static class ReferenceScanner
    {
        internal static IEnumerable<MetadataReference> Scan(IRootMetadataObject root)
        {
            var result = new List<MetadataReference>();
            var visited = new HashSet<object>(new ReferenceComparer());
            Walk(root, root, "", result, visited);
            return result;
        }

        private static void Walk(IRootMetadataObject root, object obj, string path, List<MetadataReference> result, HashSet<object> visited)
        {
            if (obj == null || !visited.Add(obj))
            {
                return;
            }
            foreach (PropertyInfo property in obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.GetIndexParameters().Length > 0 || !property.CanRead)
                {
                    continue;
                }
                if (typeof(IMetadataEngine).IsAssignableFrom(property.PropertyType) || typeof(IMultilingualField).IsAssignableFrom(property.PropertyType))
                {
                    continue;
                }
                string propertyPath = path + "/" + property.Name;
                if (property.PropertyType == typeof(string))
                {
                    if (property.CanWrite && property.GetSetMethod() != null)
                    {
                        result.Add(new MetadataReference(root, propertyPath, obj, property, null, 0));
                    }
                    continue;
                }
                object value;
                try
                {
                    value = property.GetValue(obj, null);
                }
                catch (TargetInvocationException)
                {
                    continue;
                }
                if (value == null)
                {
                    continue;
                }
                var list = value as IList;
                if (list != null)
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        string itemPath = propertyPath + "[" + i + "]";
                        if (list[i] is string)
                        {
                            if (!list.IsReadOnly)
                            {
                                result.Add(new MetadataReference(root, itemPath, obj, property, list, i));
                            }
                        }
                        else if (IsModel(list[i]))
                        {
                            Walk(root, list[i], itemPath, result, visited);
                        }
                    }
                }
                else if (IsModel(value))
                {
                    Walk(root, value, propertyPath, result, visited);
                }
            }
        }

        // 只深入元数据模型自己的类型
        private static bool IsModel(object value)
        {
            if (value == null)
            {
                return false;
            }
            Type type = value.GetType();
            return !type.IsPrimitive && !type.IsEnum && type.Namespace != null && type.Namespace.StartsWith("VALRELIO.Runtime.Metadata.Model", StringComparison.Ordinal);
        }

        private sealed class ReferenceComparer : IEqualityComparer<object>
        {
            public new bool Equals(object x, object y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(object obj)
            {
                return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
            }
        }
    }
}

namespace VALRELIO.Studio.Metadata.References.Change
{
    /// <summary>
    /// 预览的每一处修改：所在对象、属性路径、旧值、新值
    /// </summary>
    public delegate void PreviewCallBack(IRootMetadataObject metadata, string objectPath, object oldValue, object newValue);

    /// <summary>
    /// 一次重构将做的修改
    /// </summary>
    public class ChangePreview
    {
        private readonly List<PreviewItem> _items = new List<PreviewItem>();

        internal void Add(IRootMetadataObject metadata, string objectPath, object oldValue, object newValue)
        {
            _items.Add(new PreviewItem { Metadata = metadata, ObjectPath = objectPath, OldValue = oldValue, NewValue = newValue });
        }

        public int Count
        {
            get { return _items.Count; }
        }

        /// <summary>
        /// 逐一报告每处修改
        /// </summary>
        public void PreviewChange(PreviewCallBack callback)
        {
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }
            foreach (PreviewItem item in _items.ToArray())
            {
                callback(item.Metadata, item.ObjectPath, item.OldValue, item.NewValue);
            }
        }

        private class PreviewItem
        {
            internal IRootMetadataObject Metadata;
            internal string ObjectPath;
            internal object OldValue;
            internal object NewValue;
        }
    }
}

namespace VALRELIO.Studio.Metadata.References.Command
{
    /// <summary>
    /// 重构命令：先预览，再执行
    /// </summary>
    public interface IRefactorCommand
    {
        ChangePreview ChangePreview { get; }

        bool Excute();
    }
}

namespace VALRELIO.Studio.Metadata.References
{
    /// <summary>
    /// 按修改描述重构：被改名（"/FullName"）的对象，其在引擎里的引用都改为新全名。
    /// 被描述的对象自身由调用方修改和保存。
    /// </summary>
    public class DefaultRefactorCommand : IRefactorCommand
    {
        private readonly IReferenceManager _refManager;
        private readonly MetadataDescription[] _descriptions;
        private readonly List<KeyValuePair<MetadataReference, string>> _changes = new List<KeyValuePair<MetadataReference, string>>();
        private readonly ChangePreview _preview = new ChangePreview();

        public DefaultRefactorCommand(IReferenceManager refManager, params MetadataDescription[] descriptions)
        {
            _refManager = refManager;
            _descriptions = descriptions ?? new MetadataDescription[0];
            BuildChanges();
        }

        public ChangePreview ChangePreview
        {
            get { return _preview; }
        }

        public bool Excute()
        {
            var manager = _refManager as ReferenceManager;
            try
            {
                IRootMetadataObject[] changed = Apply();
                if (manager != null)
                {
                    foreach (IRootMetadataObject obj in changed)
                    {
                        manager.Engine.SaveObject(obj);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 是否有引用要改写
        /// </summary>
        internal bool HasChanges
        {
            get { return _changes.Count > 0; }
        }

        /// <summary>
        /// 改写各处引用（不保存），给出被改写的对象
        /// </summary>
        internal IRootMetadataObject[] Apply()
        {
            var changed = new Dictionary<string, IRootMetadataObject>(StringComparer.OrdinalIgnoreCase);
            foreach (var change in _changes)
            {
                MetadataReference reference = change.Key;
                reference.SetValue(change.Value);
                changed[reference.Referrer.FullName] = reference.Referrer;
            }
            return changed.Values.ToArray();
        }

        private void BuildChanges()
        {
            var manager = _refManager as ReferenceManager;
            var renamed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (MetadataDescription description in _descriptions)
            {
                if (description == null)
                {
                    continue;
                }
                IRootMetadataObject self = manager == null ? null : manager.Engine.TryGetObject(description.MetadataFullName);
                if (self != null)
                {
                    _preview.Add(self, description.PropertyPath, description.OldValue, description.NewValue);
                }
                if (manager == null || description.PropertyPath != "/FullName")
                {
                    continue;
                }
                string oldName = Convert.ToString(description.OldValue);
                string newName = Convert.ToString(description.NewValue);
                if (string.IsNullOrEmpty(oldName) || string.Equals(oldName, newName, StringComparison.Ordinal) || !renamed.Add(oldName))
                {
                    continue;
                }
                foreach (MetadataReference reference in manager.FindReferences(oldName))
                {
                    _changes.Add(new KeyValuePair<MetadataReference, string>(reference, newName));
                    _preview.Add(reference.Referrer, reference.ObjectPath, oldName, newName);
                }
            }
        }
    }
}

namespace VALRELIO.Studio.Metadata.Engine
{
    /// <summary>
    /// 重构前的确认：给出修改预览、旧名、新名，返回是否继续
    /// </summary>
    public delegate bool RefactorExcuteDelegate(ChangePreview preview, string oldName, string newName);

    /// <summary>
    /// 重构确认的入口；默认列出将修改的位置并请用户确认
    /// </summary>
    public static class RefactorExuteHandler
    {
        public static RefactorExcuteDelegate Handler = Confirm;

        private static bool Confirm(ChangePreview preview, string oldName, string newName)
        {
            if (preview == null || preview.Count == 0)
            {
                return true;
            }
            var text = new StringBuilder();
            text.AppendFormat("将 \"{0}\" 重构为 \"{1}\"，以下位置将被修改：", oldName, newName).AppendLine();
            int shown = 0;
            preview.PreviewChange((metadata, objectPath, oldValue, newValue) =>
            {
                if (shown++ < 20)
                {
                    text.AppendFormat("{0}{1}: {2} -> {3}", metadata.FullName, objectPath, oldValue, newValue).AppendLine();
                }
            });
            if (shown > 20)
            {
                text.AppendFormat("…共 {0} 处", shown).AppendLine();
            }
            text.Append("确定要继续吗？");
            return UIUtils.ConfirmOKCancel(text.ToString());
        }
    }
}
