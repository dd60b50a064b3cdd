namespace SolleRa.Config;

/// <summary>
///     配置基类
/// </summary>
public abstract class ConfigBase
{
    /// <summary>
    ///     验证配置
    /// </summary>
    public abstract ConfigValidationResult Validate();
}
