/*
 * Shows one calendar day on a button: day sets the label, and gray, today, selected and active
 * each redraw the cell through ShowUI when they change. The label turns gray for gray days and
 * black otherwise, independently of the background colour.
 */
using UnityEngine;
using UnityEngine.UI;
using component;

/// <summary>
/// Calendar day cell; its colour is derived from flags, with today above selected above
/// non-interactive above the original colour.
/// </summary>
public class DateItemRenderer : MonoBehaviour, IDateItemRenderer
{
    private Button bt;
    private Text txt;
    private Image img;
    private Color originalColor;
    bool _gray = false;
    bool _selected = false;
    bool _today = false;
    int _day = 0;
    bool _interactive = true;
    private void Awake()
    {
        bt = transform.GetComponent<Button>();
        txt = transform.GetComponentInChildren<Text>();
        img = transform.GetComponent<Image>();
        // Captured before ShowUI recolours the Image, so that the cell can return to its prefab
        // colour when no flag applies.
        originalColor = img.color;
        ShowUI();

        // Setting day before Awake skips the text update because txt is still null; it is
        // applied here.
        if (day > 0)
        {
            txt.text = day.ToString();
        }
    }


    /// <summary>
    /// 是否选中
    /// </summary>
    public bool selected
    {
        get
        {
            return _selected;
        }
        set
        {
            // An unchanged value skips the redraw; every flag setter uses the same guard.
            if (_selected == value)
            {
                return;
            }
            _selected = value;
            ShowUI();
        }
    }

    /// <summary>
    /// 当前选中
    /// </summary>
    public bool today
    {
        get
        {
            return _today;
        }
        set
        {
            if (_today == value)
            {
                return;
            }
            _today = value;
            ShowUI();
        }
    }

    /// <summary>
    /// 是否可交互
    /// </summary>
    public bool active
    {
        get
        {
            return _interactive;
        }
        set
        {
            if (_interactive == value)
            {
                return;
            }
            _interactive = value;
            ShowUI();
            if (bt != null)
            {
                // bt is null before Awake, so this step is skipped then.
                bt.enabled = value;
            }
        }
    }

    /// <summary>
    /// 标签文字
    /// </summary>
    public int day
    {
        get
        {
            return _day;
        }
        set
        {
            if (_day == value)
            {
                return;
            }
            _day = value;
            if (txt != null)
            {
                txt.text = value.ToString();
            }
        }
    }

    private void ShowUI()
    {
        // img is null before Awake; Awake calls ShowUI again to apply any flags set earlier.
        if (img != null)
        {
            if (gray)
            {
                txt.color = Color.gray;
            }
            else
            {
                txt.color = Color.black;
            }
            // Background priority is today, then selected, then inactive; a day that is both today
            // and selected shows yellow.
            if (today)
            {
                img.color = Color.yellow;
            }
            else if (selected)
            {
                img.color = Color.green;
            }
            else if (!active)
            {
                img.color = Color.gray;
            }
            else
            {
                img.color = originalColor;
            }
        }
    }

    /// <summary>
    /// 是否无效
    /// </summary>
    public bool gray
    {
        get
        {
            return _gray;
        }
        set
        {
            if (_gray == value)
            {
                return;
            }
            _gray = value;
            ShowUI();
        }
    }
}
