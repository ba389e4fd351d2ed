/*
 * Adds a string extension that hashes the text's UTF-8 bytes with MD5 and writes each of the 16
 * hash bytes as two lower-case hex digits, 32 characters in all.
 */
using System.Security.Cryptography;
using System.Text;

public static class StringHashExtensions
{
    /// <summary>
    /// 字符串（UTF-8）的MD5，小写十六进制
    /// </summary>
    public static string GetMD5HashFromString(this string text)
    {
        using (MD5 md5 = MD5.Create())
        {
            byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                sb.Append(hash[i].ToString("x2"));
            }
            return sb.ToString();
        }
    }
}
