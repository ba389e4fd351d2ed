/*
 * Maps integer error codes to message text through a static dictionary that LoadErrorCodeMaps
 * fills from ErrorCodeType.ErrorDict. GetErrorCode falls back to Language.Unknown() when the code
 * is missing, and ShowAgreementErrorCode compares against that fallback to detect unknown codes.
 */
using System.Collections.Generic;

/// <summary>
/// 错误码工具类
/// </summary>
public class ErrorCodeUtil
{
    // 该字段存放的是字典，键是errorMsgCode，值是具体的文字信息
    private static Dictionary<int, string> errorCodeMap;

    /// <summary>
    /// 显示契约错误码
    /// </summary>
    public static void ShowAgreementErrorCode(int code, int msgCode)
    {
        // 如果错误码信息体是未知错误，拼接出包含错误码的信息
        if (GetErrorCode(msgCode) == Language.Unknown())
        {
            string errorMsg = Language.UnknownErrorPrefix() + GetErrorCode(msgCode) + Language.InsteadOf() + msgCode + Language.TheErrorCodeIs() + code;
        }
    }

    /// <summary>
    /// 加载错误信息到字典中
    /// </summary>
    public static void LoadErrorCodeMaps()
    {
        // Replaces the whole map, so calling this again reloads it.
        errorCodeMap = ErrorCodeType.ErrorDict();
    }

    /// <summary>
    /// 根据错误码，获取错误详细信息
    /// </summary>
    public static string GetErrorCode(int errorcode)
    {
        if (errorCodeMap != null && errorCodeMap.TryGetValue(errorcode, out string name))
        {
            return name;
        }
        else
        {
            // 如果字典未加载或未找到该错误码，返回未知错误
            return Language.Unknown();
        }
    }
}
