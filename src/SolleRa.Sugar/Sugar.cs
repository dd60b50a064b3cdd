/*
 * Wraps a SqlSugarConfig and hands out SqlSugar clients. The ConnectionConfig is built once in the
 * constructor and can be replaced with OverwriteConfig. Each GetDb call, including those made by
 * TestConnection, CreateDatabase and CreateTable, creates a new SqlSugarClient from the current
 * ConnectionConfig. SQL logging still follows EnableLogging on the original SqlSugarConfig, even
 * after an overwrite.
 */
using NLog;
using SqlSugar;

namespace SolleRa.Sugar;

public class Sugar
{
    private readonly ILogger _logger = LogManager.GetCurrentClassLogger();
    private readonly SqlSugarConfig _config;
    /// <summary>
    /// Not readonly, so OverwriteConfig can replace it. Clients already created keep the object
    /// they were given.
    /// </summary>
    private ConnectionConfig _connectionConfig;

    public Sugar(SqlSugarConfig config)
    {
        _config = config;
        _connectionConfig = config.GetSugarConfig();
    }

    /// <summary>
    /// 覆盖配置
    /// </summary>
    /// <param name="config"></param>
    public void OverwriteConfig(ConnectionConfig config)
    {
        _connectionConfig = config;
    }

    /// <summary>
    /// 测试连接
    /// </summary>
    /// <returns></returns>
    public bool TestConnection()
    {
        return GetDb().Ado.IsValidConnection();
    }

    /// <summary>
    ///     获取数据库实例
    /// </summary>
    public SqlSugarClient GetDb()
    {
        // The setup action attaches log hooks only when EnableLogging is on. Each entry is tagged
        // with the method name that SqlSugar records in SqlStackTrace.
        var db = new SqlSugarClient(_connectionConfig, client =>
        {
            // 设置SQL执行日志
            if (_config.EnableLogging)
            {
                client.Aop.OnLogExecuted = (sql, pars) =>
                {
                    _logger.Debug($"[SQL: {client.Ado.SqlStackTrace.FirstMethodName}] {sql}");
                };

                // 设置执行错误日志
                client.Aop.OnError = exp =>
                {
                    // Failures are logged at Error level together with the exception and the SQL
                    // that failed.
                    _logger.Error(exp, $"[SQL: {client.Ado.SqlStackTrace.FirstMethodName}] {exp.Sql}");
                };
            }
        });
        return db;
    }

    /// <summary>
    ///     初始化数据库
    /// </summary>
    public void CreateDatabase()
    {
        var db = GetDb();
        // No name is passed, so the database named in the connection string is created, and null
        // leaves the library default for the argument.
        db.DbMaintenance.CreateDatabase(null);
    }

    /// <summary>
    ///     初始化表
    /// </summary>
    public void CreateTable<T>() where T : class
    {
        var db = GetDb();
        // Initializes T's table code-first, so the naming and nullability hooks from
        // SqlSugarConfig decide table and column names and null columns.
        db.CodeFirst.InitTables<T>();
    }
}
