// Stand-in for the maker's GSQL (generic SQL) script generator for tables (VALRELIO.Runtime.Metadata.CodeGen.Table): DROP / CREATE / ALTER text from the table model.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VALRELIO.Runtime.Metadata.Model.Table;

namespace VALRELIO.Runtime.Metadata.CodeGen.Table
{
    /// <summary>
    /// 要生成的语句
    /// </summary>
    [Flags]
    public enum GenerateGSqlFlag
    {
        None = 0,
        /// <summary>整个数据库：表按名称排序</summary>
        DataBase = 1,
        Drop = 2,
        Create = 4,
        Alter = 8,
        AddRelation = 16,
        CreateTable = Create,
        AlterTableAddNotNullColumns = 32
    }

    /// <summary>
    /// 供选择的表：全名及是否选中
    /// </summary>
    public class TableItem
    {
        public TableItem(string fullName, bool isChecked)
        {
            FullName = fullName;
            Checked = isChecked;
        }

        public string FullName { get; private set; }

        public bool Checked { get; set; }

        public override string ToString()
        {
            return FullName;
        }
    }

    public interface IGSqlCodeGenerator
    {
        string Generate(IEnumerable<IDataTableInfo> tables, GenerateGSqlFlag flag);
    }

    /// <summary>
    /// 由表模型生成 GSQL 脚本
    /// </summary>
    public class GSqlCodeGenerator : IGSqlCodeGenerator
    {
        public string Generate(IEnumerable<IDataTableInfo> tables, GenerateGSqlFlag flag)
        {
            var list = (tables ?? Enumerable.Empty<IDataTableInfo>()).Where(t => t != null).ToList();
            if ((flag & GenerateGSqlFlag.DataBase) != 0)
            {
                list = list.OrderBy(t => TableName(t), StringComparer.OrdinalIgnoreCase).ToList();
            }
            var text = new StringBuilder();
            if ((flag & GenerateGSqlFlag.Drop) != 0)
            {
                foreach (IDataTableInfo table in list)
                {
                    text.AppendFormat("DROP TABLE {0};", TableName(table)).AppendLine();
                }
            }
            bool create = (flag & GenerateGSqlFlag.Create) != 0;
            if (create)
            {
                foreach (IDataTableInfo table in list)
                {
                    AppendCreate(text, table);
                }
            }
            // Tables created above already hold every column, so ALTER is for tables not created here.
            if (!create && (flag & (GenerateGSqlFlag.Alter | GenerateGSqlFlag.AlterTableAddNotNullColumns)) != 0)
            {
                bool notNullOnly = (flag & GenerateGSqlFlag.Alter) == 0;
                foreach (IDataTableInfo table in list)
                {
                    foreach (DataColumnInfo column in table.Columns.Where(c => !notNullOnly || !c.IsNullable || IsKey(table, c)))
                    {
                        text.AppendFormat("ALTER TABLE {0} ADD {1};", TableName(table), ColumnDefinition(table, column)).AppendLine();
                    }
                }
            }
            return text.ToString();
        }

        private static string TableName(IDataTableInfo table)
        {
            return string.IsNullOrEmpty(table.DbTableName) ? table.Name : table.DbTableName;
        }

        private static bool IsKey(IDataTableInfo table, DataColumnInfo column)
        {
            return table.PrimaryKey != null && table.PrimaryKey.Columns.Any(c => string.Equals(c.ColumnName, column.Name, StringComparison.OrdinalIgnoreCase));
        }

        private static void AppendCreate(StringBuilder text, IDataTableInfo table)
        {
            var lines = table.Columns.Select(c => "    " + ColumnDefinition(table, c)).ToList();
            if (table.PrimaryKey != null && table.PrimaryKey.Columns.Count > 0)
            {
                string name = string.IsNullOrEmpty(table.PrimaryKey.Name) ? "PK_" + TableName(table) : table.PrimaryKey.Name;
                lines.Add(string.Format("    CONSTRAINT {0} PRIMARY KEY ({1})", name,
                    string.Join(", ", table.PrimaryKey.Columns.Select(c => c.ColumnName + (c.IsAsc ? string.Empty : " DESC")).ToArray())));
            }
            text.AppendFormat("CREATE TABLE {0} (", TableName(table)).AppendLine();
            text.AppendLine(string.Join("," + Environment.NewLine, lines.ToArray()));
            text.AppendLine(");");
        }

        private static string ColumnDefinition(IDataTableInfo table, DataColumnInfo column)
        {
            bool notNull = !column.IsNullable || IsKey(table, column);
            return string.Format("{0} {1}{2}", column.Name, TypeName(column), notNull ? " NOT NULL" : " NULL");
        }

        private static string TypeName(DataColumnInfo column)
        {
            int length = column.Length > 0 ? column.Length : 50;
            switch (column.DbType)
            {
                case DbType.VarChar:
                    return string.Format("VARCHAR({0})", length);
                case DbType.NVarChar:
                    return string.Format("NVARCHAR({0})", length);
                case DbType.Char:
                    return string.Format("CHAR({0})", length);
                case DbType.Int:
                    return "INT";
                case DbType.BigInt:
                    return "BIGINT";
                case DbType.Decimal:
                    return string.Format("DECIMAL({0}, {1})", column.Length > 0 ? column.Length : 18, column.Scale);
                case DbType.Float:
                    return "FLOAT";
                case DbType.DateTime:
                    return "DATETIME";
                case DbType.Bit:
                    return "BIT";
                case DbType.Text:
                    return "TEXT";
                default:
                    return "BLOB";
            }
        }
    }
}
