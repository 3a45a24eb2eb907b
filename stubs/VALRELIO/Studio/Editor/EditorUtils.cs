// Stand-in for the maker's editor helpers (VALRELIO.Studio.Editor.Utils): the model editor control for a metadata type, name filtering.
using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Studio.Controls.Common;
using VALRELIO.Studio.Controls.Editor.BI;
using VALRELIO.Studio.Controls.Editor.BizDim;
using VALRELIO.Studio.Controls.Editor.BizForm;
using VALRELIO.Studio.Controls.Editor.DataDict;
using VALRELIO.Studio.Controls.Editor.Diagram;
using VALRELIO.Studio.Controls.Editor.Entity;
using VALRELIO.Studio.Controls.Editor.Enumeration;
using VALRELIO.Studio.Controls.Editor.NamedSql;
using VALRELIO.Studio.Controls.Editor.Packages;
using VALRELIO.Studio.Controls.Editor.Page;
using VALRELIO.Studio.Controls.Editor.Poco;
using VALRELIO.Studio.Controls.Editor.Query;
using VALRELIO.Studio.Controls.Editor.Resource;
using VALRELIO.Studio.Controls.Editor.Service;
using VALRELIO.Studio.Controls.Editor.Table;

namespace VALRELIO.Studio.Editor.Utils
{
    public static class EditorUtils
    {
        /// <summary>
        /// 元数据类型的模型编辑器；没有专用编辑器的类型用通用的属性表格编辑器
        /// </summary>
        public static Control GetEditor(RootObjectType type)
        {
            switch (type)
            {
                case RootObjectType.Entity:
                    return new EntityCtrl();
                case RootObjectType.DataTable:
                    return new TableCtrl();
                case RootObjectType.Enum:
                    return new EnumCtrl();
                case RootObjectType.Query:
                    return new QueryCtrl();
                case RootObjectType.Service:
                    return new ServiceCtrl();
                case RootObjectType.Page:
                    return new PageCtrl();
                case RootObjectType.Poco:
                    return new PocoCtrl();
                case RootObjectType.NamedSql:
                    return new NamedSqlCtrl();
                case RootObjectType.Resource:
                    return new ResourceCtrl();
                case RootObjectType.Package:
                    return new PackagesCtrl();
                case RootObjectType.DataDict:
                    return new DataDictCtrl();
                case RootObjectType.BizDimension:
                    return new BizDimensionCtrl();
                case RootObjectType.Diagram:
                    return new EntityDiagramCtrl();
                case RootObjectType.BIDimension:
                    return new BIDimensionCtrl();
                case RootObjectType.BITheme:
                    return new BIThemeCtrl();
                case RootObjectType.BizForm:
                case RootObjectType.BizClass:
                    return new BizFormEditor();
                case RootObjectType.BizDataType:
                    return new BizDataTypeEditor();
                default:
                    return new StudioModelEditorBaseCtrl();
            }
        }

        /// <summary>
        /// 名称是否符合筛选：空筛选都符合；含 * 或 ? 时按通配符整体匹配，否则按包含匹配
        /// </summary>
        public static bool IsMatch(string name, string filter, bool ignoreCase)
        {
            if (string.IsNullOrEmpty(filter))
            {
                return true;
            }
            if (name == null)
            {
                return false;
            }
            if (filter.IndexOfAny(new[] { '*', '?' }) >= 0)
            {
                string pattern = "^" + Regex.Escape(filter).Replace("\\*", ".*").Replace("\\?", ".") + "$";
                return Regex.IsMatch(name, pattern, ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None);
            }
            return name.IndexOf(filter, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal) >= 0;
        }
    }
}
