/*
 * Holds database connection settings, checks them in Validate and turns them into a SqlSugar
 * ConnectionConfig. GetSugarConfig builds the connection string once through GetConnectionString,
 * which picks a SugarExtensions builder by DbType. It also attaches naming hooks that read
 * EnableUnderline each time an entity is mapped. When this object is serialized with Json.NET,
 * DbType goes through DbTypeConverter. IsSupportedDbType and GetConnectionString cover the same
 * seventeen types, so every type that Validate accepts has a builder.
 */
using System.Reflection;
using Newtonsoft.Json;
using SqlSugar;
using SolleRa.Config;

namespace SolleRa.Sugar;

/// <summary>
///     SqlSugar配置类
/// </summary>
public class SqlSugarConfig : ConfigBase
{
    /// <summary>
    ///     端口号（0则使用默认端口）
    /// </summary>
    public int Port { get; set; }

    /// <inheritdoc />
    public override ConfigValidationResult Validate()
    {
        // Checks add errors instead of returning early, so one call can report an unsupported type
        // and missing credentials together.
        var result = new ConfigValidationResult();

        // 1. 验证数据库类型
        if (!IsSupportedDbType(DbType))
        {
            result.AddError($"不支持的数据库类型: {DbType}");
        }

        // 2. 根据数据库类型进行特定验证
        switch (DbType)
        {
            case DbType.SqlServer:
                // SQL Server needs a username and password only when IntegratedSecurity is off.
                // With it on, GetSqlServerConnectionString writes integrated security instead of
                // credentials.
                if (!IntegratedSecurity)
                {
                    if (string.IsNullOrWhiteSpace(Username) || string.IsNullOrWhiteSpace(Password))
                    {
                        result.AddError("非集成安全性下，SQL Server用户名密码不能为空");
                    }
                }

                break;
            // The or pattern matches any of the three listed types, and each of them needs a
            // non-blank Username and Password.
            case DbType.MySql or DbType.Oracle or DbType.PostgreSQL:
                if (string.IsNullOrWhiteSpace(Username) || string.IsNullOrWhiteSpace(Password))
                {
                    result.AddError("用户名密码不能为空");
                }

                break;
            // Every other type lands here and also needs both values, including types rejected
            // above and Sqlite and Access, whose builders do not write credentials.
            default:
                if (string.IsNullOrWhiteSpace(Username) || string.IsNullOrWhiteSpace(Password))
                {
                    result.AddError("用户名密码不能为空");
                }

                break;
        }

        // Callers read the collected errors from the result, since Validate itself never throws
        // for bad settings.
        return result;
    }

    /// <summary>
    ///     检查是否支持的数据库类型
    /// </summary>
    private bool IsSupportedDbType(DbType dbType)
    {
        // This list matches GetConnectionString case for case. A type added here but not there
        // would pass Validate yet throw NotSupportedException when the connection string is built.
        return dbType switch
        {
            DbType.MySql => true,
            DbType.SqlServer => true,
            DbType.Sqlite => true,
            DbType.Oracle => true,
            DbType.PostgreSQL => true,
            DbType.Dm => true,
            DbType.Kdbndp => true,
            DbType.Oscar => true,
            DbType.MySqlConnector => true,
            DbType.Access => true,
            DbType.OpenGauss => true,
            DbType.QuestDB => true,
            DbType.TDengine => true,
            DbType.GBase => true,
            DbType.Odbc => true,
            DbType.OceanBaseForOracle => true,
            DbType.ClickHouse => true,
            _ => false
        };
    }

    /// <summary>
    ///     主机地址
    /// </summary>
    public string Host { get; set; } = ".";

    /// <summary>
    ///     用户名
    /// </summary>
    public string Username { get; set; } = "sa";

    /// <summary>
    ///     密码
    /// </summary>
    public string Password { get; set; } = "YOUR_PASSWORD";

    /// <summary>
    ///     数据库名
    /// </summary>
    public string Database { get; set; } = "winmdb";

    /// <summary>
    ///     SQL Server实例名
    /// </summary>
    public string InstanceName { get; set; } = "";

    /// <summary>
    ///     连接超时(秒)
    /// </summary>
    public int ConnectTimeout { get; set; } = 10;

    /// <summary>
    ///     是否信任服务器证书
    /// </summary>
    public bool TrustServerCertificate { get; set; } = true;

    /// <summary>
    ///     是否启用连接池
    /// </summary>
    public bool Pooling { get; set; } = true;

    /// <summary>
    ///     连接池最大连接数
    /// </summary>
    public int MaxPoolSize { get; set; } = 100;

    /// <summary>
    ///     连接池最小连接数
    /// </summary>
    public int MinPoolSize { get; set; } = 5;

    /// <summary>
    ///     数据库类型
    /// </summary>
    [JsonConverter(typeof(DbTypeConverter))]
    public DbType DbType { get; set; } = DbType.SqlServer;

    /// <summary>
    ///     是否自动关闭连接
    /// </summary>
    public bool IsAutoCloseConnection { get; set; } = true;

    /// <summary>
    ///     是否启用日志
    /// </summary>
    public bool EnableLogging { get; set; } = true;

    /// <summary>
    ///     初始化配置
    /// </summary>
    public InitKeyType InitKeyType { get; set; } = InitKeyType.Attribute;

    /// <summary>
    ///     是否启用下划线命名规范
    /// </summary>
    public bool EnableUnderline { get; set; } = true;

    /// <summary>
    /// 集成安全模式（仅SqlServer数据库）
    /// </summary>
    public bool IntegratedSecurity { get; set; }

    /// <summary>
    /// Plain flag with a default of true.
    /// </summary>
    public bool Enabled { get; set; } = true;

    /// <summary>
    ///     获取SqlSugar配置
    /// </summary>
    public ConnectionConfig GetSugarConfig()
    {
        // The connection string is computed once, right here. Sugar keeps the result, so later
        // changes to Host, Port or the credentials on this object need a fresh call. NOLOCK
        // queries and nvarchar columns for code-first tables are switched on only when DbType is
        // SqlServer.
        var connectionConfig = new ConnectionConfig
        {
            ConnectionString = GetConnectionString(),
            DbType = DbType,
            IsAutoCloseConnection = IsAutoCloseConnection,
            InitKeyType = InitKeyType,
            ConfigureExternalServices = new ConfigureExternalServices
            {
                EntityService = (x, p) =>
                {
                    // 将字段转换为下划线命名方式
                    if (EnableUnderline)
                    {
                        // With false as its second argument, ToUnderLine gives lower-case snake
                        // case, so a column UserName becomes user_name. EnableUnderline is read
                        // when the entity is mapped, not when this config is built.
                        p.DbColumnName = UtilMethods.ToUnderLine(p.DbColumnName, false);
                    }

                    // x is the mapped property. A non-key property declared with a nullable
                    // annotation, such as string?, is marked nullable. Primary keys are skipped,
                    // and properties without the annotation keep their current setting.
                    if (p.IsPrimarykey == false &&
                        new NullabilityInfoContext().Create(x).WriteState is NullabilityState.Nullable)
                    {
                        // Only sets true and never false, so a nullable flag set by an attribute
                        // is not undone.
                        p.IsNullable = true;
                    }
                },
                EntityNameService = (x, p) =>
                {
                    // 将表名转换为下划线命名方式
                    if (EnableUnderline)
                    {
                        // Table names get the same conversion, so OrderItem becomes order_item.
                        p.DbTableName = UtilMethods.ToUnderLine(p.DbTableName, false);
                    }
                }
            },
            MoreSettings = new ConnMoreSettings
            {
                IsWithNoLockQuery = DbType == DbType.SqlServer,
                SqlServerCodeFirstNvarchar = DbType == DbType.SqlServer,
            }
        };

        return connectionConfig;
    }

    /// <summary>
    /// Any DbType not listed throws NotSupportedException. MySqlConnector reuses the MySql builder,
    /// so both produce the same string.
    /// </summary>
    private string GetConnectionString()
    {
        return DbType switch
        {
            DbType.SqlServer => this.GetSqlServerConnectionString(),
            DbType.MySql => this.GetMySqlConnectionString(),
            DbType.Oracle => this.GetOracleConnectionString(),
            DbType.PostgreSQL => this.GetPostgreSQLConnectionString(),
            DbType.Sqlite => this.GetSqliteConnectionString(),
            DbType.Dm => this.GetDmConnectionString(),
            DbType.Kdbndp => this.GetKdbndpConnectionString(),
            DbType.Oscar => this.GetOscarConnectionString(),
            DbType.MySqlConnector => this.GetMySqlConnectionString(),
            DbType.Access => this.GetAccessConnectionString(),
            DbType.OpenGauss => this.GetOpenGaussConnectionString(),
            DbType.QuestDB => this.GetQuestDBConnectionString(),
            DbType.TDengine => this.GetTDengineConnectionString(),
            DbType.GBase => this.GetGBaseConnectionString(),
            DbType.Odbc => this.GetOdbcConnectionString(),
            DbType.OceanBaseForOracle => this.GetOceanBaseForOracleConnectionString(),
            DbType.ClickHouse => this.GetClickHouseConnectionString(),
            _ => throw new NotSupportedException($"不支持的数据库类型: {DbType}")
        };
    }
}
