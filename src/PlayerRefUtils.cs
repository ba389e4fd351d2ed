/*
 * Typed accessors over Unity PlayerPrefs for audio, vibration, licence, update, shutdown time,
 * game-id lists, coin values and device settings, each reading or writing one key from
 * PlayerRefType. Booleans are kept as ints, with conventions that differ per key, and several
 * getters fill in a default by writing it when the key is missing. Integer lists are stored as
 * comma-joined text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PlayerRefUtils
{
    /// <summary>
    /// Upper bound applied by both volume setters; it can be changed at runtime.
    /// </summary>
    public static float VOLUMN_MULTIPLE = 1.0f;
    #region 音乐音效震动
    public static bool getBackgroundMusicIsOpen()
    {
        // Only a stored 1 counts as on. A missing key reads as 0, so music starts off, and the
        // setter writes 2 for off.
        if (PlayerPrefs.GetInt(PlayerRefType.MUSIC) == 1)
        {
            return true;
        }
        return false;
    }

    public static void setBackgroundMusicIsOpen(bool value)
    {
        int target = value ? 1 : 2;
        PlayerPrefs.SetInt(PlayerRefType.MUSIC, target);
    }

    public static float backgroundMusicVolumn
    {
        get
        {
            // The first read stores and returns full volume 1, so later reads find the key.
            if (!PlayerPrefs.HasKey(PlayerRefType.MUSIC_VOLUMN))
            {
                PlayerPrefs.SetFloat(PlayerRefType.MUSIC_VOLUMN, 1f);
                return 1f;
            }
            return PlayerPrefs.GetFloat(PlayerRefType.MUSIC_VOLUMN);
        }

        set
        {
            // Only the upper limit is enforced: with VOLUMN_MULTIPLE at 1, setting 1.5 stores 1,
            // while -0.2 is stored as is.
            PlayerPrefs.SetFloat(PlayerRefType.MUSIC_VOLUMN, Mathf.Min(value, VOLUMN_MULTIPLE));
        }
    }
    public static float effectSoundVolumn
    {
        get
        {
            if (!PlayerPrefs.HasKey(PlayerRefType.SOUND_VOLUMN))
            {
                PlayerPrefs.SetFloat(PlayerRefType.SOUND_VOLUMN, 1f);
                return 1f;
            }
            return PlayerPrefs.GetFloat(PlayerRefType.SOUND_VOLUMN);
        }

        set
        {
            PlayerPrefs.SetFloat(PlayerRefType.SOUND_VOLUMN, Mathf.Min(value, VOLUMN_MULTIPLE));
        }
    }

    public static bool effectSoundIsOpen
    {
        get
        {
            // This key uses the opposite convention: a stored 1 means off and the setter writes 2
            // for on, so a missing key (0) reads as on.
            if (PlayerPrefs.GetInt(PlayerRefType.SOUND) == 1)
            {
                return false;
            }
            return true;
        }
        set
        {
            int target = value ? 2 : 1;
            PlayerPrefs.SetInt(PlayerRefType.SOUND, target);
        }
    }


    public static string getAccount()
    {
        // An unset account reads as an empty string.
        return PlayerPrefs.GetString(PlayerRefType.ACOUNT);
    }
    public static void setAccount(string account)
    {
        PlayerPrefs.SetString(PlayerRefType.ACOUNT, account);
    }

    public static int getMode()
    {
        // There is no default; an unset mode reads as 0.
        return PlayerPrefs.GetInt(PlayerRefType.GAMEMODE);
    }
    public static void setMode(int mode)
    {
        PlayerPrefs.SetInt(PlayerRefType.GAMEMODE, mode);
    }

    public static bool getVibratorIsOpen()
    {
        // Any stored value up to 1 means on, including a missing key read as 0; only the 2 written
        // by the setter means off.
        if (PlayerPrefs.GetInt(PlayerRefType.VIBRATOR) <= 1)
        {
            return true;
        }
        return false;
    }

    public static void setVibratorIsOpen(bool value)
    {
        int target = value ? 1 : 2;
        PlayerPrefs.SetInt(PlayerRefType.VIBRATOR, target);
    }

    public static string getLisenceKey()
    {
        return PlayerPrefs.GetString(PlayerRefType.LICENSE_KEY);
    }

    public static void setLisenceKey(string value)
    {
        PlayerPrefs.SetString(PlayerRefType.LICENSE_KEY, value);
    }

    public static int temp
    {
        get
        {
            // Unlike the other flags, there is no default or conversion here; an unset key reads
            // 0.
            return PlayerPrefs.GetInt(PlayerRefType.LICENSE_ACTIVE);
        }
        set
        {
            PlayerPrefs.SetInt(PlayerRefType.LICENSE_ACTIVE, value);
        }
    }

    public static List<string> invalidIds()
    {
        // Split keeps empty entries, so an unset key yields a list holding one empty string.
        return new List<string>(PlayerPrefs.GetString(PlayerRefType.INVALID_IDS).Split(',', StringSplitOptions.None));
    }

    public static void invalidIds(List<string> value)
    {
        PlayerPrefs.SetString(PlayerRefType.INVALID_IDS, value.mergeText(","));
    }

    public static bool getAutoCheckUpdate()
    {
        // Same convention as the vibrator flag: a missing key or 1 is on, and 2 is off.
        if (PlayerPrefs.GetInt(PlayerRefType.AUTO_CHECK_UPDATE) <= 1)
        {
            return true;
        }
        return false;
    }

    public static void setAutoCheckUpdate(bool value)
    {
        int target = value ? 1 : 2;
        PlayerPrefs.SetInt(PlayerRefType.AUTO_CHECK_UPDATE, target);
    }

    public static int reportVersion
    {
        get
        {
            // A missing key is stored as 0 on first read.
            if (!PlayerPrefs.HasKey(PlayerRefType.REPORT_VERSION))
            {
                PlayerPrefs.SetInt(PlayerRefType.REPORT_VERSION, 0);
                return 0;
            }
            return PlayerPrefs.GetInt(PlayerRefType.REPORT_VERSION);
        }
        set
        {
            PlayerPrefs.SetInt(PlayerRefType.REPORT_VERSION, value);
        }
    }

    /// <summary>
    /// 获取关机时间
    /// </summary>
    /// <param name="hour"></param>
    /// <param name="min"></param>
    public static bool tryGetShutDownTimeHourAndMin(out int hour, out int min)
    {
        hour = 0;
        min = 0;
        // Expects "hour:minute" as written by saveShutDownTimeHourAndMin. No range check is
        // applied, so "25:70" parses as 25 and 70.
        var timeStr = PlayerPrefs.GetString(PlayerRefType.SHUTDOWN_TIME);
        if (string.IsNullOrEmpty(timeStr))
        {
            return false;
        }
        var parts = timeStr.Split(':', StringSplitOptions.None);
        if (parts.Length != 2)
        {
            return false;
        }
        if (!int.TryParse(parts[0], out hour))
        {
            return false;
        }
        // When the minute part fails, false is returned even though hour already holds its parsed
        // value, so callers should rely on the return value only.
        if (!int.TryParse(parts[1], out min))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// 保存关机时间
    /// </summary>
    /// <param name="hour"></param>
    /// <param name="min"></param>
    /// <returns></returns>
    public static void saveShutDownTimeHourAndMin(int hour, int min)
    {
        // Numbers are written without padding; for example, 7 and 5 become "7:5", which the reader
        // still parses.
        PlayerPrefs.SetString(PlayerRefType.SHUTDOWN_TIME, string.Format("{0}:{1}", hour, min));
    }

    public static List<int> hideGamelds()
    {
        return PlayerPrefs.GetString(PlayerRefType.HIDE_IDS).ToIntList(',');
    }

    public static void hideGameIds<T>(IEnumerable<T> value)
    {
        // Elements are joined by their ToString with commas; for example, [3, 12] is stored as
        // "3,12".
        PlayerPrefs.SetString(PlayerRefType.HIDE_IDS, string.Join<T>(",", value));
    }

    public static List<int> downloadedGameIds()
    {
        return PlayerPrefs.GetString(PlayerRefType.DOWNLOADED_GAMES).ToIntList(',');
    }

    public static void downloadedGameIds<T>(IEnumerable<T> value)
    {
        PlayerPrefs.SetString(PlayerRefType.DOWNLOADED_GAMES, string.Join<T>(",", value));
    }

    public static string tempLisenctKey
    {
        get
        {
            // Reads and writes the DEVICE_ID key.
            return PlayerPrefs.GetString(PlayerRefType.DEVICE_ID);
        }
        set
        {
            PlayerPrefs.SetString(PlayerRefType.DEVICE_ID, value);
        }
    }

    public static string downloadingGameID
    {
        get
        {
            return PlayerPrefs.GetString(PlayerRefType.DOWNLOADING_GAME_ID);
        }
        set
        {
            PlayerPrefs.SetString(PlayerRefType.DOWNLOADING_GAME_ID, value);
        }
    }
    /// <summary>
    /// 游戏列表刷新状态
    /// </summary>
    public static int gameListDirty
    {
        get
        {
            if (!PlayerPrefs.HasKey(PlayerRefType.GAME_LIST_DIRTY))
            {
                PlayerPrefs.SetInt(PlayerRefType.GAME_LIST_DIRTY, 0);
                return 0;
            }
            // The first read of a missing key stores 0, which isDataUpdated treats as not updated.
            return PlayerPrefs.GetInt(PlayerRefType.GAME_LIST_DIRTY);
        }
        set
        {
            PlayerPrefs.SetInt(PlayerRefType.GAME_LIST_DIRTY, value);
        }
    }

    public static List<int> candyWorth()
    {
        var str = PlayerPrefs.GetString(PlayerRefType.COIN_VALUE);
        List<int> result = new List<int>();
        if (!string.IsNullOrEmpty(str))
        {
            // Each part is trimmed and parsed. A failed parse leaves 0, and only positive values
            // are kept, so "5, x,-2,10" yields [5, 10].
            var parts = str.Split(',', StringSplitOptions.None);
            foreach (var part in parts)
            {
                int temp;
                int.TryParse(part.Trim(), out temp);
                if (temp > 0)
                {
                    result.Add(temp);
                }
            }
        }
        return result;
    }

    public static void candyWorth<T>(IEnumerable<T> value)
    {
        PlayerPrefs.SetString(PlayerRefType.COIN_VALUE, string.Join<T>(",", value));
    }

    public static void addCandyWorth(int value)
    {
        List<int> result = candyWorth();
        // Adds only values not already present, and rewrites the key only when the list changed.
        if (!result.Contains(value))
        {
            result.Add(value);
            candyWorth(result);
        }
    }

    public static void removeCandyWorth(int value)
    {
        List<int> result = candyWorth();
        if (result.Contains(value))
        {
            // List.Remove drops only the first matching entry.
            result.Remove(value);
            candyWorth(result);
        }
    }

    public static bool autoShowLoopGiftFishIconEnable
    {
        get
        {
            // A missing key counts as enabled; once the key is set, only 1 is enabled.
            return !PlayerPrefs.HasKey(PlayerRefType.AUTO_LOOP_GIFT_FISH) || PlayerPrefs.GetInt(PlayerRefType.AUTO_LOOP_GIFT_FISH) == 1;
        }
        set
        {
            PlayerPrefs.SetInt(PlayerRefType.AUTO_LOOP_GIFT_FISH, value ? 1 : 0);
        }
    }

    public static string weimaqi_player_key
    {
        get
        {
            return PlayerPrefs.GetString(PlayerRefType.WEIMAQI_PLAYER_KEY);
        }
        set
        {
            PlayerPrefs.SetString(PlayerRefType.WEIMAQI_PLAYER_KEY, value);
        }
    }

    /// <summary>
    /// 获取广告请求时间，格式与关机时间相同
    /// </summary>
    public static bool TryGetEnableRequestADTime(out int hour, out int min)
    {
        hour = 0;
        min = 0;
        // Uses the same "hour:minute" format as the shutdown time. An unset key splits into one
        // empty part and returns false, and the && chain stops at the first failed parse.
        var parts = PlayerPrefs.GetString(PlayerRefType.REQUEST_AD_TIME).Split(':');
        return parts.Length == 2 && int.TryParse(parts[0], out hour) && int.TryParse(parts[1], out min);
    }

    public static void EnableRequestADTime(int hour, int min)
    {
        PlayerPrefs.SetString(PlayerRefType.REQUEST_AD_TIME, string.Format("{0}:{1}", hour, min));
    }

    public static List<int> GetLastUserContributeIds()
    {
        return PlayerPrefs.GetString(PlayerRefType.LAST_USER_CONTRIBUTE_IDS).ToIntList(',');
    }

    public static void SetLastUserContributeIds(List<int> value)
    {
        // string.Join writes an empty string for an empty list.
        PlayerPrefs.SetString(PlayerRefType.LAST_USER_CONTRIBUTE_IDS, string.Join(",", value));
    }

    /// <summary>
    /// 待删除的游戏id，与invalidIds同一存储
    /// </summary>
    public static List<int> GetGameIdsToDelete()
    {
        // Shares the INVALID_IDS key with invalidIds, which reads the same text as strings.
        return PlayerPrefs.GetString(PlayerRefType.INVALID_IDS).ToIntList(',');
    }

    public static void SetGameIdsToDelete(List<int> value)
    {
        PlayerPrefs.SetString(PlayerRefType.INVALID_IDS, string.Join(",", value));
    }

    /// <summary>
    /// 游戏数据有变化(gameListDirty)
    /// </summary>
    public static bool isDataUpdated
    {
        // Any nonzero dirty value counts as updated; setting writes 1 or 0.
        get { return gameListDirty != 0; }
        set { gameListDirty = value ? 1 : 0; }
    }

    /// <summary>
    /// 上次选中、先下载的游戏id(downloadingGameID)
    /// </summary>
    public static int LastSelectGameId
    {
        get
        {
            int id;
            // Falls back to 0 when the stored id text is empty or not an integer.
            return int.TryParse(downloadingGameID, out id) ? id : 0;
        }
        set
        {
            // Stored as decimal text under the downloading-game key; for example, 42 becomes "42".
            downloadingGameID = value.ToString();
        }
    }

    public static void AddDownloadedGameId(int id)
    {
        var ids = downloadedGameIds();
        if (!ids.Contains(id)) ids.Add(id);
        // The list is written back even when the id was already present.
        downloadedGameIds(ids);
    }

    public static bool NeedSendGameIdList
    {
        // Defaults to true until the list has been sent once.
        get { return !PlayerPrefs.HasKey(PlayerRefType.NEED_SEND_GAME_ID_LIST) || PlayerPrefs.GetInt(PlayerRefType.NEED_SEND_GAME_ID_LIST) == 1; }
        // Writes 1 or 0; any value other than 1 that is read back means false.
        set { PlayerPrefs.SetInt(PlayerRefType.NEED_SEND_GAME_ID_LIST, value ? 1 : 0); }
    }

    /// <summary>
    /// The first network card's address, kept once read.
    /// </summary>
    public static string MacAddressLocal
    {
        get
        {
            if (!PlayerPrefs.HasKey(PlayerRefType.MAC_ADDRESS))
            {
                // Takes the first non-loopback interface in the order the system reports them.
                // When there is none, an empty string is stored and kept, since the key then
                // exists.
                var nic = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
                    .FirstOrDefault(n => n.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback);
                // PhysicalAddress.ToString gives the hex bytes with no separators.
                PlayerPrefs.SetString(PlayerRefType.MAC_ADDRESS, nic == null ? string.Empty : nic.GetPhysicalAddress().ToString());
            }
            return PlayerPrefs.GetString(PlayerRefType.MAC_ADDRESS);
        }
    }

    public static string UploadedVersion
    {
        get { return PlayerPrefs.GetString(PlayerRefType.UPLOADED_VERSION); }
        set { PlayerPrefs.SetString(PlayerRefType.UPLOADED_VERSION, value); }
    }

    #endregion 音乐音效震动
}
