// Stand-in for the maker's table model (VALRELIO.Runtime.Metadata.Model.Table): database tables, columns, keys.
using System.Collections.Generic;

namespace VALRELIO.Runtime.Metadata.Model.Table
{
    /// <summary>
    /// 数据库表
    /// </summary>
    public interface IDataTableInfo : IRootMetadataObject
    {
        string DbTableName { get; set; }

        PrimaryKeyInfo PrimaryKey { get; set; }

        List<DataColumnInfo> Columns { get; }
    }

    public class DataTableInfo : AbstractRootMetadataObject, IDataTableInfo
    {
        private readonly List<DataColumnInfo> _columns = new List<DataColumnInfo>();

        public override RootObjectType ObjectType
        {
            get { return RootObjectType.DataTable; }
        }

        private string _dbTableName;

        public string DbTableName
        {
            get { return _dbTableName; }
            set { SetProperty(ref _dbTableName, value); }
        }

        private PrimaryKeyInfo _primaryKey;

        public PrimaryKeyInfo PrimaryKey
        {
            get { return _primaryKey; }
            set { SetProperty(ref _primaryKey, value); }
        }

        public List<DataColumnInfo> Columns
        {
            get { return _columns; }
        }
    }

    /// <summary>
    /// 列的数据库类型
    /// </summary>
    public enum DbType
    {
        VarChar,
        NVarChar,
        Char,
        Int,
        BigInt,
        Decimal,
        Float,
        DateTime,
        Bit,
        Text,
        Blob
    }

    public class DataColumnInfo
    {
        public DataColumnInfo()
        {
            IsNullable = true;
        }

        public string Name { get; set; }

        public DbType DbType { get; set; }

        public int Length { get; set; }

        public int Scale { get; set; }

        public bool IsNullable { get; set; }
    }

    /// <summary>
    /// 主键：名称和按顺序的列
    /// </summary>
    public class PrimaryKeyInfo
    {
        private readonly List<SortedColumnInfo> _columns = new List<SortedColumnInfo>();

        public string Name { get; set; }

        public List<SortedColumnInfo> Columns
        {
            get { return _columns; }
        }
    }

    public class SortedColumnInfo
    {
        public string ColumnName { get; set; }

        public bool IsAsc { get; set; }
    }
}
