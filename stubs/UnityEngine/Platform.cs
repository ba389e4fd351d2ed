// Stand-in for Unity's platform services (the Android bridge, SystemInfo, SleepTimeout, JsonUtility and
// the serialization attributes): not Unity. There is no Android here: the Java bridge fails as it does
// off a device; SystemInfo describes this machine; JsonUtility writes and reads JSON by Unity's rules.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    // ---------------- Android ----------------
    public class AndroidJavaObject : IDisposable
    {
        internal static Exception NoAndroid(string who) { return new Exception(who + ": no Android on this machine"); }
        internal AndroidJavaObject() { }
        public AndroidJavaObject(string className, params object[] args) { throw NoAndroid("AndroidJavaObject"); }

        public void Call(string methodName, params object[] args) { throw NoAndroid(GetType().Name); }
        public ReturnType Call<ReturnType>(string methodName, params object[] args) { throw NoAndroid(GetType().Name); }
        public void CallStatic(string methodName, params object[] args) { throw NoAndroid(GetType().Name); }
        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) { throw NoAndroid(GetType().Name); }
        public FieldType Get<FieldType>(string fieldName) { throw NoAndroid(GetType().Name); }
        public void Set<FieldType>(string fieldName, FieldType val) { throw NoAndroid(GetType().Name); }
        public FieldType GetStatic<FieldType>(string fieldName) { throw NoAndroid(GetType().Name); }
        /// <summary>
        /// Nothing is held here, so this does nothing; Unity's Dispose releases the Java object
        /// reference.
        /// </summary>
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) { throw NoAndroid("AndroidJavaClass"); }
    }

    /// <summary>Only named by the program (a using alias): none of its members is called.</summary>
    public static class AndroidJNIHelper { }

    // ---------------- this machine ----------------
    public enum DeviceType { Unknown = 0, Handheld = 1, Console = 2, Desktop = 3 }

    public static class SystemInfo
    {
        /// <summary>40 hex digits, the SHA-1 of the machine name: stable on one machine.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                using var sha = SHA1.Create();
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName)).Select(b => b.ToString("x2")));
            }
        }
        public static string deviceName { get { return Environment.MachineName; } }
        /// <summary>
        /// This is fixed at Desktop whatever the machine; Unity reports the actual kind of device,
        /// such as Handheld on a phone.
        /// </summary>
        public static DeviceType deviceType { get { return DeviceType.Desktop; } }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    // ---------------- serialization ----------------
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }

    /// <summary>
    /// Unity's rules: public fields and [SerializeField] ones (not static, readonly or [NonSerialized]) of
    /// [Serializable] types, in declaration order; no properties, dictionaries or `object`; a null string
    /// is written "" and a null nested object as a default one; floats always carry a fraction ("1.0").
    /// </summary>
    public static class JsonUtility
    {
        public static string ToJson(object obj) { return ToJson(obj, false); }
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var sb = new StringBuilder();
            var t = obj.GetType();
            if (t.IsPrimitive || obj is string || t.IsArray || obj is IList) return "{}";
            WriteObject(sb, obj, t, prettyPrint, 0);
            return sb.ToString();
        }

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            return Read(Parse(json), type, null);
        }

        static JToken Parse(string json)
        {
            try
            {
                var tok = JToken.Parse(json);
                if (!(tok is JObject)) throw new ArgumentException("JSON must represent an object type.");
                return tok;
            }
            catch (Newtonsoft.Json.JsonReaderException) { throw new ArgumentException("JSON parse error: Invalid value."); }
        }

        static IEnumerable<FieldInfo> Fields(Type t)
        {
            var chain = new List<Type>();
            for (var x = t; x != null && x != typeof(object) && x != typeof(ValueType) && x != typeof(Object) && x != typeof(Component)
                && x != typeof(Behaviour) && x != typeof(MonoBehaviour); x = x.BaseType) chain.Insert(0, x);
            foreach (var x in chain)
                foreach (var f in x.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || (f.Attributes & FieldAttributes.NotSerialized) != 0 || f.Name.Contains("k__BackingField") && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (Supported(f.FieldType, true)) yield return f;
                }
        }

        static bool Supported(Type t, bool allowList)
        {
            if (t.IsPrimitive || t == typeof(string) || t.IsEnum || t == typeof(decimal)) return t != typeof(IntPtr) && t != typeof(UIntPtr);
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return allowList && t.GetArrayRank() == 1 && Supported(t.GetElementType(), false);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return allowList && Supported(t.GetGenericArguments()[0], false);
            if (t.Namespace == "UnityEngine" && t.IsValueType) return true;
            if (t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t) || t == typeof(object)) return false;
            return t.GetCustomAttribute<SerializableAttribute>() != null && (t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null);
        }

        static void Newline(StringBuilder sb, bool pretty, int depth) { if (pretty) sb.Append('\n').Append(' ', depth * 4); }

        static void WriteObject(StringBuilder sb, object obj, Type t, bool pretty, int depth)
        {
            IEnumerable<(string, Type, object)> values;
            if (t == typeof(Rect))
            {
                var r = (Rect)obj;
                values = new[] { ("x", typeof(float), (object)r.x), ("y", typeof(float), r.y), ("width", typeof(float), r.width), ("height", typeof(float), r.height) };
            }
            else values = Fields(t).Select(f => (f.Name, f.FieldType, f.GetValue(obj))).ToArray();
            sb.Append('{');
            bool first = true;
            foreach (var (name, type, value) in values)
            {
                if (!first) sb.Append(',');
                first = false;
                Newline(sb, pretty, depth + 1);
                sb.Append('"').Append(Escape(name)).Append(pretty ? "\": " : "\":");
                WriteValue(sb, value, type, pretty, depth + 1);
            }
            if (!first) Newline(sb, pretty, depth);
            sb.Append('}');
        }

        static void WriteValue(StringBuilder sb, object value, Type t, bool pretty, int depth)
        {
            if (t == typeof(string)) { sb.Append('"').Append(Escape((string)value ?? "")).Append('"'); return; }
            if (t == typeof(bool)) { sb.Append((bool)value ? "true" : "false"); return; }
            if (t == typeof(float)) { sb.Append(Number((float)value)); return; }
            if (t == typeof(double)) { sb.Append(Number((double)value)); return; }
            if (t.IsEnum) { sb.Append(Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture)); return; }
            if (t == typeof(char)) { sb.Append(((int)(char)value).ToString(CultureInfo.InvariantCulture)); return; }
            if (t.IsPrimitive || t == typeof(decimal)) { sb.Append(Convert.ToString(value, CultureInfo.InvariantCulture)); return; }
            if (typeof(Object).IsAssignableFrom(t))
            {
                var o = value as Object;
                sb.Append(pretty ? "{\n" : "{").Append(pretty ? new string(' ', (depth + 1) * 4) : "").Append(pretty ? "\"instanceID\": " : "\"instanceID\":")
                  .Append(o ? o.GetInstanceID() : 0);
                if (pretty) sb.Append('\n').Append(' ', depth * 4);
                sb.Append('}');
                return;
            }
            if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
            {
                var element = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                sb.Append('[');
                bool first = true;
                if (value != null)
                    foreach (var item in (IEnumerable)value)
                    {
                        if (!first) sb.Append(',');
                        first = false;
                        Newline(sb, pretty, depth + 1);
                        WriteValue(sb, item, element, pretty, depth + 1);
                    }
                if (!first) Newline(sb, pretty, depth);
                sb.Append(']');
                return;
            }
            if (depth > 10) { sb.Append("{}"); return; }
            WriteObject(sb, value ?? Activator.CreateInstance(t, true), t, pretty, depth);
        }

        static string Number(double v)
        {
            var s = v.ToString("R", CultureInfo.InvariantCulture);
            return s.IndexOf('.') >= 0 || s.IndexOf('E') >= 0 || s.Contains("N") || s.Contains("Infinity") ? s : s + ".0";
        }
        static string Number(float v)
        {
            var s = v.ToString("R", CultureInfo.InvariantCulture);
            return s.IndexOf('.') >= 0 || s.IndexOf('E') >= 0 || s.Contains("N") || s.Contains("Infinity") ? s : s + ".0";
        }

        static string Escape(string s)
        {
            var sb = new StringBuilder(s.Length);
            foreach (var c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("X4")); else sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }

        static object Read(JToken tok, Type t, object existing)
        {
            if (t == typeof(string)) return tok.Type == JTokenType.Null ? "" : tok.Type == JTokenType.String ? (string)tok : tok.ToString(Newtonsoft.Json.Formatting.None);
            if (t.IsPrimitive || t.IsEnum || t == typeof(decimal))
            {
                try { return t.IsEnum ? Enum.ToObject(t, tok.ToObject<long>()) : tok.ToObject(t); }
                catch { return existing ?? Activator.CreateInstance(t); }
            }
            if (typeof(Object).IsAssignableFrom(t)) return existing;
            if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
            {
                var element = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                var items = tok is JArray arr ? arr.Select(x => Read(x, element, null)).ToList() : new List<object>();
                if (t.IsArray)
                {
                    var a = Array.CreateInstance(element, items.Count);
                    for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i);
                    return a;
                }
                var list = (IList)Activator.CreateInstance(t);
                foreach (var x in items) list.Add(x);
                return list;
            }
            var target = existing ?? Activator.CreateInstance(t, true);
            if (t == typeof(Rect) && tok is JObject ro)
                return new Rect((float?)ro["x"] ?? 0, (float?)ro["y"] ?? 0, (float?)ro["width"] ?? 0, (float?)ro["height"] ?? 0);
            if (tok is JObject o) Populate(o, target);
            return target;
        }

        static void Populate(JObject o, object target)
        {
            foreach (var f in Fields(target.GetType()))
            {
                var tok = o[f.Name];
                if (tok == null) continue;
                f.SetValue(target, Read(tok, f.FieldType, f.GetValue(target)));
            }
        }
    }
}
