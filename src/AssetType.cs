/// <summary>
/// 资源类型
/// </summary>
public enum AssetType
{
    /// <summary>
    /// Only one value exists, so every asset currently falls under free.
    /// </summary>
    free = 0,
}
