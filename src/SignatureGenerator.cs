/*
 * Builds an MD5 signature from string parameters and a secret. Non-empty values are kept, their
 * keys are sorted, and each key is joined to its trimmed value. The secret is then added before
 * and after, and the hash is written out byte by byte.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

public class SignatureGenerator
{
    /// <summary>
    ///  Generate sign from the non-empty parameters sorted by key, return a md5
    ///  @param paramMap
    ///  @param secret
    ///  @return
    /// </summary>
    public static string GetSign2(Dictionary<string, string> dictionary, string secret)
    {
        var param1List = new List<string>();

        foreach (var pair in dictionary)
        {
            if (!string.IsNullOrEmpty(pair.Value))
            {
                param1List.Add(pair.Key);
            }
        }

        // List.Sort uses the default culture-aware string comparison, not ordinal order.
        param1List.Sort();

        var sb = new StringBuilder();

        foreach (var key in param1List)
        {
            // Example: {b:"2", a:" 1", c:""} gives a1b2. A value made only of spaces passes the
            // filter and adds just its key.
            sb.Append(key).Append(dictionary[key].Trim());
        }

        return Sign(sb.ToString(), secret);
    }

    public static string Sign(string content, string secret)
    {
        return SignWithSecret(content, secret);
    }

    /// <summary>
    /// 签名函数
    /// </summary>
    private static string SignWithSecret(string content, string secret)
    {
        StringBuilder sb = new StringBuilder();
        sb.Append(secret).Append(content).Append(secret);
        // Trim applies to the whole string, so spaces at the outer ends of the secret are removed
        // too.
        var raw = sb.ToString().Trim();
        try
        {
            return Md5Hex(raw);
        }
        catch (Exception ex)
        {
            throw new Exception(aa.a.gc() + ex.Message, ex);
        }
    }

    public static string Md5Hex(string rawData)
    {
        using (MD5 md5 = MD5.Create())
        {
            byte[] inputBytes = Encoding.UTF8.GetBytes(rawData);
            byte[] hashBytes = md5.ComputeHash(inputBytes);
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < hashBytes.Length; i++)
            {
                sb.Append(hashBytes[i].ToString(aa.a.gd()));
            }
            return sb.ToString();
        }
    }
}
