/*
 * Checks three things on SqlSugarConfig: how it reads and writes DbType in JSON, which credentials
 * Validate requires for each database type, and which connection string GetSugarConfig builds.
 * Each config is made with an object initializer, so every property not set keeps its default. The
 * expected strings show those defaults: SQL Server as the database type, winmdb as the database
 * and sa as the user. The two private helpers wrap a one-property JSON document and pull out
 * ConnectionString, so each assertion fits on one line.
 */
using Newtonsoft.Json;
using SqlSugar;
using Xunit;

namespace SolleRa.Sugar.Tests;

public class SqlSugarConfigTests
{
    [Fact]
    public void DbTypeIsReadByNameOrNumberAndWrittenByName()
    {
        // Names are matched without regard to case, and a bare number is read as the enum
        // position, where 2 is Sqlite.
        Assert.Equal(DbType.PostgreSQL, ReadDbType("\"postgresql\""));
        Assert.Equal(DbType.Sqlite, ReadDbType("2"));
        Assert.Contains("\"DbType\":\"MySql\"", JsonConvert.SerializeObject(new SqlSugarConfig { DbType = DbType.MySql }));
        // An unknown name, a number outside the enum or a token that is neither string nor number
        // all fail rather than falling back to a default.
        Assert.Throws<JsonSerializationException>(() => ReadDbType("\"Nope\""));
        Assert.Throws<JsonSerializationException>(() => ReadDbType("99"));
        Assert.Throws<JsonSerializationException>(() => ReadDbType("true"));
    }

    [Fact]
    public void ValidateChecksCredentialsByDbType()
    {
        var mySql = new SqlSugarConfig { DbType = DbType.MySql, Password = "" }.Validate();
        Assert.False(mySql.IsValid);
        // With MySql and an empty password, exactly one error is reported, the general credentials
        // message.
        Assert.Equal(["用户名密码不能为空"], mySql.Errors);
        // Integrated security skips the credential check, so an empty username is accepted.
        Assert.True(new SqlSugarConfig { IntegratedSecurity = true, Username = "" }.Validate().IsValid);
        // A config with no DbType gets the SQL Server message, which shows SQL Server is the
        // default type.
        Assert.Equal(["非集成安全性下，SQL Server用户名密码不能为空"], new SqlSugarConfig { Username = "" }.Validate().Errors);
        Assert.Contains("不支持的数据库类型: 99", new SqlSugarConfig { DbType = (DbType)99 }.Validate().Errors);
    }

    [Fact]
    public void ConnectionStringFollowsDbType()
    {
        var instance = ConnectionString(new SqlSugarConfig { Host = "db", InstanceName = "SQLEXPRESS" });
        Assert.Contains(@"Data Source=db\SQLEXPRESS;Initial Catalog=winmdb;", instance);
        Assert.Contains("User ID=sa;Password=YOUR_PASSWORD", instance);
        // The port follows the instance name after a comma.
        Assert.Contains(@"Data Source=db\SQLEXPRESS,1434;", ConnectionString(new SqlSugarConfig { Host = "db", InstanceName = "SQLEXPRESS", Port = 1434 }));
        Assert.Contains("Server=db,1434;", ConnectionString(new SqlSugarConfig { DbType = DbType.Odbc, Host = "db", Port = 1434 }));
        Assert.EndsWith("DataSource=db;", new SqlSugarConfig { Host = "db" }.GetFirebirdConnectionString());
        var integrated = ConnectionString(new SqlSugarConfig { IntegratedSecurity = true });
        Assert.Contains("Integrated Security=True", integrated);
        Assert.DoesNotContain("User ID", integrated);
        // With Pooling off, no pool settings are written, and the port segment appears only
        // because Port is set.
        Assert.Equal("server=db;database=winmdb;user=sa;password=YOUR_PASSWORD;port=3307;charset=utf8mb4;Connection Timeout=10;",
            ConnectionString(new SqlSugarConfig { DbType = DbType.MySql, Host = "db", Port = 3307, Pooling = false }));
        // With Pooling at its default and no Port, the string ends with pool sizes 5 to 100 and
        // has no port segment.
        Assert.Equal("server=db;database=winmdb;user=sa;password=YOUR_PASSWORD;charset=utf8mb4;Connection Timeout=10;" +
                     "Pooling=true;Min Pool Size=5;Max Pool Size=100;",
            ConnectionString(new SqlSugarConfig { DbType = DbType.MySqlConnector, Host = "db" }));
        Assert.Equal("Host=db;Database=winmdb;Username=sa;Password=YOUR_PASSWORD;Port=5433;Timeout=10;",
            ConnectionString(new SqlSugarConfig { DbType = DbType.PostgreSQL, Host = "db", Port = 5433, Pooling = false }));
        // Validate reports an unknown type as an error, but building the connection string throws
        // for it.
        Assert.Throws<NotSupportedException>(() => ConnectionString(new SqlSugarConfig { DbType = (DbType)99 }));
    }

    private static DbType ReadDbType(string token) =>
        JsonConvert.DeserializeObject<SqlSugarConfig>($"{{\"DbType\":{token}}}")!.DbType;

    private static string ConnectionString(SqlSugarConfig config) => config.GetSugarConfig().ConnectionString;
}
