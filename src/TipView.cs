/*
 * Shows a single text message: it fades in, stays for the requested time (at least 0.5 s), fades
 * out and then deactivates its GameObject, stepping once per FixedUpdate through the states none,
 * showing, normal and hiding. ShowTextTip creates the shared instance on first use from the
 * "SceneTip" resource, placed on the tip layer 30 units up, and reuses it afterwards.
 */
using UnityEngine;
using UnityEngine.UI;
public class TipView : ModelMessageCarer
{
    private Text m_text;
    private float m_keep_time = 2f;
    private const float SHOW_DURATION = 0.3f;
    private State m_state = State.none;
    private float m_delta_alpha;
    private float m_from_alpha;
    private int m_frames;
    private int m_waiting_frames;
    private static TipView Ins;

    private enum State
    {
        showing,
        normal,
        hiding,
        none
    }

    protected override void Awake()
    {
        base.Awake();
        m_text = GetComponentInChildren<Text>();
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
            SetAlpha(to, false);
            m_frames = 0;
            _Next();
            return;
        }
        m_from_alpha = from;
        // 0.3 s at a fixed step of 0.02 s gives 15 frames, each changing alpha by 1/15.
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
            _StartChange(1f, 0f, SHOW_DURATION);
            return;
        }
        if (m_state == State.hiding)
        {
            m_state = State.none;
            // Deactivates the view; the next ShowTextTip reactivates it and starts again from
            // none.
            HideTextTip();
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
            // Hold countdown; it runs only in normal, so the hold starts after the fade-in ends.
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
                m_from_alpha = Mathf.Max(Mathf.Min(m_from_alpha, 1f), 0f);
                SetAlpha(m_from_alpha, false);
            }
            if (m_frames == 0)
            {
                _Next();
            }
        }
    }

    private void _ShowTip(string text, float time)
    {
        m_text.text = text;
        // A hold below 0.5 s is raised, so 0.2 s becomes 0.5 s, or 25 frames at a 0.02 s step.
        if (time < 0.5f)
        {
            time = 0.5f;
        }
        m_keep_time = time;
        m_waiting_frames = (int)Mathf.Max(Mathf.Ceil(m_keep_time / Time.fixedDeltaTime), 1);
        // A new text during the fade-out fades back in from the current alpha; during showing or
        // normal only the text and the hold countdown change, which extends the display.
        if (m_state == State.hiding)
        {
            m_state = State.showing;
            _StartChange(GetAlpha(), 1f, SHOW_DURATION);
            return;
        }
        if (m_state == State.none)
        {
            _Next();
        }
    }


    public static void ShowTextTip(string text, float time = 2f)
    {
        if (Ins == null)
        {
            var go = Instantiate(Resources.Load<GameObject>("SceneTip"), new Vector3(0f, 30f, 0f), Quaternion.identity);
            LayerManager.GetInstance().MoveToLayer(go.transform, LayerType.LAYER_TIP);
            Ins = go.GetComponent<TipView>();
        }
        if (!Ins.isActiveAndEnabled)
        {
            Ins.gameObject.SetActive(true);
        }
        Ins._ShowTip(text, time);
    }

    public static void HideTextTip()
    {
        if (Ins != null && Ins.isActiveAndEnabled)
        {
            Ins.gameObject.SetActive(false);
        }
    }
}
