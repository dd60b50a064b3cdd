/*
 * Runs Sugar and SqlSugarClient against real SQLite files in a fresh temporary folder for each
 * test. NewSugar builds the config, and NewDb also creates the UserInfo table, so every test
 * starts with an empty table. The tests cover snake_case naming, database creation and switching,
 * reads with filters and paging, writes, transactions and SQL logging. Dispose clears connection
 * pools, resets NLog and deletes the folder.
 */
using Microsoft.Data.Sqlite;
using NLog;
using NLog.Targets;
using SqlSugar;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SolleRa.Sugar.Tests;

public class UserInfo
{
    [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
    public int Id { get; set; }

    public string UserName { get; set; } = "";

    public int Age { get; set; }

    public string? Remark { get; set; }
}

public class SugarTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for every test, so each test gets its own folder.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("sugar").FullName;

    public void Dispose()
    {
        // Pooled SQLite connections can keep database files open, which would make the folder
        // delete fail.
        SqliteConnection.ClearAllPools();
        LogManager.Configuration = null;
        Directory.Delete(_folder, true);
    }

    [Fact]
    public void CreateTableUsesSnakeCaseNamesAndNullability()
    {
        var db = NewDb();
        // With underline on, UserInfo becomes table user_info and each property becomes a
        // snake_case column, in declaration order.
        Assert.Equal(["id", "user_name", "age", "remark"], Columns("test.db", "user_info"));
        Assert.Equal(1, db.Insert(new UserInfo { UserName = "a", Remark = null }));
        // The non-nullable UserName maps to a NOT NULL column, so null is rejected, while the
        // nullable Remark accepts null.
        Assert.Throws<SqlSugarException>(() => db.Insert(new UserInfo { UserName = null! }));

        NewDb(underline: false, file: "plain.db");
        Assert.Equal(["Id", "UserName", "Age", "Remark"], Columns("plain.db", "UserInfo"));
    }

    [Fact]
    public void SugarConnectsCreatesAndSwitchesTheDatabase()
    {
        var sugar = NewSugar();
        sugar.CreateDatabase();
        Assert.True(File.Exists(Path.Combine(_folder, "test.db")));
        Assert.True(sugar.TestConnection());
        // A database path inside a folder that does not exist makes TestConnection return false
        // instead of throwing.
        Assert.False(NewSugar(file: "missing/test.db").TestConnection());

        var other = Path.Combine(_folder, "other.db");
        // After OverwriteConfig, CreateDatabase works on the new connection string, so other.db is
        // created.
        sugar.OverwriteConfig(new ConnectionConfig { DbType = DbType.Sqlite, ConnectionString = $"Data Source={other}" });
        sugar.CreateDatabase();
        Assert.True(File.Exists(other));
    }

    [Fact]
    public void ReadsFindCountAndPage()
    {
        var db = NewDb();
        db.Insert(Enumerable.Range(1, 5).Select(i => new UserInfo { UserName = $"u{i}", Age = i * 10 }).ToList());
        Assert.Equal("u2", db.GetById<UserInfo>(2).UserName);
        Assert.Null(db.GetById<UserInfo>(99));
        Assert.Equal(3, db.GetSingle<UserInfo>(x => x.UserName == "u3").Id);
        // Ages are 10 to 50, so Age > 30 keeps 40 and 50, which are ids 4 and 5.
        Assert.Equal(new[] { 4, 5 }, db.GetList<UserInfo>(x => x.Age > 30 && x.Remark == null).Select(x => x.Id));
        Assert.Equal(5, db.GetAll<UserInfo>().Count);
        Assert.Equal(5, db.GetCount<UserInfo>());
        Assert.Equal(2, db.GetCount<UserInfo>(x => x.Age <= 20));
        Assert.True(db.Exists<UserInfo>(x => x.UserName == "u1"));
        // The smallest age is 10, so !(Age >= 10) matches nothing.
        Assert.False(db.Exists<UserInfo>(x => !(x.Age >= 10)));

        int total = 0, totalPage = 0;
        // Page 2 of size 2 skips ids 1 and 2, and totalPage is (5 + 2 - 1) / 2 = 3.
        Assert.Equal(new[] { 3, 4 }, db.GetPaged<UserInfo>(2, 2, ref total, ref totalPage).Select(x => x.Id));
        Assert.Equal((5, 3), (total, totalPage));
    }

    [Fact]
    public void WritesInsertUpdateAndDelete()
    {
        var db = NewDb();
        Assert.Equal(2, db.Insert(new List<UserInfo> { new() { UserName = "a", Age = 1 }, new() { UserName = "b", Age = 2 } }));
        var id = db.InsertReturnIdentity(new UserInfo { UserName = "c", Age = 3 });
        // The list insert took ids 1 and 2, so the identity returns 3.
        Assert.Equal(3, id);

        // An entity with Id 0 is inserted as id 4, while stored, which has an existing id, is
        // updated, as the count of 4 confirms.
        Assert.Equal(1, db.InsertOrUpdate(new UserInfo { UserName = "d", Age = 4 }));
        var stored = db.GetById<UserInfo>(id);
        stored.Age = 30;
        Assert.Equal(1, db.InsertOrUpdate(stored));
        Assert.Equal(4, db.GetCount<UserInfo>());
        Assert.Equal(30, db.GetById<UserInfo>(id).Age);

        stored.Remark = "r";
        Assert.Equal(1, db.Update(stored));
        Assert.Equal("r", db.GetById<UserInfo>(id).Remark);
        var all = db.GetAll<UserInfo>();
        all.ForEach(x => x.Age += 100);
        // Ages go from 1, 2, 30, 4 to 101, 102, 130, 104; the next step adds 1 to ids 1 and 2 and
        // clears their Remark.
        Assert.Equal(4, db.Update(all));
        Assert.Equal(2, db.Update<UserInfo>(x => new UserInfo { Age = x.Age + 1, Remark = null }, x => x.Id <= 2));
        Assert.Equal(new[] { 102, 103, 130, 104 }, db.GetAll<UserInfo>().Select(x => x.Age));
        // Only id 3 still has a remark, so three rows have null Remark.
        Assert.Equal(3, db.GetCount<UserInfo>(x => x.Remark == null));

        Assert.Equal(1, db.DeleteById<UserInfo>(id));
        Assert.Equal(1, db.Delete<UserInfo>(x => x.UserName == "a"));
        // Deleting ids 3 and 1 leaves ids 2 and 4 for the list delete.
        Assert.Equal(2, db.Delete(db.GetAll<UserInfo>()));
        Assert.Equal(0, db.GetCount<UserInfo>());
    }

    [Fact]
    public void UseTranCommitsOrRollsBack()
    {
        var db = NewDb();
        db.UseTran(() => { db.Insert(new UserInfo { UserName = "a" }); });
        Assert.Equal(1, db.UseTran(() => db.Insert(new UserInfo { UserName = "b" })));
        // When the lambda throws, the transaction rolls back and the same exception type is passed
        // on.
        Assert.Throws<InvalidOperationException>(() => db.UseTran(() =>
        {
            db.Insert(new UserInfo { UserName = "c" });
            throw new InvalidOperationException();
        }));
        Assert.Throws<InvalidOperationException>(() => db.UseTran<int>(() =>
        {
            db.Insert(new UserInfo { UserName = "d" });
            throw new InvalidOperationException();
        }));
        // A separate Sugar on the same file reads only a and b, so the committed rows are on disk
        // and c and d were rolled back.
        Assert.Equal(new[] { "a", "b" }, NewSugar().GetDb().GetAll<UserInfo>().Select(x => x.UserName));
    }

    [Fact]
    public void LoggingWritesSqlAndErrorsOnlyWhenEnabled()
    {
        // The level|message layout lets each assertion check both the level and the SQL text.
        var target = new MemoryTarget { Layout = "${level}|${message}" };
        LogManager.Setup().LoadConfiguration(builder => builder.ForLogger().FilterMinLevel(LogLevel.Debug).WriteTo(target));
        var db = NewDb(logging: true);
        db.GetById<UserInfo>(1);
        // Successful SQL is logged at Debug, prefixed with the name of the client method that ran
        // it.
        Assert.Contains("Debug|[SQL: GetById] SELECT", target.Logs.Last());
        Assert.Throws<SqlSugarException>(() => db.Insert(new UserInfo { UserName = null! }));
        Assert.StartsWith("Error|[SQL: Insert] INSERT INTO \"user_info\"", target.Logs.Last());

        target.Logs.Clear();
        // Logging defaults to off, so this client writes nothing even though the memory target is
        // still attached.
        var quiet = NewDb(file: "quiet.db");
        quiet.GetById<UserInfo>(1);
        Assert.Throws<SqlSugarException>(() => quiet.Insert(new UserInfo { UserName = null! }));
        Assert.Empty(target.Logs);
    }

    private Sugar NewSugar(bool underline = true, bool logging = false, string file = "test.db") =>
        new(new SqlSugarConfig
        {
            DbType = DbType.Sqlite,
            Database = Path.Combine(_folder, file),
            EnableUnderline = underline,
            EnableLogging = logging
        });

    private SqlSugarClient NewDb(bool underline = true, bool logging = false, string file = "test.db")
    {
        var sugar = NewSugar(underline, logging, file);
        // The table is created before the client is handed out.
        sugar.CreateTable<UserInfo>();
        return sugar.GetDb();
    }

    private List<string> Columns(string file, string table)
    {
        using var connection = new SqliteConnection($"Data Source={Path.Combine(_folder, file)}");
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = $"SELECT name FROM pragma_table_info('{table}')";
        using var reader = command.ExecuteReader();
        var columns = new List<string>();
        while (reader.Read()) columns.Add(reader.GetString(0));
        return columns;
    }
}
