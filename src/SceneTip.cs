/*
 * Shows image tips one at a time on a single lazily created instance, with duplicates dropped by
 * id and higher priorities shown first. Each tip fades in, stays for its duration, fades out and
 * is followed by a short gap. FixedUpdate drives this frame by frame through the states none,
 * showing, normal, hiding and waiting, and _Next advances the state. After the gap the next queued
 * tip starts, or the view is hidden and reset once the queue is empty. Alpha is applied through
 * the inherited SetAlpha.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class SceneTip : ModelMessageCarer
{
    private Image m_img_tip;
    private const float SHOW_DURATION = 0.25f;
    private const float HIDE_DURATION = 0.3f;
    /// <summary>
    /// The tip currently on screen; cleared when its fade-out ends.
    /// </summary>
    private SceneTipParams m_current_params;
    private List<SceneTipParams> m_tip_queue = new List<SceneTipParams>();
    private State m_state = State.none;
    /// <summary>
    /// Marks the queue as needing a sort before the next tip is picked.
    /// </summary>
    private bool m_should_sort;
    private float m_delta_alpha;
    private float m_from_alpha;
    private int m_frames;
    /// <summary>
    /// Remaining display frames of the current tip; -1 means it stays until HideSceneTip.
    /// </summary>
    private int m_total_frames;
    private int m_waiting_frames;
    private static SceneTip Ins;

    private enum State
    {
        showing,
        normal,
        hiding,
        waiting,
        none
    }

    protected override void Awake()
    {
        base.Awake();
        var childs = GetComponentsInChildren<Transform>(true);
        foreach (var child in childs)
        {
            // The tip image is the child named "tip_bg", searched among inactive children too.
            if (child.name == "tip_bg")
                m_img_tip = child.GetComponent<Image>();
        }
    }

    private void _ShowTip(SceneTipParams param)
    {
        // A tip with the same id as the one showing or one already queued is ignored, and this
        // includes clones, which keep their id.
        if (m_current_params != null && m_current_params.id == param.id)
        {
            return;
        }
        // While a tip without a duration is shown, new tips are dropped rather than queued.
        if (m_total_frames < 0)
        {
            return;
        }
        foreach (var t in m_tip_queue)
        {
            var param_queued = t;
            if (param_queued.id != param.id)
            {
                continue;
            }
            return;
        }
        m_tip_queue.Add(param);
        if (!m_should_sort)
        {
            m_should_sort = true;
        }
        // Only an idle view starts the next tip now; otherwise the tip waits until the current
        // tip's gap ends.
        if (m_state == State.none)
        {
            _UpdateTip();
        }
    }

    private void _UpdateTip()
    {
        var count = m_tip_queue.Count;
        // The ascending sort puts the highest priority last, so priorities 0, 2, 1 become 0, 1, 2
        // and the tip with 2 is shown. List.Sort is not stable, so equal priorities have no fixed
        // order. The queue must not be empty here.
        if (count > 1 && m_should_sort)
        {
            m_should_sort = false;
            m_tip_queue.Sort(new SceneTipCompare());
        }
        var param = m_tip_queue[count - 1];
        m_current_params = param;
        m_tip_queue.RemoveAt(count - 1);
        m_img_tip.sprite = ResourceUtils.getResFromFreePath<Sprite>(param.path);
        m_img_tip.SetNativeSize();
        transform.localPosition = Vector3.zero;
        if (param.duration > 0)
        {
            // Duration in fixed steps, at least one: 1 s at a fixed step of 0.02 s gives 50
            // frames.
            m_total_frames = (int)Mathf.Max(Mathf.Ceil(param.duration / Time.fixedDeltaTime), 1);
        }
        else
        {
            m_total_frames = -1;
        }
        _Next();
    }

    private void _Clear()
    {
        if (m_current_params != null)
        {
            m_current_params = null;
        }
        if (m_tip_queue.Count == 0)
        {
            HideSceneTip();
            return;
        }
        _UpdateTip();
    }

    private void _StartChange(float from, float to, float time)
    {
        if (from < 0f)
        {
            from = 0f;
        }
        if (from > 1f)
        {
            from = 1f;
        }
        if (to < 0f)
        {
            to = 0f;
        }
        if (to > 1f)
        {
            to = 1f;
        }
        if (time <= 0f || from == to)
        {
            // An instant change skips the fade and advances the state at once.
            SetAlpha(to, false);
            m_frames = 0;
            _Next();
            return;
        }
        m_from_alpha = from;
        // Fade length in fixed steps: 0.25 s at 0.02 s gives 13 frames (12.5 rounded up), each
        // adding 1/13 to alpha.
        m_frames = (int)Mathf.Max(Mathf.Ceil(time / Time.fixedDeltaTime), 1);
        m_delta_alpha = (to - from) / m_frames;
        SetAlpha(from, false);
    }

    private void _Next()
    {
        if (m_state == State.none)
        {
            m_state = State.showing;
            _StartChange(0f, 1f, SHOW_DURATION);
            return;
        }
        if (m_state == State.showing)
        {
            m_state = State.normal;
            return;
        }
        if (m_state == State.normal)
        {
            m_state = State.hiding;
            // The fade-out also uses SHOW_DURATION; HIDE_DURATION sets the gap after it.
            _StartChange(1f, 0f, SHOW_DURATION);
            return;
        }
        if (m_state == State.hiding)
        {
            m_current_params = null;
            // Truncated, so 0.3 s at 0.02 s gives 15 frames; a step longer than 0.3 s gives 0, and
            // the gap ends on the next FixedUpdate.
            m_waiting_frames = (int)(HIDE_DURATION / Time.fixedDeltaTime);
            m_state = State.waiting;
            return;
        }
        if (m_state == State.waiting)
        {
            m_state = State.none;
            // _Clear shows the next queued tip, or hides the view when none is left.
            _Clear();
        }
    }

    private void FixedUpdate()
    {
        if (m_state == State.none)
        {
            return;
        }
        if (m_state == State.normal)
        {
            // At -1 the counter never reaches 0, so the tip stays in normal.
            if (m_total_frames > 0)
            {
                m_total_frames--;
            }
            if (m_total_frames == 0)
            {
                _Next();
                return;
            }
        }
        else if (m_state == State.waiting)
        {
            if (m_waiting_frames > 0)
            {
                m_waiting_frames--;
            }
            if (m_waiting_frames == 0)
            {
                _Next();
                return;
            }
        }
        else if (m_state == State.showing || m_state == State.hiding)
        {
            if (m_frames > 0)
            {
                m_frames--;
                m_from_alpha += m_delta_alpha;
                // Clamped so that rounding in the accumulated delta cannot leave 0..1.
                m_from_alpha = Mathf.Max(Mathf.Min(m_from_alpha, 1f), 0f);
                SetAlpha(m_from_alpha, false);
            }
            if (m_frames == 0)
            {
                _Next();
            }
        }
    }

    private void _Destroy()
    {
        if (m_current_params != null)
        {
            m_current_params = null;
        }
        if (m_state != State.none)
        {
            m_state = State.none;
        }
        if (m_tip_queue.Count > 0)
        {
            m_tip_queue.Clear();
        }
        // Reset to 0 so that _ShowTip accepts tips again after an endless tip.
        m_total_frames = 0;
    }

    protected void OnDestroy()
    {
        _Destroy();
    }


    public static void ShowSceneTip(SceneTipParams param)
    {
        if (Ins == null)
        {
            // The first call loads the "SceneTip" prefab from Resources and moves it to the second
            // layer; later calls reuse the instance.
            var go = Instantiate(Resources.Load<GameObject>("SceneTip"), Vector3.zero, Quaternion.identity);
            Ins = go.GetComponent<SceneTip>();
            LayerManager.GetInstance().MoveToLayer(go.transform, LayerType.LAYER_SECOND);
        }
        if (!Ins.isActiveAndEnabled)
        {
            Ins.gameObject.SetActive(true);
        }
        Ins._ShowTip(param);
    }

    public static void HideSceneTip()
    {
        if (Ins != null)
        {
            if (Ins.isActiveAndEnabled)
            {
                Ins.gameObject.SetActive(false);
            }
            Ins._Destroy();
        }
    }

    public static bool IsSceneTipActive
    {
        get
        {
            // FindObjectOfType skips inactive objects, so a hidden instance reports false.
            return FindObjectOfType<SceneTip>() != null;
        }
    }
}

public class SceneTipCompare : IComparer<SceneTipParams>
{
    int IComparer<SceneTipParams>.Compare(SceneTipParams x, SceneTipParams y)
    {
        // Orders by ascending priority; ids and durations do not affect the order.
        if (x.priority > y.priority)
        {
            return 1;
        }
        if (x.priority < y.priority)
        {
            return -1;
        }
        return 0;
    }
}

public class SceneTipParams
{
    public string path { get; private set; }

    public int priority { get; private set; }

    public float duration { get; private set; }

    public int id { get; private set; }

    public object userdata;

    private static int s_id_uid;

    public SceneTipParams(string path, int priority = 0, float duration = 1f)
    {
        // Ids come from a static counter, and the first one is 1.
        id = s_id_uid = s_id_uid + 1;
        this.path = path;
        this.priority = priority;
        this.duration = duration;
    }

    public SceneTipParams Clone(object userdata)
    {
        // The clone takes the original's id, so it is treated as the same tip when queued.
        return new SceneTipParams(path, priority, duration)
        {
            id = id,
            userdata = userdata
        };
    }
}
