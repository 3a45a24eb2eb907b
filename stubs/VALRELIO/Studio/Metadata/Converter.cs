// Stand-in for the maker's model converters (VALRELIO.Studio.Metadata.Model.Converter): entity <-> table, properties become columns and back.
using System;
using System.Collections.Generic;
using System.Linq;
using VALRELIO.Runtime.Metadata.Engine;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.Metadata.Model.Entity;
using VALRELIO.Runtime.Metadata.Model.Table;

namespace VALRELIO.Studio.Metadata.Model.Converter
{
    /// <summary>
    /// 把一种模型转换为另一种模型
    /// </summary>
    public interface IModelConverter
    {
        /// <param name="engine">源对象所在的引擎（用于读取已存在的目标对象）</param>
        /// <param name="sources">源对象</param>
        /// <param name="targetFullNames">目标对象的全名，与 sources 一一对应；为 null 或某项为空时按默认规则命名</param>
        IRootMetadataObject[] Convert(IMetadataEngine engine, IRootMetadataObject[] sources, string[] targetFullNames);
    }

    /// <summary>
    /// 按源、目标类型给出转换器
    /// </summary>
    public static class ModelConverterFactory
    {
        public static IModelConverter GetConverter(RootObjectType sourceType, RootObjectType targetType)
        {
            if (sourceType == RootObjectType.Entity && IsTable(targetType))
            {
                return new EntityToTableConverter();
            }
            if (IsTable(sourceType) && targetType == RootObjectType.Entity)
            {
                return new TableToEntityConverter();
            }
            throw new NotSupportedException(string.Format("不支持从 {0} 转换为 {1}", sourceType, targetType));
        }

        private static bool IsTable(RootObjectType type)
        {
            return type == RootObjectType.DataTable || type == RootObjectType.DynamicDataModel;
        }
    }

    /// <summary>
    /// 属性的数据类型与列的数据库类型的对应
    /// </summary>
    internal static class TypeMapping
    {
        internal const int DefaultStringLength = 50;

        internal static DbType ToDbType(string dataType, out int length, out int scale)
        {
            length = 0;
            scale = 0;
            string type = (dataType ?? string.Empty).Trim();
            int dot = type.LastIndexOf('.');
            if (dot >= 0)
            {
                type = type.Substring(dot + 1);
            }
            switch (type.TrimEnd('?').ToLowerInvariant())
            {
                case "int":
                case "int32":
                case "short":
                case "int16":
                case "byte":
                    return DbType.Int;
                case "long":
                case "int64":
                    return DbType.BigInt;
                case "decimal":
                    length = 18;
                    scale = 2;
                    return DbType.Decimal;
                case "double":
                case "float":
                case "single":
                    return DbType.Float;
                case "datetime":
                    return DbType.DateTime;
                case "bool":
                case "boolean":
                    return DbType.Bit;
                case "byte[]":
                    return DbType.Blob;
                case "guid":
                    length = 36;
                    return DbType.Char;
                default:
                    length = DefaultStringLength;
                    return DbType.NVarChar;
            }
        }

        internal static string ToDataType(DataColumnInfo column)
        {
            switch (column.DbType)
            {
                case DbType.Int:
                    return "System.Int32";
                case DbType.BigInt:
                    return "System.Int64";
                case DbType.Decimal:
                    return "System.Decimal";
                case DbType.Float:
                    return "System.Double";
                case DbType.DateTime:
                    return "System.DateTime";
                case DbType.Bit:
                    return "System.Boolean";
                case DbType.Blob:
                    return "System.Byte[]";
                case DbType.Char:
                    return column.Length == 36 ? "System.Guid" : "System.String";
                default:
                    return "System.String";
            }
        }

        internal static void SplitFullName(string fullName, out string ns, out string name)
        {
            int dot = fullName.LastIndexOf('.');
            ns = dot < 0 ? string.Empty : fullName.Substring(0, dot);
            name = dot < 0 ? fullName : fullName.Substring(dot + 1);
        }

        internal static string TargetName(string[] targetFullNames, int index)
        {
            return targetFullNames != null && index < targetFullNames.Length ? targetFullNames[index] : null;
        }
    }

    /// <summary>
    /// 实体生成表：每个属性一列；表名取实体的 TableName，未设时为“实体名Table”。
    /// 已有的同名表保留列的长度、精度、可空与主键。
    /// </summary>
    internal class EntityToTableConverter : IModelConverter
    {
        public IRootMetadataObject[] Convert(IMetadataEngine engine, IRootMetadataObject[] sources, string[] targetFullNames)
        {
            var result = new List<IRootMetadataObject>();
            for (int i = 0; i < (sources ?? new IRootMetadataObject[0]).Length; i++)
            {
                var entity = sources[i] as IEntityInfo;
                if (entity == null)
                {
                    throw new ArgumentException(string.Format("[{0}] 不是实体", sources[i] == null ? "null" : sources[i].FullName));
                }
                var persistent = entity as IPersistentEntityInfo;
                string tableFullName = TypeMapping.TargetName(targetFullNames, i);
                if (string.IsNullOrEmpty(tableFullName))
                {
                    tableFullName = persistent != null && !string.IsNullOrEmpty(persistent.TableName)
                        ? persistent.TableName
                        : entity.FullName + "Table";
                }
                IDataTableInfo existing = engine == null ? null : engine.TryGetObject<IDataTableInfo>(tableFullName);
                result.Add(BuildTable(entity, tableFullName, existing));
            }
            return result.ToArray();
        }

        private static DataTableInfo BuildTable(IEntityInfo entity, string tableFullName, IDataTableInfo existing)
        {
            string ns;
            string name;
            TypeMapping.SplitFullName(tableFullName, out ns, out name);
            var table = new DataTableInfo { Namespace = ns, Name = name };
            table.Alias = entity.Alias;
            table.Description = entity.Description;
            table.DbTableName = existing != null && !string.IsNullOrEmpty(existing.DbTableName) ? existing.DbTableName : name;
            foreach (IPropertyInfo property in entity.Properties)
            {
                if (string.IsNullOrEmpty(property.Name))
                {
                    continue;
                }
                DataColumnInfo old = existing == null ? null : existing.Columns.FirstOrDefault(c => string.Equals(c.Name, property.Name, StringComparison.OrdinalIgnoreCase));
                int length;
                int scale;
                DbType dbType;
                if (property is ILinkPropertyInfo)
                {
                    // 关联属性存被关联对象的标识
                    dbType = DbType.Char;
                    length = 36;
                    scale = 0;
                }
                else
                {
                    dbType = TypeMapping.ToDbType(property.DataType, out length, out scale);
                }
                var column = new DataColumnInfo { Name = property.Name, DbType = dbType, Length = length, Scale = scale };
                if (old != null && old.DbType == dbType)
                {
                    column.Length = old.Length;
                    column.Scale = old.Scale;
                    column.IsNullable = old.IsNullable;
                }
                table.Columns.Add(column);
            }
            table.PrimaryKey = BuildPrimaryKey(table, existing);
            return table;
        }

        // 已有表的主键列仍在时沿用，否则取名为 ID 的列
        private static PrimaryKeyInfo BuildPrimaryKey(DataTableInfo table, IDataTableInfo existing)
        {
            var columnNames = new HashSet<string>(table.Columns.Select(c => c.Name), StringComparer.OrdinalIgnoreCase);
            if (existing != null && existing.PrimaryKey != null && existing.PrimaryKey.Columns.Count > 0
                && existing.PrimaryKey.Columns.All(c => columnNames.Contains(c.ColumnName)))
            {
                return existing.PrimaryKey;
            }
            DataColumnInfo id = table.Columns.FirstOrDefault(c => string.Equals(c.Name, "ID", StringComparison.OrdinalIgnoreCase));
            if (id == null)
            {
                return null;
            }
            id.IsNullable = false;
            var key = new PrimaryKeyInfo { Name = "PK_" + table.DbTableName };
            key.Columns.Add(new SortedColumnInfo { ColumnName = id.Name, IsAsc = true });
            return key;
        }
    }

    /// <summary>
    /// 表生成实体：每列一个属性；实体全名由调用方给出，未给出时为“表名Entity”，实体的 TableName 指向该表
    /// </summary>
    internal class TableToEntityConverter : IModelConverter
    {
        public IRootMetadataObject[] Convert(IMetadataEngine engine, IRootMetadataObject[] sources, string[] targetFullNames)
        {
            var result = new List<IRootMetadataObject>();
            for (int i = 0; i < (sources ?? new IRootMetadataObject[0]).Length; i++)
            {
                var table = sources[i] as IDataTableInfo;
                if (table == null)
                {
                    throw new ArgumentException(string.Format("[{0}] 不是表", sources[i] == null ? "null" : sources[i].FullName));
                }
                string entityFullName = TypeMapping.TargetName(targetFullNames, i);
                if (string.IsNullOrEmpty(entityFullName))
                {
                    entityFullName = table.FullName + "Entity";
                }
                string ns;
                string name;
                TypeMapping.SplitFullName(entityFullName, out ns, out name);
                var entity = new PersistentEntityInfo { Namespace = ns, Name = name, TableName = table.FullName };
                entity.Alias = table.Alias;
                entity.Description = table.Description;
                foreach (DataColumnInfo column in table.Columns)
                {
                    if (string.IsNullOrEmpty(column.Name))
                    {
                        continue;
                    }
                    entity.Properties.Add(new EntityPropertyInfo { Name = column.Name, DataType = TypeMapping.ToDataType(column) });
                }
                result.Add(entity);
            }
            return result.ToArray();
        }
    }
}
