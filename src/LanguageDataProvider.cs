/// <summary>
/// 按id取多语言文本，取自程序的语言表
/// </summary>
public static class LanguageDataProvider
{
    /// <summary>
    /// Passes the id straight to CL.GetL and returns its answer unchanged.
    /// </summary>
    public static string GetText(int id)
    {
        return CL.GetL(id);
    }
}
