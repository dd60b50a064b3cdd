/*
 * Runs the SolleRa.Sugar wrapper end to end and prints each result. It loads a SqlSugarConfig from
 * JSON. If Validate reports errors, it prints each one and returns exit code 1. Otherwise it sends
 * NLog output to the console, builds a Sugar that creates the database and the Book table, and
 * uses its SqlSugarClient for inserts, a paged read, lookups, a bulk update, insert-or-update, a
 * transaction and a delete. The steps depend on order, because the id returned by
 * InsertReturnIdentity is later used by GetSingle and DeleteById.
 */
using Newtonsoft.Json;
using NLog;
using SolleRa.Sugar;
using SqlSugar;

// 读取配置：第一个参数指定的 JSON 文件，否则为程序旁的 sugar.json
var path = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "sugar.json");
var config = JsonConvert.DeserializeObject<SqlSugarConfig>(File.ReadAllText(path))!;
var validation = config.Validate();
if (!validation.IsValid)
{
    validation.Errors.ToList().ForEach(Console.WriteLine);
    return 1;
}

// NLog 输出到控制台（EnableLogging 开启时显示 SQL 日志）
LogManager.Setup().LoadConfiguration(builder => builder.ForLogger().FilterMinLevel(LogLevel.Debug).WriteToConsole());

var sugar = new Sugar(config);
sugar.CreateDatabase();
Console.WriteLine($"TestConnection: {sugar.TestConnection()}");
sugar.CreateTable<Book>();

var db = sugar.GetDb();
Console.WriteLine($"Insert: {db.Insert(new List<Book> { new() { Title = "SqlSugar 入门", Price = 30 }, new() { Title = "NLog 指南", Price = 20 } })}");
// Id is left at 0 because the identity column is filled by the database, and the returned value is
// the new key used below.
var id = db.InsertReturnIdentity(new Book { Title = "C# 编程", Price = 90, Remark = "第二版" });
Console.WriteLine($"InsertReturnIdentity: {id}");

var query = new PagedQueryBase { PageSize = 2 };
int total = 0, totalPage = 0;
// On a fresh database the three rows inserted above give total 3, and with PageSize 2, totalPage
// is (3 + 2 - 1) / 2 = 2.
var page = new PagedList<Book>(db.GetPaged<Book>(query.PageIndex, query.PageSize, ref total, ref totalPage), total,
    query.PageIndex, query.PageSize);
Console.WriteLine($"GetPaged: 第 {page.CurrentPage} 页 {page.Data.Count} 条，每页 {page.PageSize} 条，共 {page.TotalCount} 条 {totalPage} 页");

var book = db.GetSingle<Book>(x => x.Id == id);
Console.WriteLine($"GetSingle: {book.Title} {book.Price} {book.Remark}");
// Remark == null becomes an IS NULL condition, so this counts the two books inserted without a
// remark.
Console.WriteLine($"GetList: {db.GetList<Book>(x => x.Remark == null).Count}");
// Doubles the price of every book under 50: on a fresh database that is the 30 and 20 books, while
// the 90 book is untouched.
Console.WriteLine($"Update: {db.Update<Book>(x => new Book { Price = x.Price * 2 }, x => x.Price < 50)}");
book.Remark = "第三版";
// book carries the id from InsertReturnIdentity, so it is updated, while the new Book still has Id
// 0 and is inserted.
Console.WriteLine($"InsertOrUpdate: {db.InsertOrUpdate(book)}，{db.InsertOrUpdate(new Book { Title = "新书", Price = 10 })}");
// UseTran hands back the lambda's result, here the inserted row count, once the transaction
// commits.
Console.WriteLine($"UseTran: {db.UseTran(() => db.Insert(new Book { Title = "事务", Price = 1 }))}");
Console.WriteLine($"DeleteById: {db.DeleteById<Book>(id)}");
Console.WriteLine($"GetCount: {db.GetCount<Book>()}");
return 0;

/// <summary>
///     示例实体：图书
/// </summary>
public class Book
{
    /// <summary>
    /// Marking the key as identity makes inserts leave Id out and lets the database assign it.
    /// </summary>
    [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
    public int Id { get; set; }

    /// <summary>
    /// A non-nullable string with a default of "", so new books never carry a null title.
    /// </summary>
    public string Title { get; set; } = "";

    public int Price { get; set; }

    /// <summary>
    ///     备注（可空）
    /// </summary>
    public string? Remark { get; set; }
}
