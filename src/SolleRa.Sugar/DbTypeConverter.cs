/*
 * Reads and writes SqlSugar's DbType in JSON as its member name. When reading, it accepts a name
 * in any letter case or a defined integer, and any other input throws JsonSerializationException.
 */
using Newtonsoft.Json;
using SqlSugar;

namespace SolleRa.Sugar;

/// <summary>
///     DbType 类型安全转换器
/// </summary>
public class DbTypeConverter : JsonConverter<DbType>
{
    /// <summary>
    ///     序列化：将 DbType 枚举转换为字符串
    /// </summary>
    public override void WriteJson(JsonWriter writer, DbType value, JsonSerializer serializer)
    {
        // Writes the name, such as SqlServer, not its number.
        writer.WriteValue(value.ToString());
    }

    /// <summary>
    ///     反序列化：将 JSON 字符串转换为 DbType 枚举
    /// </summary>
    public override DbType ReadJson(JsonReader reader, Type objectType, DbType existingValue, bool hasExistingValue,
        JsonSerializer serializer)
    {
        // 读取字符串值
        if (reader.TokenType == JsonToken.String)
        {
            var dbTypeName = reader.Value?.ToString();

            // 尝试解析字符串为枚举
            if (Enum.TryParse(typeof(DbType), dbTypeName, true, out var result))
            {
                return (DbType)result;
            }

            throw new JsonSerializationException($"无效的数据库类型名称: {dbTypeName}");
        }

        // 兼容数字值（向后兼容）
        if (reader.TokenType == JsonToken.Integer)
        {
            // Json.NET reports integers as long, so a value beyond the int range throws
            // OverflowException here.
            var intValue = Convert.ToInt32(reader.Value);
            if (Enum.IsDefined(typeof(DbType), intValue))
            {
                return (DbType)intValue;
            }

            throw new JsonSerializationException($"无效的数据库类型值: {intValue}");
        }

        // Null, boolean and any other token type end here.
        throw new JsonSerializationException($"不支持的 JSON Token: {reader.TokenType}");
    }
}
