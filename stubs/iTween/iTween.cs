// Stand-in for the project's own modified iTween (Hash keys in iTween.iTweenArgs, callbacks as
// iTweenCallBack delegates instead of message names). It is not the real iTween: only the calls the
// scripts make (MoveTo, ScaleTo, ValueTo, Stop, Hash) and the eases they name, run as a component on
// the target over the player loop.
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    /// <summary>Called with the tweened object and a value (ValueTo: the current float).</summary>
    public delegate void iTweenCallBack(GameObject target, object value);

    /// <summary>The Hash keys; plain strings, so string keys ("position", "time", …) mean the same.</summary>
    public static class iTweenArgs
    {
        public const string position = "position";
        public const string scale = "scale";
        public const string islocal = "islocal";
        public const string time = "time";
        public const string easetype = "easetype";
        public const string from = "from";
        public const string to = "to";
        public const string onupdate = "onupdate";
        public const string oncomplete = "oncomplete";
    }

    public enum EaseType
    {
        linear,
        easeInCubic,
        easeOutCubic,
        easeInOutCubic,
        easeInBack,
        easeOutBack,
    }

    enum Kind { move, scale, value }

    Kind kind;
    bool local;
    bool unscaled;
    float duration = 1f;
    float elapsed;
    EaseType ease = EaseType.easeOutCubic;
    Vector3 fromVector, toVector;
    float fromValue, toValue;
    iTweenCallBack onUpdate, onComplete;
    bool stopped;

    /// <summary>Builds a table from key, value pairs; an odd count leaves the last key out.</summary>
    public static Hashtable Hash(params object[] args)
    {
        var table = new Hashtable(args.Length / 2);
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            table[args[i]] = args[i + 1];
        }
        return table;
    }

    /// <summary>Moves to "position" (a Vector3 or a Transform's position), world space unless "islocal".</summary>
    public static void MoveTo(GameObject target, Hashtable args)
    {
        var tween = Launch(target, args, Kind.move);
        if (tween == null) return;
        tween.local = args[iTweenArgs.islocal] is bool b && b;
        tween.fromVector = tween.local ? target.transform.localPosition : target.transform.position;
        object to = args[iTweenArgs.position];
        if (to is Transform t)
        {
            tween.toVector = tween.local ? t.localPosition : t.position;
        }
        else
        {
            tween.toVector = to is Vector3 v ? v : tween.fromVector;
        }
    }

    /// <summary>Scales the local scale to "scale" (a Vector3 or a Transform's local scale).</summary>
    public static void ScaleTo(GameObject target, Hashtable args)
    {
        var tween = Launch(target, args, Kind.scale);
        if (tween == null) return;
        tween.fromVector = target.transform.localScale;
        object to = args[iTweenArgs.scale];
        if (to is Transform t)
        {
            tween.toVector = t.localScale;
        }
        else
        {
            tween.toVector = to is Vector3 v ? v : tween.fromVector;
        }
    }

    /// <summary>Runs a float from "from" to "to", handing each value to "onupdate".</summary>
    public static void ValueTo(GameObject target, Hashtable args)
    {
        var tween = Launch(target, args, Kind.value);
        if (tween == null) return;
        tween.fromValue = ToFloat(args[iTweenArgs.from]);
        tween.toValue = ToFloat(args[iTweenArgs.to]);
    }

    /// <summary>Stops every tween on the object at once; their oncomplete is not called.</summary>
    public static void Stop(GameObject target)
    {
        if (target == null) return;
        foreach (var tween in target.GetComponents<iTween>())
        {
            tween.stopped = true;
            tween.enabled = false;
            Destroy(tween);
        }
    }

    static iTween Launch(GameObject target, Hashtable args, Kind kind)
    {
        if (target == null || args == null) return null;
        var tween = target.AddComponent<iTween>();
        tween.kind = kind;
        if (args[iTweenArgs.time] != null) tween.duration = ToFloat(args[iTweenArgs.time]);
        object ease = args[iTweenArgs.easetype];
        if (ease is EaseType e) tween.ease = e;
        else if (ease is string s && System.Enum.TryParse(s, true, out EaseType parsed)) tween.ease = parsed;
        tween.unscaled = args["ignoretimescale"] is bool u && u;
        tween.onUpdate = args[iTweenArgs.onupdate] as iTweenCallBack;
        tween.onComplete = (args[iTweenArgs.oncomplete] ?? args["oncompletetarget"]) as iTweenCallBack;
        return tween;
    }

    static float ToFloat(object o)
    {
        return o == null ? 0f : System.Convert.ToSingle(o, System.Globalization.CultureInfo.InvariantCulture);
    }

    void Update()
    {
        if (stopped) return;
        elapsed += unscaled ? Time.unscaledDeltaTime : Time.deltaTime;
        float percent = duration <= 0f ? 1f : Mathf.Min(elapsed / duration, 1f);
        float k = percent >= 1f ? 1f : Ease(ease, percent);
        object value = Apply(k);
        if (onUpdate != null) onUpdate(gameObject, value);
        if (stopped || percent < 1f) return;
        stopped = true;
        Destroy(this);
        if (onComplete != null) onComplete(gameObject, value);
    }

    object Apply(float k)
    {
        if (kind == Kind.value)
        {
            return fromValue + (toValue - fromValue) * k;
        }
        Vector3 v = fromVector + (toVector - fromVector) * k;
        if (kind == Kind.scale)
        {
            transform.localScale = v;
        }
        else if (local)
        {
            transform.localPosition = v;
        }
        else
        {
            transform.position = v;
        }
        return v;
    }

    static float Ease(EaseType type, float t)
    {
        const float s = 1.70158f;
        switch (type)
        {
            case EaseType.easeInCubic:
                return t * t * t;
            case EaseType.easeOutCubic:
                t -= 1f;
                return t * t * t + 1f;
            case EaseType.easeInOutCubic:
                t *= 2f;
                if (t < 1f) return 0.5f * t * t * t;
                t -= 2f;
                return 0.5f * (t * t * t + 2f);
            case EaseType.easeInBack:
                return t * t * ((s + 1f) * t - s);
            case EaseType.easeOutBack:
                t -= 1f;
                return t * t * ((s + 1f) * t + s) + 1f;
            default:
                return t;
        }
    }
}
