/*
 * Converts between DateTime values and Unix epoch counts in seconds or milliseconds, all measured
 * from a 1970 UTC tick value that is computed once and cached. Local and unspecified-kind dates
 * are turned to UTC before subtraction, while second counts are turned back into local time for
 * display.
 */
using System;

public class DateUtil
{
    static long ticks_1970;

    /// <summary>
    /// 1970年的时间戳
    /// </summary>
    public static long TICKS_1970
    {
        get
        {
            if (ticks_1970 == 0)
            {
                ticks_1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).Ticks;
            }
            return ticks_1970;
        }
    }

    /// <summary>
    /// 服务器时间，UTC
    /// </summary>  
    public static DateTime unix2Date(uint unix)
    {
        // unix is widened to long before it is multiplied by ticks per second, so large second
        // counts do not wrap.
        var time = new DateTime(TICKS_1970 + unix * TimeSpan.TicksPerSecond, DateTimeKind.Utc);
        time = time.ToLocalTime();
        return time;
    }

    /// <summary>
    /// 本地化时间字符化显示
    /// </summary>    
    public static string unix2LocalizedString(uint unix, string formatter = "yyyy-MM-dd HH:mm")
    {
        return unix2Date(unix).ToString(formatter);
    }

    /// <summary>
    /// 服务器时间，UTC
    /// </summary>  
    public static uint date2Unix(DateTime date) 
    {
        if (date.Kind == DateTimeKind.Utc)
        {
            // Ticks are 100 ns each, so scaling by 1e-7 gives seconds, and the cast truncates;
            // 10.9 s after the epoch becomes 10.
            return (uint)((date.Ticks - TICKS_1970) * 0.0000001);
        }
        else 
        {
            return (uint)((date.ToUniversalTime().Ticks - TICKS_1970) * 0.0000001);
        }
    }

    /// <summary>
    /// 服务器时间，UTC
    /// </summary> 
    public static long date2Millseconds(DateTime date)
    {
        if (date.Kind == DateTimeKind.Utc)
        {
            // Scaling by 1e-4 turns 100 ns ticks into milliseconds; for example, 25,000 ticks give
            // 2.5, which truncates to 2 ms.
            return (long)((date.Ticks - TICKS_1970) * 0.0001);
        }
        else
        {
            return (long)((date.ToUniversalTime().Ticks - TICKS_1970) * 0.0001);
        }
    }

    /// <summary>
    /// 时间戳(秒)，服务器请求用
    /// </summary>
    public static long ConvertDateTimeToInt(DateTime date)
    {
        return date2Unix(date);
    }

    /// <summary>
    /// 时间戳(毫秒)
    /// </summary>
    public static long GetTimeStamp(DateTime date)
    {
        return date2Millseconds(date);
    }
}
