/*
 * Runs a right-to-left message ticker. Queued BrocastOption entries are sorted by priority. Each
 * one is cloned from a hidden template Text, measured once its size fitter reports a width, placed
 * just past the right edge, and moved left every fixed step until it has fully passed the left
 * edge. A new message enters only after the previous one has been measured and has moved its width
 * plus its distance gap inside the right edge. The static showBroadcast and hideBroadcast create,
 * reactivate, hide and empty one shared panel, which switches itself off once nothing is moving or
 * waiting.
 */
using System.Collections.Generic;
using aa;
using common;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 右侧跑马灯匹配
/// </summary>
public class BrocastView : ModelMessageCarer
{
    /// <summary>
    /// Hidden template found in Awake; every message shown is a clone of it.
    /// </summary>
    private Text copyText;
    /// <summary>
    /// Local Y of the template, reused for each clone so all messages run on one line.
    /// </summary>
    private float positionY;
    /// <summary>
    /// Set when a message is queued and cleared once the waiting list has been sorted, so sorting
    /// only happens after new additions.
    /// </summary>
    private bool ifChanged;

    /// <summary>
    /// With the centre pivot set in Awake, local X inside the panel runs from -screenWidth/2 to
    /// +screenWidth/2.
    /// </summary>
    private float screenWidth
    {
        get
        {
            return (this.transform as RectTransform).rect.width;
        }
    }

    protected override void Awake()
    {
        base.Awake();

        // Awake requires a child named Copy carrying a Text and a ContentSizeFitterWithEvent;
        // otherwise copyText stays null when the lines below use it.
        foreach (var tr in this.GetComponentsInChildren<Transform>(true))
        {
            if(tr.name == "Copy")
            {
                this.copyText = tr.GetComponent<Text>();
                this.copyText.text = "";
                this.copyText.gameObject.SetActive(false);
            }
        }
        this.positionY = this.copyText.transform.localPosition.y;

        this.copyText.transform.GetComponent<ContentSizeFitterWithEvent>().onResize += OnResize;

        this.layoutMove(0,1,0.5f);
    }

    /// <summary>
    /// Spans the ticker across its parent from anchor x minX to maxX with its pivot at pivotX, so
    /// screenWidth is the width the messages cross.
    /// </summary>
    private void layoutMove(float minX, float maxX, float pivotX)
    {
        var rt = this.transform as RectTransform;
        rt.anchorMin = new Vector2(minX, rt.anchorMin.y);
        rt.anchorMax = new Vector2(maxX, rt.anchorMax.y);
        rt.pivot = new Vector2(pivotX, rt.pivot.y);
    }

    /// <summary>
    /// Called by a clone's size fitter. Zero sizes and already measured messages are ignored, so
    /// only the first real width counts. The message is placed with its left edge 50 past the right
    /// edge: with screenWidth 800 and width 200, x = 400 + 100 + 50 = 550.
    /// </summary>
    private void OnResize(Transform tr)
    {
        RectTransform rectTransform = tr as RectTransform;
        if (rectTransform == null || rectTransform.rect.width == 0 || rectTransform.rect.height == 0) return;

        foreach (var option in moveOptions)
        {
            if(option.msgText.rectTransform == rectTransform && !option.measure)
            {
                option.measure = true;
                option.messageWidth = rectTransform.rect.width;
                option.msgText.rectTransform.localPosition = new Vector3(this.screenWidth / 2 + option.messageWidth / 2 + 50, this.positionY, 0);
                return;
            }
        }
    }

    void Start()
    {
        
    }
    
    void FixedUpdate()
    {
        var curCount = moveOptions.Count;
        if (curCount == 0) return;

        for (var i = 0; i < curCount; i++)
        {
            BrocastOption option = moveOptions[i];
            // An unmeasured message keeps its place until OnResize positions it.
            if (option.measure)
            {
                // True once its right edge has passed the left edge, x + width/2 <=
                // -screenWidth/2; with screenWidth 800 and width 200 that is x <= -500.
                if (option.msgText.rectTransform.localPosition.x <= -(option.messageWidth + this.screenWidth)/2)
                {
                    // Removing shifts later items down, so the index and count step back to visit
                    // the next one.
                    curCount--;
                    moveOptions.RemoveAt(i);
                    i--;
                    Object.Destroy(option.msgText.gameObject);
                }
                else
                {
                    option.msgText.rectTransform.Translate(new Vector3(-this.moveSpeed, 0, 0));
                }
            }
        }

        // At most one waiting message starts per step, and only when the last moving one has left
        // enough room or nothing is moving.
        if (waitAddMoveOptions.Count > 0)
        {
            if (curCount > 0)
            {
                BrocastOption lastMoveOption = moveOptions[curCount - 1];
                if (checkLastMoveOptionVisible(lastMoveOption))
                {
                    this.addMoveOption();
                }
            }
            else
            {
                this.addMoveOption();
            }

        }

        if (moveOptions.Count == 0 && waitAddMoveOptions.Count == 0)
        {
            // Deactivating stops FixedUpdate; showBroadcast turns the panel back on.
            this.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// 检查最后一个对象是否可见，要显示完整的文本框
    /// </summary>
    /// <returns></returns>
    private bool checkLastMoveOptionVisible(BrocastOption lastMoveOption)
    {
        // An unmeasured message has no position yet, so nothing may follow it. Otherwise its right
        // edge plus the distance gap must be inside the right edge: with screenWidth 800, width
        // 200 and distance 100, the next may enter once x < 200.
        if (!lastMoveOption.measure) return false;

        return lastMoveOption.msgText.rectTransform.localPosition.x + lastMoveOption.distance + lastMoveOption.messageWidth / 2 < this.screenWidth / 2;
    }

    /// <summary>
    /// Queues the message and tries to start it at once; if the last message still blocks,
    /// FixedUpdate retries every step.
    /// </summary>
    public void addBrocastOption(BrocastOption option)
    {
        if (!ifChanged)
        {
            ifChanged = true;
        }
        waitAddMoveOptions.Add(option);
        this.addMoveOption();
    }

    /// <summary>
    /// 从等待列表中找到一个可以添加的，并添加到移动列表中
    /// </summary>
    private void addMoveOption()
    {
        var waitCount = waitAddMoveOptions.Count;
        var curCount = moveOptions.Count;
        // BrocastCompare sorts by priority ascending and, within a priority, by id descending, so
        // the last entry is the highest-priority, oldest message: priority/id pairs 0/5, 2/3, 2/1
        // keep that order and 2/1 is taken.
        if (waitCount > 1 && ifChanged)
        {
            ifChanged = false;
            waitAddMoveOptions.Sort(new BrocastCompare());
        }
        if (curCount > 0)
        {
            BrocastOption lastMoveOption = moveOptions[moveOptions.Count - 1];
            if (!checkLastMoveOptionVisible(lastMoveOption))
            {
                return;
            }
        }
        
        if (waitCount > 0)
        {

            BrocastOption waitOption = waitAddMoveOptions[waitAddMoveOptions.Count - 1];
            waitAddMoveOptions.Remove(waitOption);
            moveOptions.Add(waitOption);

            // The clone gets its own resize handler so OnResize can measure and place it once it
            // is active and laid out.
            Text msgText = Object.Instantiate(copyText);
            msgText.transform.GetComponent<ContentSizeFitterWithEvent>().onResize += OnResize;
            waitOption.msgText = msgText;
            msgText.text = waitOption.message;
            // False keeps the clone's local values instead of its world position.
            msgText.transform.SetParent(this.transform, false);
            msgText.gameObject.SetActive(true);

        }
    }

    protected void OnDestroy()
    {
        Object.Destroy(this.copyText.gameObject);
        
    }
    /// <summary>
    /// Drops every waiting message and destroys the clone of each moving one; the template stays.
    /// </summary>
    private void clear()
    {
        ifChanged = false;
        if(waitAddMoveOptions.Count > 0)
        {
            waitAddMoveOptions.Clear();
        }

        while (moveOptions.Count > 0)
        {
            BrocastOption option = moveOptions[0];
            moveOptions.RemoveAt(0);
            Object.Destroy(option.msgText.gameObject);
        }
    }

    private float moveSpeed = 1;

    private List<BrocastOption> waitAddMoveOptions = new List<BrocastOption>();
    private List<BrocastOption> moveOptions = new List<BrocastOption>();

    private static BrocastView _instance;
    /// <summary>
    /// Creates the panel on first use from Resources at (0, -125, 0) on the tip layer. It then
    /// reactivates the panel and queues the message.
    /// </summary>
    public static void showBroadcast(BrocastOption option)
    {
        if (BrocastView._instance == null)
        {
            GameObject obj = GameObject.Instantiate(Resources.Load<GameObject>("ui/brocast_panel"), new Vector3(0, -125, 0), Quaternion.identity);
            LayerManager.GetInstance().MoveToLayer(obj.transform, LayerType.LAYER_TIP);
            BrocastView._instance = obj.GetComponent<BrocastView>();
        }

        if (!BrocastView._instance.isActiveAndEnabled)
        {
            BrocastView._instance.gameObject.SetActive(true);
        }

        BrocastView._instance.addBrocastOption(option);
    }

    /// <summary>
    /// The panel object is kept for the next showBroadcast; only its messages are dropped.
    /// </summary>
    public static void hideBroadcast()
    {
        if (BrocastView._instance != null)
        {
            if (BrocastView._instance.isActiveAndEnabled)
            {
                BrocastView._instance.gameObject.SetActive(false);
            }
            BrocastView._instance.clear();
        }
    }
}

/// <summary>
/// 跑马灯消息选项
/// </summary>
public class BrocastOption
{
    public int priority;
    /// <summary>
    /// Gap in local X units that must open behind this message before the next may enter.
    /// </summary>
    public int distance = 100;
    public string message;
    /// <summary>
    /// Incremented on each construction, so ids give creation order for breaking ties between equal
    /// priorities.
    /// </summary>
    private static int nextId;
    public int id { get; private set; }
    /// <summary>
    /// Set by BrocastView: the clone showing this message, whether its width has been measured, and
    /// that width.
    /// </summary>
    public Text msgText;
    public bool measure;
    public float messageWidth;

    public BrocastOption(string msg, int priority = 0, int distance = 100)
    {
        id = nextId++;
        this.priority = priority;
        message = msg;
        this.distance = distance;
    }
}

public class BrocastCompare : IComparer<BrocastOption>
{
    int IComparer<BrocastOption>.Compare(BrocastOption a, BrocastOption b)
    {
        if (a.priority > b.priority)
            return 1;
        if (a.priority < b.priority)
            return -1;
        else
        {
            if (a.id > b.id)
                return -1;
            if (a.id < b.id)
                return 1;
            return 0;
        }
    }
}
