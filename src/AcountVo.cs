/*
 * Packs an account id and an optional nickname into one "uuid|nickname" string and parses it back.
 * getKey and fromKey round-trip, and an empty nickname is stored as nothing after the separator.
 */
using System;
using UnityEngine;

public class AcountVo
{
    public string uuid = null;
    public string nickname = null;  //角色名,可以为空
    private const string seperator = "_";
    public const string SEPERATOR = "|";

    public string getKey()
    {
        if (uuid == null)
        {
            return null;
        }
        return uuid + SEPERATOR + (nickname != null && nickname.Length > 0 ? nickname : "");
    }

    public bool fromKey(string key)
    {
        if (key == null || key.Length < 2)
        {
            return false;
        }
        // Splitting on the single separator character means a nickname that itself contains "|"
        // yields three parts and is rejected; for example, "id|a|b" returns false.
        var parts = key.Split(SEPERATOR.ToCharArray());
        if (parts == null || parts.Length != 2)
        {
            return false;
        }
        if (parts[0].Length > 0)
        {
            uuid = parts[0];
        }
        else
        {
            return false;
        }
        if (parts[1] != null && parts[1].Length > 0)
        {
            nickname = parts[1];
        }
        else
        {
            nickname = null;
        }
        return true;
    }
}
