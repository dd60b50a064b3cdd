// SqlSugar 包的替身：只含 SolleRa.Sugar 调用的成员（连接配置、实体映射与命名工具）
using System.Reflection;
using System.Text.RegularExpressions;

namespace SqlSugar;

/// <summary>
///     数据库类型
/// </summary>
public enum DbType
{
    /// <summary>
    /// SqlSugar's own DbType enum has more members than this stub lists.
    /// </summary>
    MySql, SqlServer, Sqlite, Oracle, PostgreSQL, Dm, Kdbndp, Oscar, MySqlConnector, Access, OpenGauss, QuestDB,
    TDengine, GBase, Odbc, OceanBaseForOracle, ClickHouse
}

/// <summary>
///     主键与自增的识别方式
/// </summary>
public enum InitKeyType
{
    Attribute
}

/// <summary>
///     连接配置
/// </summary>
public class ConnectionConfig
{
    public string ConnectionString { get; set; } = "";
    public DbType DbType { get; set; }
    public bool IsAutoCloseConnection { get; set; }
    public InitKeyType InitKeyType { get; set; }
    public ConfigureExternalServices? ConfigureExternalServices { get; set; }
    public ConnMoreSettings? MoreSettings { get; set; }
}

/// <summary>
///     实体映射的外部扩展
/// </summary>
public class ConfigureExternalServices
{
    public Action<PropertyInfo, EntityColumnInfo>? EntityService { get; set; }
    public Action<Type, EntityInfo>? EntityNameService { get; set; }
}

/// <summary>
///     SQL Server 专用设置（替身只保存）
/// </summary>
public class ConnMoreSettings
{
    public bool IsWithNoLockQuery { get; set; }
    public bool SqlServerCodeFirstNvarchar { get; set; }
}

/// <summary>
///     实体的表信息
/// </summary>
public class EntityInfo
{
    public string DbTableName { get; set; } = "";
    public List<EntityColumnInfo> Columns { get; } = [];
}

/// <summary>
///     实体属性的列信息
/// </summary>
public class EntityColumnInfo
{
    public required PropertyInfo PropertyInfo { get; init; }
    public string DbColumnName { get; set; } = "";
    public bool IsPrimarykey { get; set; }
    public bool IsIdentity { get; set; }
    public bool IsNullable { get; set; }
}

/// <summary>
///     列特性：标记主键与自增
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class SugarColumnAttribute : Attribute
{
    public bool IsPrimaryKey { get; set; }
    public bool IsIdentity { get; set; }
}

/// <summary>
///     执行失败的 SQL 异常
/// </summary>
public class SqlSugarException(string message, Exception innerException, string sql) : Exception(message, innerException)
{
    public string Sql { get; } = sql;
}

public static class UtilMethods
{
    /// <summary>
    ///     驼峰转下划线：UserName 转为 user_name（isToUpper 为 true 时大写）
    /// </summary>
    public static string ToUnderLine(string str, bool isToUpper)
    {
        var underline = Regex.Replace(str, "(?<=[a-z0-9])([A-Z])", "_$1");
        return isToUpper ? underline.ToUpper() : underline.ToLower();
    }
}
