/*
 * Loads an encrypted bundle of binary data tables from StreamingAssets, splits it into per-type
 * byte bodies, and on first request decodes each body into a List<T> by reflection, filling every
 * public field of T from the stream. Awake must run before any query: LoadAssetBytes fills
 * mAssetBytes, then LoadDeviceSettings decodes two tables and LoadGameSettings builds the filter
 * objects. GetGenericDatas caches each decoded list and, when the header names the primary-key
 * column, an index from key value to row. GetSingleData, GetMultilData and GetPrimaryData answer
 * lookups from those caches, and InitResourcesVersion clears them and runs Awake again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Reflection;
using UnityEngine;
using Newtonsoft.Json;
using Calrelor = lo;

/// <summary>
/// All state is static, so every caller shares one set of tables and caches until
/// InitResourcesVersion clears them.
/// </summary>
public sealed class LocalDataUtil
{
    /// <summary>
    /// Raw, still-encoded table bodies keyed by the name read from the bundle; GetGenericDatas
    /// looks them up by typeof(T).FullName and removes each entry once decoded, so a body is
    /// decoded at most once per load.
    /// </summary>
    private static Dictionary<string, byte[]> mAssetBytes = new Dictionary<string, byte[]>();
    /// <summary>
    /// Name of the primary-key column; a table gets an entry in mPrimaryDatas only when its header
    /// lists this name, and GetSingleData uses the index only for this field name.
    /// </summary>
    private static readonly string PrimaryKey = AA_BK.AA.sq();
    /// <summary>
    /// Decoded lists, stored as object and cast back to List&lt;T&gt; on a hit, so one typeFullName
    /// must always be read with the same T.
    /// </summary>
    private static Dictionary<string, object> mCachedDatas = new Dictionary<string, object>();
    /// <summary>
    /// Per table, a map from the boxed primary-key value to its row object; boxed keys compare by
    /// type as well as value, so an int key never matches a long one.
    /// </summary>
    private static Dictionary<string, Dictionary<object, object>> mPrimaryDatas = new Dictionary<string, Dictionary<object, object>>();
    /// <summary>
    /// Per table, the FieldInfos of T whose names appear in the header, in header order; the name
    /// lookups in GetSingleData and GetMultilData search this list.
    /// </summary>
    private static Dictionary<string, List<FieldInfo>> mFieldInfos = new Dictionary<string, List<FieldInfo>>();

    /// <summary>
    /// Order matters: the bytes must be loaded before the two tables are decoded, because
    /// GetGenericDatas returns an empty list, without caching it, when a table's bytes are missing.
    /// </summary>
    public static void Awake()
    {
        LoadAssetBytes();
        LoadDeviceSettings();
        LoadGameSettings();
    }

    /// <summary>
    /// Reads the bundle file, whose path is a format string filled with
    /// Application.streamingAssetsPath, decrypts it and splits it into named bodies. Decrypted
    /// layout, with BitConverter reading in the platform byte order: a UInt16 entry count, then per
    /// entry a UInt16 name length, the UTF-8 name, an Int32 body length and the body bytes. A later
    /// entry with the same name replaces an earlier one.
    /// </summary>
    static void LoadAssetBytes()
    {
        try
        {
            Stream stream = null;
            byte[] bytes = File.ReadAllBytes(string.Format(AA_BK.AA.sr(), Application.streamingAssetsPath));
            // The key text is right-padded with '0' to at least 16 characters; its first 8
            // characters become the IV and the next 8 the key, as ASCII bytes.
            string key = AA_BK.AA.ss().PadRight(16, '0');
            byte[] IV = Encoding.ASCII.GetBytes(key.Substring(0, 8));
            byte[] Key = Encoding.ASCII.GetBytes(key.Substring(8, 8));

            // 先解码
            byte[] plain = null;
            // A decryption failure is logged and ends the load with mAssetBytes unchanged, so
            // bodies loaded earlier stay in place.
            try
            {
                plain = StringUtils.DecryptDESFromBytes(bytes, IV, Key);
            }
            catch (Exception e)
            {
                Debug.Log(e.Message);
                return;
            }

            stream = new MemoryStream(plain);
            stream.Position = 0;
            byte[] uBytes = new byte[2];
            stream.Read(uBytes, 0, uBytes.Length);
            // The count is unsigned 16-bit, so a bundle holds at most 65535 entries.
            int count = BitConverter.ToUInt16(uBytes, 0);
            for (int i = 0; i < count; ++i)
            {
                stream.Read(uBytes, 0, uBytes.Length);
                ushort uLen = BitConverter.ToUInt16(uBytes, 0);
                byte[] nameBytes = new byte[uLen];
                stream.Read(nameBytes, 0, nameBytes.Length);
                string name = Encoding.UTF8.GetString(nameBytes);
                byte[] u32Bytes = new byte[4];
                stream.Read(u32Bytes, 0, u32Bytes.Length);
                int length = BitConverter.ToInt32(u32Bytes, 0);
                byte[] bodyBytes = new byte[length];
                stream.Read(bodyBytes, 0, bodyBytes.Length);

                mAssetBytes[name] = bodyBytes;
            }
            stream.Close();
            stream.Dispose();
        }
        catch (Exception e)
        {
            // Any other failure, such as a missing file, is logged with a formatted message;
            // entries added before the failure remain in mAssetBytes.
            Debug.Log(string.Format(AA_BK.AA.st(), e.Message));
        }

    }

    /// <summary>
    /// Looks a row up in the primary-key index. GetGenericDatas is called first only to make sure
    /// the table is decoded and the index built. The key is boxed as U, so U must be the exact type
    /// of the key field, e.g. GetGameSettingPrimary passes an int. Returns default(T) when the
    /// table is empty, has no key column or lacks the key.
    /// </summary>
    internal static T GetPrimaryData<T, U>(U key, string typeFullName)
        where T : new()
    {
        List<T> datas = GetGenericDatas<T>(typeFullName);
        if (datas == null || datas.Count == 0)
        {
            return default(T);
        }

        if (mPrimaryDatas.ContainsKey(typeFullName))
        {
            Dictionary<object, object> typeDict = mPrimaryDatas[typeFullName];
            if (typeDict.ContainsKey(key))
            {
                return (T)typeDict[key];
            }
        }

        return default(T);
    }

    /// <summary>
    /// Returns the first row whose field named fieldName equals fieldValue, or default(T) when the
    /// table is empty or its header has no such field. fieldValue must not be null, since its
    /// runtime type is read.
    /// </summary>
    internal static T GetSingleData<T>(string fieldName, object fieldValue, string typeFullName) where T : new()
    {
        // 判断第一个是不是主键,第一就索引,查找主键
        List<T> datas = GetGenericDatas<T>(typeFullName);
        if (datas == null || datas.Count == 0)
        {
            return default(T);
        }

        // mFieldInfos holds an entry for typeFullName here because a non-empty list means
        // GetGenericDatas decoded the table since the caches were last cleared.
        FieldInfo fieldInfo = mFieldInfos[typeFullName].Find((FieldInfo a) =>
        {
            return a.Name == fieldName;
        });
        if (fieldInfo == null)
        {
            return default(T);
        }

        // Boxed values compare by type, so the value is first converted to the field's type:
        // passing 5L for an int field becomes 5, which then equals the stored boxed 5; without
        // this neither the index nor the scan would match.
        if (fieldValue.GetType() != fieldInfo.FieldType)
        {
            fieldValue = Convert.ChangeType(fieldValue, fieldInfo.FieldType);
        }

        // Only the primary-key field uses the index; a key that is not found there still falls
        // through to the linear scan below.
        if (fieldName == PrimaryKey && mPrimaryDatas.ContainsKey(typeFullName))
        {
            Dictionary<object, object> data = mPrimaryDatas[typeFullName];
            if (data.ContainsKey(fieldValue))
            {
                return (T)data[fieldValue];
            }
        }

        // 如果上一步没找到
        for (int i = 0, count = datas.Count; i < count; ++i)
        {
            // Rows are scanned in table order, so when several rows share the value the earliest
            // one is returned.
            T data = datas[i];
            if (fieldInfo.GetValue(data).Equals(fieldValue))
            {
                return data;
            }
        }

        // 没找到
        return default(T);
    }

    /// <summary>
    /// Collects rows whose field equals fieldValue, in table order, stopping once limit matches are
    /// gathered; an unknown field name yields an empty list. The limit check runs only after an
    /// add, so a limit of 0 or 1 both give at most one row. It indexes mFieldInfos directly, which
    /// GetGenericDatas fills only when the table's bytes were present, and fieldValue must not be
    /// null.
    /// </summary>
    internal static List<T> GetMultilData<T>(string fieldName, object fieldValue, string typeFullName, int limit = int.MaxValue) where T : new()
    {
        List<T> datas = GetGenericDatas<T>(typeFullName);
        List<T> value = new List<T>();
        FieldInfo fieldInfo = mFieldInfos[typeFullName].Find((FieldInfo a) =>
        {
            return a.Name == fieldName;
        });
        if (fieldInfo == null)
        {
            return value;
        }
        // Same conversion as in the single lookup, so the boxed Equals compares values of like
        // type.
        if (fieldValue.GetType() != fieldInfo.FieldType)
        {
            fieldValue = Convert.ChangeType(fieldValue, fieldInfo.FieldType);
        }

        for (int i = 0, count = datas.Count; i < count; ++i)
        {
            T data = datas[i];
            if (fieldInfo.GetValue(data).Equals(fieldValue))
            {
                value.Add(data);
                if (value.Count >= limit)
                {
                    break;
                }
            }
        }

        return value;
    }

    /// <summary>
    /// Decodes and caches a table. The cache and index key on typeFullName; the raw bytes are
    /// looked up by typeof(T).FullName.
    /// </summary>
    internal static List<T> GetGenericDatas<T>(string typeFullName = null) where T : new()
    {
        // A null or empty name falls back to the type's full name, which is what LocalDataFilter
        // passes anyway.
        if (string.IsNullOrEmpty(typeFullName))
        {
            typeFullName = typeof(T).FullName;
        }

        // A cache hit returns the same list object every call, so a caller that modifies it
        // changes what later lookups see.
        if (mCachedDatas.ContainsKey(typeFullName))
        {
            return (List<T>)mCachedDatas[typeFullName];
        }

        List<T> result = new List<T>();
        var type = typeof(T);
        // Missing bytes give an empty list that is not cached, so a later call after the bytes are
        // loaded still decodes.
        if (!mAssetBytes.ContainsKey(type.FullName))
        {
            return result;
        }

        var bytes = mAssetBytes[type.FullName];
        // Removing the body means the table is decoded once per load; only InitResourcesVersion,
        // which reloads the bundle, lets it be decoded again.
        mAssetBytes.Remove(type.FullName);

        string[] fieldNames = null;
        // Body layout: a UInt16 length and that many bytes that are skipped, a UInt16 length and a
        // comma-separated UTF-8 list of field names, a UInt16 row count, then the rows.
        using (MemoryStream ms = new MemoryStream(bytes))
        {
            ms.Position = 0;
            byte[] uBytes = new byte[2];
            int len = 0;

            ms.Read(uBytes, 0, uBytes.Length);
            len = BitConverter.ToUInt16(uBytes, 0);

            ms.Seek(len, SeekOrigin.Current);

            ms.Read(uBytes, 0, uBytes.Length);
            len = BitConverter.ToUInt16(uBytes, 0);
            byte[] fieldNameBytes = new byte[len];
            ms.Read(fieldNameBytes, 0, fieldNameBytes.Length);
            fieldNames = Encoding.UTF8.GetString(fieldNameBytes).Split(',');

            // The index exists only when a header name equals PrimaryKey exactly; creating it here
            // replaces any earlier index for this table.
            var PrimaryKeyContains = fieldNames.Contains(PrimaryKey);
            Dictionary<object, object> primaryData = null;
            if (PrimaryKeyContains)
            {
                primaryData = mPrimaryDatas[typeFullName] = new Dictionary<object, object>();
            }

            // GetFields returns only public fields; validFields keeps those named in the header,
            // in header order, so a header name with no matching field is dropped and a field
            // absent from the header is left out.
            var fields = type.GetFields();
            var validFields = new List<FieldInfo>();
            mFieldInfos[typeFullName] = validFields;
            for (int i = 0, count = fieldNames.Length; i < count; ++i)
            {
                string fieldName = fieldNames[i];
                for (int j = 0; j < fields.Length; ++j)
                {
                    if (fields[j].Name == fieldName)
                    {
                        validFields.Add(fields[j]);
                        break;
                    }
                }
            }

            object value;
            ms.Read(uBytes, 0, uBytes.Length);
            int rowCount = BitConverter.ToUInt16(uBytes, 0);
            // Each row is read by walking every public field of T in GetFields order, not header
            // order, so the values in the stream must follow that field order; arrays go through
            // the array reader and everything else through the scalar reader.
            for (int i = 0; i < rowCount; ++i)
            {
                T model = new T();
                for (int j = 0, jcount = fields.Length; j < jcount; ++j)
                {
                    var field = fields[j];

                    if (field.FieldType.IsArray)
                    {
                        value = GetMultilData(ms, field.FieldType);
                    }
                    else
                    {
                        value = GetSingleData(ms, field.FieldType);
                    }

                    field.SetValue(model, value);

                    if (PrimaryKeyContains)
                    {
                        if (field.Name == PrimaryKey)
                        {
                            // A later row with the same key value replaces the earlier one in the
                            // index, while the list keeps both.
                            primaryData[value] = model;
                        }
                    }
                }

                result.Add(model);
            }
        }

        mCachedDatas[typeFullName] = result;

        return result;
    }

    /// <summary>
    /// Scratch buffers shared by every read below; each call overwrites them, so reads must not run
    /// concurrently.
    /// </summary>
    private static readonly byte[] u16Bytes = new byte[2];
    private static readonly byte[] u32Bytes = new byte[4];
    private static readonly byte[] u64Bytes = new byte[8];
    /// <summary>
    /// Type constants compared by reference to pick a decoder; each exact match has a fixed binary
    /// layout.
    /// </summary>
    private static readonly Type TYPE_STRING = typeof(string);
    private static readonly Type TYPE_BOOL = typeof(bool);
    private static readonly Type TYPE_BYTE = typeof(byte);
    private static readonly Type TYPE_USHORT = typeof(ushort);
    private static readonly Type TYPE_SHORT = typeof(short);
    private static readonly Type TYPE_INT = typeof(int);
    private static readonly Type TYPE_UINT = typeof(uint);
    private static readonly Type TYPE_LONG = typeof(long);
    private static readonly Type TYPE_ULONG = typeof(ulong);
    private static readonly Type TYPE_FLOAT = typeof(float);
    private static readonly Type TYPE_DOULBLE = typeof(double);
    private static readonly Type TYPE_STRINGS = typeof(string[]);
    private static readonly Type TYPE_BOOLS = typeof(bool[]);
    private static readonly Type TYPE_BYTES = typeof(byte[]);
    private static readonly Type TYPE_USHORTS = typeof(ushort[]);
    private static readonly Type TYPE_SHORTS = typeof(short[]);
    private static readonly Type TYPE_INTS = typeof(int[]);
    private static readonly Type TYPE_UINTS = typeof(uint[]);
    private static readonly Type TYPE_LONGS = typeof(long[]);
    private static readonly Type TYPE_ULONGS = typeof(ulong[]);
    private static readonly Type TYPE_FLOATS = typeof(float[]);
    private static readonly Type TYPE_DOUBLES = typeof(double[]);

    /// <summary>
    /// Reads one scalar of destType from the current position. Widths: bool and byte 1 byte, short
    /// and ushort 2, int, uint and float 4, long, ulong and double 8; a string is a UInt16 byte
    /// length then UTF-8 text. Any other type, such as an enum or a class, is a UInt16 length then
    /// JSON text parsed by Json.NET, where length 0 gives null.
    /// </summary>
    static object GetSingleData(MemoryStream ms, Type destType)
    {
        if (destType == TYPE_INT)
        {
            ms.Read(u32Bytes, 0, u32Bytes.Length);
            return BitConverter.ToInt32(u32Bytes, 0);
        }

        if (destType == TYPE_STRING)
        {
            ms.Read(u16Bytes, 0, u16Bytes.Length);
            int length = BitConverter.ToUInt16(u16Bytes, 0);
            byte[] bytes = new byte[length];
            ms.Read(bytes, 0, bytes.Length);
            return Encoding.UTF8.GetString(bytes);
        }

        if (destType == TYPE_UINT)
        {
            ms.Read(u32Bytes, 0, u32Bytes.Length);
            return BitConverter.ToUInt32(u32Bytes, 0);
        }

        if (destType == TYPE_BOOL)
        {
            // Any nonzero byte reads as true.
            return ms.ReadByte() > 0;
        }

        if (destType == TYPE_BYTE)
        {
            return (byte)ms.ReadByte();
        }

        if (destType == TYPE_USHORT)
        {
            ms.Read(u16Bytes, 0, u16Bytes.Length);
            return BitConverter.ToUInt16(u16Bytes, 0);
        }

        if (destType == TYPE_SHORT)
        {
            ms.Read(u16Bytes, 0, u16Bytes.Length);
            return BitConverter.ToInt16(u16Bytes, 0);
        }

        if (destType == TYPE_ULONG)
        {
            ms.Read(u64Bytes, 0, u64Bytes.Length);
            return BitConverter.ToUInt64(u64Bytes, 0);
        }

        if (destType == TYPE_LONG)
        {
            ms.Read(u64Bytes, 0, u64Bytes.Length);
            return BitConverter.ToInt64(u64Bytes, 0);
        }

        if (destType == TYPE_FLOAT)
        {
            ms.Read(u32Bytes, 0, u32Bytes.Length);
            return BitConverter.ToSingle(u32Bytes, 0);
        }

        if (destType == TYPE_DOULBLE)
        {
            ms.Read(u64Bytes, 0, u64Bytes.Length);
            return BitConverter.ToDouble(u64Bytes, 0);
        }

        ms.Read(u16Bytes, 0, u16Bytes.Length);
        var length1 = BitConverter.ToUInt16(u16Bytes, 0);
        if (length1 == 0)
        {
            return null;
        }

        var bytes1 = new byte[length1];
        ms.Read(bytes1, 0, bytes1.Length);
        string real = Encoding.UTF8.GetString(bytes1);
        // A JSON parse failure logs an error, the text and the message, and returns null; the
        // stream is already past the value, so the next field still reads from the right place.
        try
        {
            return JsonConvert.DeserializeObject(real, destType);
        }
        catch (Exception e)
        {
            Debug.LogError(AA_BK.AA.su());
            Debug.Log(real);
            Debug.Log(e.Message);
        }

        return null;
    }

    /// <summary>
    /// Reads one array value. A leading UInt16 gives the element count for numeric and bool arrays,
    /// but the byte length of the text for string arrays and JSON-encoded types, including byte[],
    /// which has no branch of its own. A count of 0 gives null, not an empty array. For example, an
    /// int[] with count 3 consumes 2 + 12 bytes.
    /// </summary>
    static object GetMultilData(MemoryStream ms, Type destType)
    {
        ms.Read(u16Bytes, 0, u16Bytes.Length);
        int length = BitConverter.ToUInt16(u16Bytes, 0);
        if (length == 0)
        {
            return null;
        }

        int i = 0;
        if (destType == TYPE_INTS)
        {
            int[] values = new int[length];
            for (; i < length; ++i)
            {
                ms.Read(u32Bytes, 0, u32Bytes.Length);
                values[i] = BitConverter.ToInt32(u32Bytes, 0);
            }

            return values;
        }

        if (destType == TYPE_UINTS)
        {
            uint[] values = new uint[length];
            for (; i < length; ++i)
            {
                ms.Read(u32Bytes, 0, u32Bytes.Length);
                values[i] = BitConverter.ToUInt32(u32Bytes, 0);
            }

            return values;
        }

        if (destType == TYPE_STRINGS)
        {
            var bytes = new byte[length];
            ms.Read(bytes, 0, bytes.Length);
            // The text is split on commas, so "a,b,c" (length 5) gives three strings and an
            // element cannot itself contain a comma.
            return Encoding.UTF8.GetString(bytes).Split(',');
        }

        if (destType == TYPE_BOOLS)
        {
            bool[] values = new bool[length];
            for (; i < length; ++i)
            {
                values[i] = ms.ReadByte() > 0;
            }

            return values;
        }

        if (destType == TYPE_SHORTS)
        {
            short[] values = new short[length];
            for (; i < length; ++i)
            {
                ms.Read(u16Bytes, 0, u16Bytes.Length);
                values[i] = BitConverter.ToInt16(u16Bytes, 0);
            }

            return values;
        }

        if (destType == TYPE_USHORTS)
        {
            ushort[] values = new ushort[length];
            for (; i < length; ++i)
            {
                ms.Read(u16Bytes, 0, u16Bytes.Length);
                values[i] = BitConverter.ToUInt16(u16Bytes, 0);
            }

            return values;
        }

        if (destType == TYPE_LONGS)
        {
            long[] values = new long[length];
            for (; i < length; ++i)
            {
                ms.Read(u64Bytes, 0, u64Bytes.Length);
                values[i] = BitConverter.ToInt64(u64Bytes, 0);
            }

            return values;
        }

        if (destType == TYPE_ULONGS)
        {
            ulong[] values = new ulong[length];
            for (; i < length; ++i)
            {
                ms.Read(u64Bytes, 0, u64Bytes.Length);
                values[i] = BitConverter.ToUInt64(u64Bytes, 0);
            }

            return values;
        }

        if (destType == TYPE_FLOATS)
        {
            float[] values = new float[length];
            for (; i < length; ++i)
            {
                ms.Read(u32Bytes, 0, u32Bytes.Length);
                values[i] = BitConverter.ToSingle(u32Bytes, 0);
            }

            return values;
        }

        if (destType == TYPE_DOUBLES)
        {
            double[] values = new double[length];
            for (; i < length; ++i)
            {
                ms.Read(u64Bytes, 0, u64Bytes.Length);
                values[i] = BitConverter.ToDouble(u64Bytes, 0);
            }

            return values;
        }

        var bytes1 = new byte[length];
        ms.Read(bytes1, 0, bytes1.Length);
        string real = Encoding.UTF8.GetString(bytes1);

        // Unlike the scalar reader, a parse failure here is logged at normal level rather than as
        // an error; the result is still null.
        try
        {
            return JsonConvert.DeserializeObject(real, destType);
        }
        catch (Exception e)
        {
            Debug.Log(AA_BK.AA.su());
            Debug.Log(real);
            Debug.Log(e.Message);
        }

        return null;

    }

    /// <summary>
    /// Decodes the resource tables again (after new games came in).
    /// </summary>
    public static void InitResourcesVersion()
    {
        // The caches must be cleared first: GetGenericDatas returns a cached list before looking
        // at mAssetBytes, so without this the reloaded bytes would never be decoded.
        mCachedDatas.Clear();
        mPrimaryDatas.Clear();
        mFieldInfos.Clear();
        Awake();
    }

    /// <summary>
    /// Decodes both settings tables up front and discards the lists; they stay in mCachedDatas, so
    /// later lookups hit the cache.
    /// </summary>
    internal static void LoadDeviceSettings()
    {
        GetDeviceSettings();
        GetGameSettings();

    }
    /// <summary>
    /// Set by LoadGameSettings on every Awake, so a reload replaces both instances.
    /// </summary>
    public static Calrelor.GameSettingFilter GameSetting { get; private set; }
    public static Calrelor.DeviceSettingFilter DeviceSetting { get; private set; }
    internal static void LoadGameSettings()
    {
        DeviceSetting = new Calrelor.DeviceSettingFilter();
        GameSetting = new Calrelor.GameSettingFilter();
    }

    /// <summary>
    /// The table name passed here is also the cache key used by the game-setting lookups below, so
    /// the getters and this list share one cache entry.
    /// </summary>
    public static List<Calrelor.GameSetting> GetGameSettings()
    {
        return GetGenericDatas<Calrelor.GameSetting>(AA_BK.AA.sv());
    }
    public static List<Calrelor.DeviceSetting> GetDeviceSettings()
    {
        return GetGenericDatas<Calrelor.DeviceSetting>(AA_BK.AA.sw());
    }

    /// <summary>
    /// field.ToString() yields the enum member's name, which must match a field name listed in the
    /// table's header for any row to be found.
    /// </summary>
    public static Calrelor.GameSetting GetGameSetting(Calrelor.GameSettingField field, object value)
    {
        return GetSingleData<Calrelor.GameSetting>(field.ToString(), value, AA_BK.AA.sv());
    }

    public static List<Calrelor.GameSetting> GetMultiGameSettings(Calrelor.GameSettingField field, object value, int limit = int.MaxValue)
    {
        return GetMultilData<Calrelor.GameSetting>(field.ToString(), value, AA_BK.AA.sv(), limit);
    }

    /// <summary>
    /// The key is boxed as int, so it matches only when the stored key field is an int.
    /// </summary>
    public static Calrelor.GameSetting GetGameSettingPrimary(int key)
    {
        return GetPrimaryData<Calrelor.GameSetting, int>(key, AA_BK.AA.sv());
    }

    public static Calrelor.DeviceSetting GetDeviceSetting(Calrelor.DeviceSettingField field, object value)
    {
        return GetSingleData<Calrelor.DeviceSetting>(field.ToString(), value, AA_BK.AA.sw());
    }

    public static List<Calrelor.DeviceSetting> GetMultiDeviceSetttings(Calrelor.DeviceSettingField field, object value, int limit = int.MaxValue)
    {
        return GetMultilData<Calrelor.DeviceSetting>(field.ToString(), value, AA_BK.AA.sw(), limit);
    }

    /// <summary>
    /// The key is boxed as string, so it matches only when the stored key field is a string.
    /// </summary>
    public static Calrelor.DeviceSetting GetDeviceSettingPrimary(string key)
    {
        return GetPrimaryData<Calrelor.DeviceSetting, string>(key, AA_BK.AA.sw());
    }
}

/// <summary>
/// Base for per-type query objects: it binds T to its full type name and forwards to LocalDataUtil,
/// so the cache key and the raw-bytes key are the same name.
/// </summary>
public abstract class LocalDataFilter<T> where T : new()
{
    protected string mTypeFullName;
    public LocalDataFilter()
    {
        mTypeFullName = typeof(T).FullName;
    }

    public List<T> GetGameSettings()
    {
        return LocalDataUtil.GetGenericDatas<T>(mTypeFullName);
    }

    /// <summary>
    /// K must be the exact type of T's primary-key field, since the index compares boxed keys.
    /// </summary>
    public T GetDeviceSettingPrimary<K>(K key)
    {
        return LocalDataUtil.GetPrimaryData<T, K>(key, mTypeFullName);
    }

}
