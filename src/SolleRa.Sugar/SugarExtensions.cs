/*
 * Two groups of static extensions. The first group builds connection strings, one method per
 * database family, from the Host, Port, Database, credential and pool settings of SqlSugarConfig;
 * SqlSugarConfig.GetConnectionString picks among them by DbType. Each builder that uses a port
 * writes it only when Port is above zero, so 0 leaves the driver's default. Only the SQL Server
 * builder goes through SqlConnectionStringBuilder, while the rest append key=value pairs directly.
 * The second group is thin data-access helpers on SqlSugarClient, each running one SqlSugar
 * operation and returning its result. UseTran wraps a delegate in begin, commit and rollback.
 */
using System.Linq.Expressions;
using Microsoft.Data.SqlClient;
using SqlSugar;

namespace SolleRa.Sugar;

public static class SugarExtensions
{
    /// <summary>
    ///     获取SQL Server连接字符串
    /// </summary>
    public static string GetSqlServerConnectionString(this SqlSugarConfig config)
    {
        // DataSource joins the host, an optional instance and an optional port. Host ".",
        // InstanceName SQLEXPRESS and Port 1433 give .\SQLEXPRESS,1433, while the defaults (".",
        // empty, 0) give just ".". MultipleActiveResultSets is always on.
        var builder = new SqlConnectionStringBuilder
        {
            DataSource = (string.IsNullOrWhiteSpace(config.InstanceName)
                ? config.Host
                : $"{config.Host}\\{config.InstanceName}") + (config.Port > 0 ? $",{config.Port}" : ""),
            InitialCatalog = config.Database,
            Pooling = config.Pooling,
            MinPoolSize = config.MinPoolSize,
            MaxPoolSize = config.MaxPoolSize,
            ConnectTimeout = config.ConnectTimeout,
            TrustServerCertificate = config.TrustServerCertificate,
            MultipleActiveResultSets = true
        };


        // 设置认证方式
        if (config.IntegratedSecurity)
        {
            // In this mode UserID and Password stay unset, so Username and Password from the
            // config are not used.
            builder.IntegratedSecurity = true;
        }
        else
        {
            builder.UserID = config.Username;
            builder.Password = config.Password;
        }

        // The builder quotes values itself, so a password that contains a semicolon stays one
        // value.
        return builder.ConnectionString;
    }

    /// <summary>
    ///     获取MySql连接字符串
    /// </summary>
    public static string GetMySqlConnectionString(this SqlSugarConfig sugar)
    {
        // The same string serves both MySql and MySqlConnector, because GetConnectionString routes
        // both here.
        var sb = new System.Text.StringBuilder();
        sb.Append($"server={sugar.Host};");
        sb.Append($"database={sugar.Database};");
        sb.Append($"user={sugar.Username};");
        sb.Append($"password={sugar.Password};");
        if (sugar.Port > 0) sb.Append($"port={sugar.Port};");
        // The character set is fixed to utf8mb4 whatever the config says.
        sb.Append("charset=utf8mb4;");
        sb.Append($"Connection Timeout={sugar.ConnectTimeout};");

        // 添加连接池配置
        if (sugar.Pooling)
        {
            // Pool keys are written only when Pooling is true. With it false, no pooling key
            // appears in the string.
            sb.Append("Pooling=true;");
            sb.Append($"Min Pool Size={sugar.MinPoolSize};");
            sb.Append($"Max Pool Size={sugar.MaxPoolSize};");
        }

        return sb.ToString();
    }

    /// <summary>
    ///     获取Oracle连接字符串
    /// </summary>
    public static string GetOracleConnectionString(this SqlSugarConfig sugar)
    {
        // Database and the pool settings are not written, so Data Source comes from Host alone.
        var sb = new System.Text.StringBuilder();
        sb.Append($"Data Source={sugar.Host};");
        if (sugar.Port > 0) sb.Append($"Port={sugar.Port};");
        sb.Append($"User Id={sugar.Username};");
        sb.Append($"Password={sugar.Password};");
        sb.Append($"Connection Timeout={sugar.ConnectTimeout};");

        return sb.ToString();
    }

    /// <summary>
    ///     获取PostgreSQL连接字符串
    /// </summary>
    public static string GetPostgreSQLConnectionString(this SqlSugarConfig sugar)
    {
        // Timeout carries ConnectTimeout in seconds, and the pool sizes use the Minimum and
        // Maximum Pool Size key names.
        var sb = new System.Text.StringBuilder();
        sb.Append($"Host={sugar.Host};");
        sb.Append($"Database={sugar.Database};");
        sb.Append($"Username={sugar.Username};");
        sb.Append($"Password={sugar.Password};");
        if (sugar.Port > 0) sb.Append($"Port={sugar.Port};");
        sb.Append($"Timeout={sugar.ConnectTimeout};");

        // 添加连接池配置
        if (sugar.Pooling)
        {
            sb.Append("Pooling=true;");
            sb.Append($"Minimum Pool Size={sugar.MinPoolSize};");
            sb.Append($"Maximum Pool Size={sugar.MaxPoolSize};");
        }

        return sb.ToString();
    }

    /// <summary>
    ///     获取SQLite连接字符串
    /// </summary>
    public static string GetSqliteConnectionString(this SqlSugarConfig sugar)
    {
        // Database is used as the file path, so Database app.db gives "Data Source=app.db;". Host,
        // Port and the credentials are ignored.
        return $"Data Source={sugar.Database};";
    }

    /// <summary>
    ///     获取达梦连接字符串
    /// </summary>
    public static string GetDmConnectionString(this SqlSugarConfig sugar)
    {
        // Same key names as the MySQL builder but with no charset, timeout or pool keys.
        var sb = new System.Text.StringBuilder();
        sb.Append($"server={sugar.Host};");
        sb.Append($"database={sugar.Database};");
        sb.Append($"user={sugar.Username};");
        sb.Append($"password={sugar.Password};");
        if (sugar.Port > 0)
        {
            sb.Append($"port={sugar.Port};");
        }

        return sb.ToString();
    }

    /// <summary>
    ///     获取人大金仓连接字符串
    /// </summary>
    public static string GetKdbndpConnectionString(this SqlSugarConfig sugar)
    {
        // Uses Server and User Id keys, with no timeout or pool settings.
        var sb = new System.Text.StringBuilder();
        sb.Append($"Server={sugar.Host};");
        sb.Append($"Database={sugar.Database};");
        sb.Append($"User Id={sugar.Username};");
        sb.Append($"Password={sugar.Password};");
        if (sugar.Port > 0) sb.Append($"Port={sugar.Port};");
        return sb.ToString();
    }


    /// <summary>
    ///     获取神通数据库连接字符串
    /// </summary>
    public static string GetOscarConnectionString(this SqlSugarConfig sugar)
    {
        // Uses Data Source and User ID keys, with Port added only when set.
        var sb = new System.Text.StringBuilder();
        sb.Append($"Data Source={sugar.Host};");
        sb.Append($"Database={sugar.Database};");
        sb.Append($"User ID={sugar.Username};");
        sb.Append($"Password={sugar.Password};");
        if (sugar.Port > 0) sb.Append($"Port={sugar.Port};");

        return sb.ToString();
    }

    /// <summary>
    ///     获取Access连接字符串
    /// </summary>
    public static string GetAccessConnectionString(this SqlSugarConfig sugar)
    {
        // Database is the path to the Access file, opened through the fixed ACE OLEDB 12.0
        // provider. No credentials or port are written.
        return $"Provider=Microsoft.ACE.OLEDB.12.0;Data Source={sugar.Database};Persist Security Info=False;";
    }

    /// <summary>
    ///     获取开放Gauss连接字符串
    /// </summary>
    public static string GetOpenGaussConnectionString(this SqlSugarConfig sugar)
    {
        // Same keys as the PostgreSQL builder, minus Timeout and pooling.
        var sb = new System.Text.StringBuilder();
        sb.Append($"Host={sugar.Host};");
        sb.Append($"Database={sugar.Database};");
        sb.Append($"Username={sugar.Username};");
        sb.Append($"Password={sugar.Password};");
        if (sugar.Port > 0) sb.Append($"Port={sugar.Port};");
        return sb.ToString();
    }

    /// <summary>
    ///     获取QuestDB连接字符串
    /// </summary>
    public static string GetQuestDBConnectionString(this SqlSugarConfig sugar)
    {
        // Keys are lower case, and no timeout or pool settings are written.
        var sb = new System.Text.StringBuilder();
        sb.Append($"host={sugar.Host};");
        sb.Append($"database={sugar.Database};");
        sb.Append($"username={sugar.Username};");
        sb.Append($"password={sugar.Password};");
        if (sugar.Port > 0) sb.Append($"port={sugar.Port};");

        return sb.ToString();
    }

    /// <summary>
    ///     获取TDengine连接字符串
    /// </summary>
    public static string GetTDengineConnectionString(this SqlSugarConfig sugar)
    {
        // Same lower-case layout as the QuestDB builder.
        var sb = new System.Text.StringBuilder();
        sb.Append($"host={sugar.Host};");
        sb.Append($"database={sugar.Database};");
        sb.Append($"username={sugar.Username};");
        sb.Append($"password={sugar.Password};");
        if (sugar.Port > 0) sb.Append($"port={sugar.Port};");
        return sb.ToString();
    }

    /// <summary>
    ///     获取GBase数据库连接字符串
    /// </summary>
    public static string GetGBaseConnectionString(this SqlSugarConfig sugar)
    {
        // Uses Data Source and User ID keys, like the Oscar builder.
        var sb = new System.Text.StringBuilder();
        sb.Append($"Data Source={sugar.Host};");
        sb.Append($"Database={sugar.Database};");
        sb.Append($"User ID={sugar.Username};");
        sb.Append($"Password={sugar.Password};");
        if (sugar.Port > 0) sb.Append($"Port={sugar.Port};");
        return sb.ToString();
    }

    /// <summary>
    ///     获取ODBC连接字符串
    /// </summary>
    public static string GetOdbcConnectionString(this SqlSugarConfig sugar)
    {
        // The driver is fixed to ODBC Driver 17 for SQL Server, and doubled braces in the
        // interpolated string produce single braces. Port joins Server after a comma, so host db01
        // with port 1433 gives Server=db01,1433.
        return $"Driver={{ODBC Driver 17 for SQL Server}};Server={sugar.Host}{(sugar.Port > 0 ? $",{sugar.Port}" : "")};Database={sugar.Database};Uid={sugar.Username};Pwd={sugar.Password};";
    }

    /// <summary>
    ///     获取OceanBase for Oracle模式连接字符串
    /// </summary>
    public static string GetOceanBaseForOracleConnectionString(this SqlSugarConfig sugar)
    {
        // Database is not written; Host alone becomes the Data Source.
        var sb = new System.Text.StringBuilder();
        sb.Append($"Data Source={sugar.Host};");
        sb.Append($"User ID={sugar.Username};");
        sb.Append($"Password={sugar.Password};");
        if (sugar.Port > 0) sb.Append($"Port={sugar.Port};");
        return sb.ToString();
    }

    /// <summary>
    ///     获取ClickHouse连接字符串
    /// </summary>
    public static string GetClickHouseConnectionString(this SqlSugarConfig sugar)
    {
        // Host, Database, Username and Password keys, with Port only when it is above zero.
        var sb = new System.Text.StringBuilder();
        sb.Append($"Host={sugar.Host};");
        sb.Append($"Database={sugar.Database};");
        sb.Append($"Username={sugar.Username};");
        sb.Append($"Password={sugar.Password};");
        if (sugar.Port > 0) sb.Append($"Port={sugar.Port};");
        return sb.ToString();
    }

    /// <summary>
    ///     获取Hive连接字符串
    /// </summary>
    public static string GetHiveConnectionString(this SqlSugarConfig sugar)
    {
        // Same key layout as the ClickHouse builder.
        var sb = new System.Text.StringBuilder();
        sb.Append($"Host={sugar.Host};");
        sb.Append($"Database={sugar.Database};");
        sb.Append($"Username={sugar.Username};");
        sb.Append($"Password={sugar.Password};");
        if (sugar.Port > 0) sb.Append($"Port={sugar.Port};");
        return sb.ToString();
    }

    /// <summary>
    ///     获取SAP HANA连接字符串
    /// </summary>
    public static string GetHanaSapConnectionString(this SqlSugarConfig sugar)
    {
        // Uses Server and User keys, with Port added only when it is set.
        var sb = new System.Text.StringBuilder();
        sb.Append($"Server={sugar.Host};");
        sb.Append($"Database={sugar.Database};");
        sb.Append($"User={sugar.Username};");
        sb.Append($"Password={sugar.Password};");
        if (sugar.Port > 0) sb.Append($"Port={sugar.Port};");
        return sb.ToString();
    }

    /// <summary>
    ///     获取Databend连接字符串
    /// </summary>
    public static string GetDatabendConnectionString(this SqlSugarConfig sugar)
    {
        // Lower-case keys, the same layout as the QuestDB builder.
        var sb = new System.Text.StringBuilder();
        sb.Append($"host={sugar.Host};");
        sb.Append($"database={sugar.Database};");
        sb.Append($"username={sugar.Username};");
        sb.Append($"password={sugar.Password};");
        if (sugar.Port > 0) sb.Append($"port={sugar.Port};");
        return sb.ToString();
    }

    /// <summary>
    ///     获取Firebird连接字符串
    /// </summary>
    public static string GetFirebirdConnectionString(this SqlSugarConfig sugar)
    {
        // Port is added after DataSource only when it is above zero. Otherwise the string ends
        // with the DataSource pair.
        return
            $"User={sugar.Username};Password={sugar.Password};Database={sugar.Database};DataSource={sugar.Host};" + (sugar.Port > 0 ? $"Port={sugar.Port};" : "");
    }

    /// <summary>
    ///     获取VentusDB连接字符串
    /// </summary>
    public static string GetVentusDBConnectionString(this SqlSugarConfig sugar)
    {
        // Same capitalised key layout as the ClickHouse builder.
        var sb = new System.Text.StringBuilder();
        sb.Append($"Host={sugar.Host};");
        sb.Append($"Database={sugar.Database};");
        sb.Append($"Username={sugar.Username};");
        sb.Append($"Password={sugar.Password};");
        if (sugar.Port > 0) sb.Append($"Port={sugar.Port};");
        return sb.ToString();
    }

    #region 扩展方法

    /// <summary>
    ///     根据ID查询单条记录
    /// </summary>
    public static T GetById<T>(this SqlSugarClient db, object id) where T : class, new()
    {
        // InSingle looks the row up by the entity's primary key and gives null when no row
        // matches.
        return db.Queryable<T>().InSingle(id);
    }

    /// <summary>
    ///     根据条件查询单条记录
    /// </summary>
    public static T GetSingle<T>(this SqlSugarClient db, Expression<Func<T, bool>> whereExpression)
        where T : class, new()
    {
        // SqlSugar's First returns null instead of throwing when nothing matches.
        return db.Queryable<T>().Where(whereExpression).First();
    }

    /// <summary>
    ///     根据条件查询列表
    /// </summary>
    public static List<T> GetList<T>(this SqlSugarClient db, Expression<Func<T, bool>> whereExpression)
        where T : class, new()
    {
        // Gives an empty list when no row matches.
        return db.Queryable<T>().Where(whereExpression).ToList();
    }

    /// <summary>
    ///     获取所有记录
    /// </summary>
    public static List<T> GetAll<T>(this SqlSugarClient db) where T : class, new()
    {
        // Loads every row of the table into memory in one query.
        return db.Queryable<T>().ToList();
    }

    /// <summary>
    ///     分页查询
    /// </summary>
    public static List<T> GetPaged<T>(this SqlSugarClient db, int pageNumber, int pageSize, ref int total,
        ref int totalPage) where T : class, new()
    {
        // pageNumber starts at 1, and total and totalPage are written back through ref. With 25
        // rows and pageSize 10, total is 25 and totalPage is 3, and page 3 holds 5 rows.
        return db.Queryable<T>().ToPageList(pageNumber, pageSize, ref total, ref totalPage);
    }

    /// <summary>
    ///     获取记录总数
    /// </summary>
    public static int GetCount<T>(this SqlSugarClient db) where T : class, new()
    {
        // Counts every row of T's table.
        return db.Queryable<T>().Count();
    }

    /// <summary>
    ///     根据条件获取记录总数
    /// </summary>
    public static int GetCount<T>(this SqlSugarClient db, Expression<Func<T, bool>> whereExpression) where T : class, new()
    {
        // Counts only the rows that match whereExpression.
        return db.Queryable<T>().Where(whereExpression).Count();
    }

    /// <summary>
    ///     判断记录是否存在
    /// </summary>
    public static bool Exists<T>(this SqlSugarClient db, Expression<Func<T, bool>> whereExpression) where T : class, new()
    {
        // True when at least one row matches.
        return db.Queryable<T>().Where(whereExpression).Any();
    }

    /// <summary>
    ///     插入单条记录
    /// </summary>
    public static int Insert<T>(this SqlSugarClient db, T entity) where T : class, new()
    {
        // Returns the number of affected rows, not the new key.
        return db.Insertable(entity).ExecuteCommand();
    }

    /// <summary>
    ///     批量插入记录
    /// </summary>
    public static int Insert<T>(this SqlSugarClient db, List<T> entities) where T : class, new()
    {
        // Inserts the whole list through one Insertable and returns the total number of affected
        // rows.
        return db.Insertable(entities).ExecuteCommand();
    }

    /// <summary>
    ///     插入并返回自增ID
    /// </summary>
    public static int InsertReturnIdentity<T>(this SqlSugarClient db, T entity) where T : class, new()
    {
        // Returns the database-generated identity value as an int instead of a row count.
        return db.Insertable(entity).ExecuteReturnIdentity();
    }

    /// <summary>
    ///     插入或更新记录
    /// </summary>
    public static int InsertOrUpdate<T>(this SqlSugarClient db, T entity) where T : class, new()
    {
        // Tries an update by primary key first and inserts only when the update affects zero rows.
        // The result is the count from whichever statement ran last.
        var rows = db.Updateable(entity).ExecuteCommand();
        return rows > 0 ? rows : db.Insertable(entity).ExecuteCommand();
    }

    /// <summary>
    ///     更新记录
    /// </summary>
    public static int Update<T>(this SqlSugarClient db, T entity) where T : class, new()
    {
        // Updates all mapped columns of the row found by the entity's primary key.
        return db.Updateable(entity).ExecuteCommand();
    }

    /// <summary>
    ///     更新多条记录
    /// </summary>
    public static int Update<T>(this SqlSugarClient db, List<T> entities) where T : class, new()
    {
        // Each entity is matched by its own primary key, and the result is the sum of affected
        // rows.
        return db.Updateable(entities).ExecuteCommand();
    }

    /// <summary>
    ///     更新指定字段
    /// </summary>
    public static int Update<T>(this SqlSugarClient db, Expression<Func<T, T>> columns,
        Expression<Func<T, bool>> whereExpression) where T : class, new()
    {
        // columns is an initializer such as it => new T { Name = "x" }. Only the columns it names
        // are set, on every row that matches whereExpression.
        return db.Updateable<T>().SetColumns(columns).Where(whereExpression).ExecuteCommand();
    }

    /// <summary>
    ///     根据ID删除记录
    /// </summary>
    public static int DeleteById<T>(this SqlSugarClient db, object id) where T : class, new()
    {
        // Deletes the row whose primary key equals id.
        return db.Deleteable<T>().In(id).ExecuteCommand();
    }

    /// <summary>
    ///     根据条件删除记录
    /// </summary>
    public static int Delete<T>(this SqlSugarClient db, Expression<Func<T, bool>> whereExpression) where T : class, new()
    {
        // Deletes every row matching whereExpression and returns how many were removed.
        return db.Deleteable<T>().Where(whereExpression).ExecuteCommand();
    }

    /// <summary>
    ///     批量删除记录
    /// </summary>
    public static int Delete<T>(this SqlSugarClient db, List<T> entities) where T : class, new()
    {
        // Rows are found by the primary keys of the given entities.
        return db.Deleteable(entities).ExecuteCommand();
    }

    /// <summary>
    ///     使用事务执行操作
    /// </summary>
    public static void UseTran(this SqlSugarClient db, Action action)
    {
        // BeginTran sits inside the try, so a failure at begin, in the action or at commit all
        // lead to RollbackTran.
        try
        {
            db.Ado.BeginTran();
            action();
            db.Ado.CommitTran();
        }
        catch (Exception)
        {
            // throw; rethrows the original exception with its stack trace once the rollback has
            // run.
            db.Ado.RollbackTran();
            throw;
        }
    }

    /// <summary>
    ///     使用事务执行操作并返回结果
    /// </summary>
    public static T UseTran<T>(this SqlSugarClient db, Func<T> func)
    {
        // Same flow as the void overload. The result is returned only after CommitTran succeeds,
        // and a failed commit rolls back and rethrows.
        try
        {
            db.Ado.BeginTran();
            var result = func();
            db.Ado.CommitTran();
            return result;
        }
        catch (Exception)
        {
            db.Ado.RollbackTran();
            throw;
        }
    }

    #endregion
}
