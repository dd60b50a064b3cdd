namespace SolleRa.Config;

/// <summary>
///     配置验证结果
/// </summary>
public class ConfigValidationResult
{
    /// <summary>
    /// Errors are only ever added, so once one is recorded IsValid stays false.
    /// </summary>
    private readonly List<string> _errors = [];

    /// <summary>
    ///     是否有效（未添加任何错误）
    /// </summary>
    public bool IsValid => _errors.Count == 0;

    /// <summary>
    ///     错误信息（按添加顺序）
    /// </summary>
    public IReadOnlyList<string> Errors => _errors;

    /// <summary>
    ///     添加错误
    /// </summary>
    public void AddError(string message) => _errors.Add(message);
}
