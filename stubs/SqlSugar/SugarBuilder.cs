// SqlSugar 包的替身：查询、插入、更新与删除，把 Where 与 SetColumns 表达式翻译为参数化 SQL
using System.Linq.Expressions;
using Dapper;
using static System.Linq.Expressions.ExpressionType;

namespace SqlSugar;

/// <summary>
///     SQL 构造基类：表名、参数、条件与表达式翻译
/// </summary>
public abstract class SugarBuilder<T>(SqlSugarClient db) where T : class
{
    protected readonly SqlSugarClient Db = db;
    protected readonly EntityInfo Entity = db.GetEntity(typeof(T));
    protected readonly Dictionary<string, object?> Parameters = [];
    protected readonly List<string> Conditions = [];

    protected string Table => Db.Quote(Entity.DbTableName);
    protected string WhereSql => Conditions.Count == 0 ? "" : " WHERE " + string.Join(" AND ", Conditions);
    protected EntityColumnInfo? Key => Entity.Columns.FirstOrDefault(c => c.IsPrimarykey);

    protected string Parameter(object? value)
    {
        var name = "p" + Parameters.Count;
        Parameters[name] = value;
        return "@" + name;
    }

    protected string Column(string propertyName) =>
        Db.Quote(Entity.Columns.First(c => c.PropertyInfo.Name == propertyName).DbColumnName);

    protected string Match(EntityColumnInfo column, object? value) => $"{Db.Quote(column.DbColumnName)} = {Parameter(value)}";

    protected string KeyMatch(T entity) => string.Join(" AND ",
        Entity.Columns.Where(c => c.IsPrimarykey).Select(c => Match(c, c.PropertyInfo.GetValue(entity))));

    protected int Execute(string sql) => Db.Ado.Run(sql, Parameters, (connection, command) => connection.Execute(command));

    /// <summary>
    ///     逐个实体执行一条命令，返回影响行数之和
    /// </summary>
    protected int ExecuteEach(List<T> entities, Func<T, string> sql)
    {
        var rows = 0;
        foreach (var entity in entities)
        {
            Parameters.Clear();
            rows += Execute(sql(entity));
        }

        return rows;
    }

    /// <summary>
    ///     表达式转 SQL：不读行的部分求值后作为参数
    /// </summary>
    protected string Sql(Expression expression)
    {
        // The cases are tried in order, so any subtree that never touches the lambda parameter is
        // evaluated in memory first and sent as one parameter, e.g. x.Price < limit * 2 yields
        // ("Price" < @p0) with @p0 already computed.
        switch (expression)
        {
            case LambdaExpression lambda:
                return Sql(lambda.Body);
            case not null when !ReadsRow(expression):
                return Parameter(Evaluate(expression));
            case MemberExpression { Expression: ParameterExpression } member:
                return Column(member.Member.Name);
            case UnaryExpression { NodeType: ExpressionType.Convert } unary:
                return Sql(unary.Operand);
            case UnaryExpression { NodeType: Not } unary:
                return $"NOT ({Sql(unary.Operand)})";
            case BinaryExpression { NodeType: Equal or NotEqual } binary when IsNull(binary.Left) || IsNull(binary.Right):
                var operand = IsNull(binary.Right) ? binary.Left : binary.Right;
                return $"{Sql(operand)} IS {(binary.NodeType == Equal ? "" : "NOT ")}NULL";
            case BinaryExpression binary when Operator(binary) is { } op:
                return $"({Sql(binary.Left)} {op} {Sql(binary.Right)})";
        }

        // Method calls such as string Contains end here with NotSupportedException, whereas
        // SqlSugar translates many of them (Contains becomes LIKE).
        throw new NotSupportedException($"SqlSugar 替身不支持的表达式: {expression}");
    }

    private static string? Operator(BinaryExpression binary) => binary.NodeType switch
    {
        Equal => "=",
        NotEqual => "<>",
        LessThan => "<",
        LessThanOrEqual => "<=",
        GreaterThan => ">",
        GreaterThanOrEqual => ">=",
        AndAlso => "AND",
        OrElse => "OR",
        Add when binary.Type != typeof(string) => "+",
        Subtract => "-",
        Multiply => "*",
        Divide => "/",
        _ => null
    };

    private static bool IsNull(Expression expression) => !ReadsRow(expression) && Evaluate(expression) == null;

    private static object? Evaluate(Expression expression) => Expression.Lambda(expression).Compile().DynamicInvoke();

    private static bool ReadsRow(Expression expression)
    {
        var finder = new RowFinder();
        finder.Visit(expression);
        return finder.Found;
    }

    private sealed class RowFinder : ExpressionVisitor
    {
        public bool Found { get; private set; }

        protected override Expression VisitParameter(ParameterExpression node)
        {
            Found = true;
            return node;
        }
    }
}

/// <summary>
///     查询
/// </summary>
public class SugarQueryable<T>(SqlSugarClient db) : SugarBuilder<T>(db) where T : class
{
    public SugarQueryable<T> Where(Expression<Func<T, bool>> expression)
    {
        Conditions.Add(Sql(expression));
        return this;
    }

    public T InSingle(object id)
    {
        Conditions.Add(Match(Key!, id));
        return First();
    }

    /// <summary>
    ///     第一条记录，没有时为 null
    /// </summary>
    public T First() => Query(" LIMIT 1").FirstOrDefault()!;

    public List<T> ToList() => Query("");

    /// <summary>
    ///     分页查询（页码从 1 开始），按主键排序
    /// </summary>
    public List<T> ToPageList(int pageNumber, int pageSize, ref int totalNumber, ref int totalPage)
    {
        totalNumber = Count();
        totalPage = (totalNumber + pageSize - 1) / pageSize;
        var orderBy = Key == null ? "" : $" ORDER BY {Db.Quote(Key.DbColumnName)}";
        // LIMIT/OFFSET is used for every DbType here, unlike SqlSugar, which builds paging SQL per
        // database.
        return Query($"{orderBy} LIMIT {pageSize} OFFSET {(pageNumber - 1) * pageSize}");
    }

    public int Count() => Db.Ado.Run($"SELECT COUNT(*) FROM {Table}{WhereSql}", Parameters,
        (connection, command) => connection.ExecuteScalar<int>(command));

    public bool Any() => Count() > 0;

    private List<T> Query(string tail)
    {
        var columns = string.Join(", ",
            Entity.Columns.Select(c => $"{Db.Quote(c.DbColumnName)} AS {Db.Quote(c.PropertyInfo.Name)}"));
        return Db.Ado.Run($"SELECT {columns} FROM {Table}{WhereSql}{tail}", Parameters,
            (connection, command) => connection.Query<T>(command).AsList());
    }
}

/// <summary>
///     插入：自增列由数据库生成
/// </summary>
public class SugarInsertable<T>(SqlSugarClient db, List<T> entities) : SugarBuilder<T>(db) where T : class
{
    public int ExecuteCommand() => ExecuteEach(entities, InsertSql);

    /// <summary>
    ///     插入一条并返回新的自增值
    /// </summary>
    public int ExecuteReturnIdentity()
    {
        var identity = Db.Quote(Entity.Columns.First(c => c.IsIdentity).DbColumnName);
        // Only MySql gets LAST_INSERT_ID and every other DbType gets RETURNING, whereas SqlSugar
        // picks the identity query per database.
        var sql = InsertSql(entities[0]) + (Db.Dialect == DbType.MySql ? "; SELECT LAST_INSERT_ID()" : $" RETURNING {identity}");
        return Db.Ado.Run(sql, Parameters, (connection, command) => connection.ExecuteScalar<int>(command));
    }

    private string InsertSql(T entity)
    {
        var columns = Entity.Columns.Where(c => !c.IsIdentity).ToList();
        return $"INSERT INTO {Table} ({string.Join(", ", columns.Select(c => Db.Quote(c.DbColumnName)))}) " +
               $"VALUES ({string.Join(", ", columns.Select(c => Parameter(c.PropertyInfo.GetValue(entity))))})";
    }
}

/// <summary>
///     更新：按主键更新实体，或按 SetColumns 与 Where 更新
/// </summary>
public class SugarUpdateable<T>(SqlSugarClient db, List<T>? entities) : SugarBuilder<T>(db) where T : class
{
    private readonly List<string> _sets = [];

    public SugarUpdateable<T> SetColumns(Expression<Func<T, T>> columns)
    {
        var init = columns.Body as MemberInitExpression ??
                   throw new NotSupportedException($"SqlSugar 替身不支持的表达式: {columns}");
        foreach (var binding in init.Bindings.Cast<MemberAssignment>())
        {
            _sets.Add($"{Column(binding.Member.Name)} = {Sql(binding.Expression)}");
        }

        return this;
    }

    public SugarUpdateable<T> Where(Expression<Func<T, bool>> expression)
    {
        Conditions.Add(Sql(expression));
        return this;
    }

    public int ExecuteCommand()
    {
        if (entities == null) return Execute($"UPDATE {Table} SET {string.Join(", ", _sets)}{WhereSql}");
        return ExecuteEach(entities, entity =>
        {
            var sets = Entity.Columns.Where(c => !c.IsPrimarykey).Select(c => Match(c, c.PropertyInfo.GetValue(entity)));
            return $"UPDATE {Table} SET {string.Join(", ", sets)} WHERE {KeyMatch(entity)}";
        });
    }
}

/// <summary>
///     删除：按主键、条件或实体列表
/// </summary>
public class SugarDeleteable<T>(SqlSugarClient db, List<T>? entities) : SugarBuilder<T>(db) where T : class
{
    public SugarDeleteable<T> In(object id)
    {
        Conditions.Add(Match(Key!, id));
        return this;
    }

    public SugarDeleteable<T> Where(Expression<Func<T, bool>> expression)
    {
        Conditions.Add(Sql(expression));
        return this;
    }

    public int ExecuteCommand() => entities == null
        ? Execute($"DELETE FROM {Table}{WhereSql}")
        : ExecuteEach(entities, entity => $"DELETE FROM {Table} WHERE {KeyMatch(entity)}");
}
