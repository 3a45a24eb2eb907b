// Stand-in for the maker's BI model and builders (VALRELIO.Runtime.Metadata.Model.BI): themes (fact table, dimensions, measures) and the SQL built from them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace VALRELIO.Runtime.Metadata.Model.BI
{
    /// <summary>
    /// BI 主题：一张事实表、若干维度和度量
    /// </summary>
    public interface IThemeInfo : IRootMetadataObject
    {
        string FactTableName { get; set; }

        List<ThemeDimensionInfo> Dimensions { get; }

        List<ThemeMeasureInfo> Measures { get; }
    }

    /// <summary>
    /// 维度：事实表的一列，指向维度表的键
    /// </summary>
    public class ThemeDimensionInfo : AbstractMetadataObject
    {
        private string _columnName;

        public string ColumnName
        {
            get { return _columnName; }
            set { SetProperty(ref _columnName, value); }
        }

        private string _dimTableName;

        public string DimTableName
        {
            get { return _dimTableName; }
            set { SetProperty(ref _dimTableName, value); }
        }

        private string _dimKeyColumn;

        public string DimKeyColumn
        {
            get { return _dimKeyColumn; }
            set { SetProperty(ref _dimKeyColumn, value); }
        }
    }

    /// <summary>
    /// 度量：事实表的一列及其聚合函数
    /// </summary>
    public class ThemeMeasureInfo : AbstractMetadataObject
    {
        public ThemeMeasureInfo()
        {
            Aggregate = "SUM";
        }

        private string _columnName;

        public string ColumnName
        {
            get { return _columnName; }
            set { SetProperty(ref _columnName, value); }
        }

        private string _aggregate;

        public string Aggregate
        {
            get { return _aggregate; }
            set { SetProperty(ref _aggregate, value); }
        }
    }

    public class ThemeInfo : AbstractRootMetadataObject, IThemeInfo
    {
        private readonly List<ThemeDimensionInfo> _dimensions = new List<ThemeDimensionInfo>();
        private readonly List<ThemeMeasureInfo> _measures = new List<ThemeMeasureInfo>();

        public override RootObjectType ObjectType
        {
            get { return RootObjectType.BITheme; }
        }

        private string _factTableName;

        public string FactTableName
        {
            get { return _factTableName; }
            set { SetProperty(ref _factTableName, value); }
        }

        public List<ThemeDimensionInfo> Dimensions
        {
            get { return _dimensions; }
        }

        public List<ThemeMeasureInfo> Measures
        {
            get { return _measures; }
        }
    }

    /// <summary>
    /// BI 维度（.bidim）
    /// </summary>
    public class BIDimensionInfo : AbstractRootMetadataObject
    {
        public override RootObjectType ObjectType
        {
            get { return RootObjectType.BIDimension; }
        }
    }

    /// <summary>
    /// 多维数据库的建立结果
    /// </summary>
    public class BuilderResult
    {
        public bool Success { get; set; }

        public string ErrorMsg { get; set; }

        /// <summary>
        /// 每个主题的多维视图语句
        /// </summary>
        public List<string> GsqlText { get; set; }
    }

    /// <summary>
    /// 数据仓库脚本的生成结果
    /// </summary>
    public class DWBuilderResult : BuilderResult
    {
    }

    internal static class ThemeChecker
    {
        /// <summary>
        /// 主题缺少事实表或度量时给出错误说明，否则为 null
        /// </summary>
        public static string Check(string key, IThemeInfo theme)
        {
            if (theme == null)
            {
                return string.Format("主题 [{0}] 不存在", key);
            }
            if (string.IsNullOrEmpty(theme.FactTableName))
            {
                return string.Format("主题 [{0}] 没有指定事实表", theme.FullName);
            }
            if (theme.Measures.Count == 0)
            {
                return string.Format("主题 [{0}] 没有度量", theme.FullName);
            }
            return null;
        }

        public static string Fact(IThemeInfo theme)
        {
            return "DW_" + theme.Name;
        }
    }

    /// <summary>
    /// 由主题生成数据仓库的建表脚本：每个主题一张汇总事实表
    /// </summary>
    public class DWDatatableBuilder
    {
        private static readonly DWDatatableBuilder _instance = new DWDatatableBuilder();

        public static DWDatatableBuilder Instance
        {
            get { return _instance; }
        }

        public DWBuilderResult BuildDW(Dictionary<string, IThemeInfo> themes)
        {
            var result = new DWBuilderResult { GsqlText = new List<string>() };
            foreach (var pair in themes)
            {
                string error = ThemeChecker.Check(pair.Key, pair.Value);
                if (error != null)
                {
                    result.ErrorMsg = error;
                    return result;
                }
                IThemeInfo theme = pair.Value;
                var columns = theme.Dimensions.Select(d => string.Format("    {0} VARCHAR(100)", d.ColumnName))
                    .Concat(theme.Measures.Select(m => string.Format("    {0} DECIMAL(19, 4)", m.ColumnName)));
                result.GsqlText.Add(string.Format("CREATE TABLE {0} (\r\n{1}\r\n);", ThemeChecker.Fact(theme), string.Join(",\r\n", columns.ToArray())));
            }
            result.Success = true;
            return result;
        }
    }

    /// <summary>
    /// 由主题生成多维视图：事实表按各维度分组聚合度量
    /// </summary>
    public class CubeBuilder
    {
        private static readonly CubeBuilder _instance = new CubeBuilder();

        public static CubeBuilder Instance
        {
            get { return _instance; }
        }

        public BuilderResult BuildCube(Dictionary<string, IThemeInfo> themes)
        {
            var result = new BuilderResult { GsqlText = new List<string>() };
            foreach (var pair in themes)
            {
                string error = ThemeChecker.Check(pair.Key, pair.Value);
                if (error != null)
                {
                    result.ErrorMsg = error;
                    return result;
                }
                IThemeInfo theme = pair.Value;
                var select = new StringBuilder();
                var groups = new List<string>();
                var fields = new List<string>();
                var joins = new StringBuilder();
                int index = 0;
                foreach (ThemeDimensionInfo dimension in theme.Dimensions)
                {
                    string column = "f." + dimension.ColumnName;
                    if (!string.IsNullOrEmpty(dimension.DimTableName) && !string.IsNullOrEmpty(dimension.DimKeyColumn))
                    {
                        string alias = "d" + index++;
                        joins.AppendFormat("\r\n  LEFT JOIN {0} {1} ON {1}.{2} = f.{3}", dimension.DimTableName, alias, dimension.DimKeyColumn, dimension.ColumnName);
                    }
                    groups.Add(column);
                    fields.Add(column);
                }
                foreach (ThemeMeasureInfo measure in theme.Measures)
                {
                    fields.Add(string.Format("{0}(f.{1}) AS {2}", measure.Aggregate, measure.ColumnName, measure.Name ?? measure.ColumnName));
                }
                select.AppendFormat("CREATE VIEW V_{0} AS\r\nSELECT {1}\r\n  FROM {2} f{3}", theme.Name, string.Join(", ", fields.ToArray()), theme.FactTableName, joins);
                if (groups.Count > 0)
                {
                    select.AppendFormat("\r\n GROUP BY {0}", string.Join(", ", groups.ToArray()));
                }
                result.GsqlText.Add(select.Append(";").ToString());
            }
            result.Success = true;
            return result;
        }
    }
}
