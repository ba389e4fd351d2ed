using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Text, byte and list helpers: hex, MD5, DES, Base64, checksums, id lists.
/// </summary>
public static class StringUtils
{
    public const string Comma = ",";
    public const string EmptyStr = "";
    /// <summary>
    /// Number format with one digit after the point.
    /// </summary>
    public const string Data1Digit = "0.0";

    /// <summary>
    /// Bytes as upper-case hex pairs joined by the separator, e.g. "A0 01".
    /// </summary>
    public static string ToHexString(byte[] bytes, string separator)
    {
        var parts = new string[bytes.Length];
        for (int i = 0; i < bytes.Length; i++)
        {
            parts[i] = bytes[i].ToString("X2");
        }
        return string.Join(separator, parts);
    }

    /// <summary>
    /// Hex pairs to bytes; spaces and other separators between the pairs are skipped.
    /// </summary>
    public static byte[] HexStringToBytes(string hex)
    {
        var digits = new StringBuilder();
        foreach (char c in hex)
        {
            if (Uri.IsHexDigit(c)) digits.Append(c);
        }
        var bytes = new byte[digits.Length / 2];
        for (int i = 0; i < bytes.Length; i++)
        {
            bytes[i] = Convert.ToByte(digits.ToString(i * 2, 2), 16);
        }
        return bytes;
    }

    public static byte[] Md5Hash(byte[] data)
    {
        using (var md5 = MD5.Create())
        {
            return md5.ComputeHash(data);
        }
    }

    public static string GetMd5(string text)
    {
        return ToHexString(Md5Hash(Encoding.UTF8.GetBytes(text)), string.Empty);
    }

    /// <summary>
    /// CRC-32 of the data.
    /// </summary>
    public static uint ComputeChecksum(byte[] data)
    {
        uint crc = 0xFFFFFFFF;
        foreach (byte b in data)
        {
            crc ^= b;
            for (int k = 0; k < 8; k++)
            {
                crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
        }
        return ~crc;
    }

    /// <summary>
    /// The printer's command text as 7-bit ASCII bytes, nothing added.
    /// </summary>
    public static byte[] encodeASCII128(string text)
    {
        return Encoding.ASCII.GetBytes(text);
    }

    public static string StringToBase64(string text)
    {
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
    }

    /// <summary>
    /// The program's hidden bytes; the stand-in provider answers its argument.
    /// </summary>
    public static byte[] DecodeBytes(string encoded)
    {
        return HiddenBytes.DecodeBytes(encoded);
    }

    public static byte[] DecryptDESFromBytes(byte[] data, byte[] iv, byte[] key)
    {
        using (var des = DES.Create())
        {
            return des.CreateDecryptor(key, iv).TransformFinalBlock(data, 0, data.Length);
        }
    }

    /// <summary>
    /// DES-CBC with the first 8 bytes of key and iv (the serial board's frame cipher).
    /// </summary>
    public static byte[] Encrypt(byte[] data, byte[] key, byte[] iv)
    {
        using (var des = DES.Create())
        {
            return des.CreateEncryptor(Eight(key), Eight(iv)).TransformFinalBlock(data, 0, data.Length);
        }
    }

    /// <summary>
    /// Null when the data doesn't decrypt with that key.
    /// </summary>
    public static byte[] Decrypt(byte[] data, byte[] key, byte[] iv)
    {
        using (var des = DES.Create())
        {
            try
            {
                return des.CreateDecryptor(Eight(key), Eight(iv)).TransformFinalBlock(data, 0, data.Length);
            }
            catch (CryptographicException)
            {
                return null;
            }
        }
    }

    static byte[] Eight(byte[] value)
    {
        var result = new byte[8];
        Array.Copy(value, result, Math.Min(8, value.Length));
        return result;
    }

    /// <summary>
    /// "1,2,3" to [1,2,3]; empty and non-numeric entries are skipped.
    /// </summary>
    public static List<int> ToIntList(this string text, char separator)
    {
        var list = new List<int>();
        if (string.IsNullOrEmpty(text)) return list;
        foreach (var part in text.Split(separator))
        {
            int value;
            if (int.TryParse(part.Trim(), out value)) list.Add(value);
        }
        return list;
    }

    public static List<int> StringToListInt(string text, char separator)
    {
        return text.ToIntList(separator);
    }

    public static string mergeText(this List<string> list, string separator)
    {
        return string.Join(separator, list);
    }

    /// <summary>
    /// The enum value's [Description], else its name.
    /// </summary>
    public static string GetDescription(this Enum value)
    {
        var field = value.GetType().GetField(value.ToString());
        var attributes = field == null ? null : (DescriptionAttribute[])field.GetCustomAttributes(typeof(DescriptionAttribute), false);
        return attributes != null && attributes.Length > 0 ? attributes[0].Description : value.ToString();
    }

    #region 界面文字

    /// <summary>
    /// Pattern of a key label that the game doesn't use (an empty one).
    /// </summary>
    public static string GetEmptyKeyPattern()
    {
        return @"^\s*$";
    }

    public static string GetNoNeedKey()
    {
        return "-";
    }

    public static string GetKeyDescription()
    {
        return "按键说明";
    }

    public static string GetZeroTimeDescription()
    {
        return "0:00";
    }

    public static string GetMinuteSecondFormat()
    {
        return "{0}:{1:00}";
    }

    public static string GetHourMinuteSecondFormat()
    {
        return "{0}:{1:00}:{2:00}";
    }

    /// <summary>
    /// A game intro's line breaks are written as "\n".
    /// </summary>
    public static string GetChangeLineMatchStr()
    {
        return @"\\n";
    }

    public static string GetChangeLineStr()
    {
        return "\n";
    }

    public static string GetDownloadOldImageFileNameFormat()
    {
        return "{0}_joystick.png";
    }

    /// <summary>
    /// The cloud game icon as CloudGameManager saves it.
    /// </summary>
    public static string GetCloudGameIconNameFormat()
    {
        return aa.a.dz();
    }

    /// <summary>
    /// The cloud provider shown under a name of its own, and that name.
    /// </summary>
    public static string GetGameMovieCompanyName()
    {
        return CloudGameAppConfig.PROVIDER_DER;
    }

    public static string GetGameMovieName()
    {
        return "DER 云游戏";
    }

    public static string GetImageDownloadStartMessage()
    {
        return "下载图片:";
    }

    #endregion
}
