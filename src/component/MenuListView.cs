/*
 * Builds a vertical menu from a list of MenuListOption entries, reusing pooled item renderers and
 * separator images. setData can insert separators between neighbouring content entries, then calls
 * fillData. fillData sizes the pools, shows as many objects as needed, stacks them downward from
 * the template's position and resizes this RectTransform to fit. Layout needs Awake to have run
 * first: options given earlier are kept and laid out at the end of Awake. Clicks reach onRowClick
 * through a PointerEventTrigger on each renderer, which maps the clicked renderer back to its
 * position in the caller's list before calling onItemClickHandler.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace component {
public class MenuListView : MonoBehaviour {
    // first sprite item dup from the item_original node
    public RectTransform itemRenderer;
    public RectTransform seperator;
    private RectTransform container;
    /// <summary>
    /// Local position of the template renderer; layout starts here and moves down by each entry's
    /// height.
    /// </summary>
    private Vector3 itemRendererTopPos;

    // distance from top edge of the space between the first and last item and their container edge
    private float itemTopMarginY;

    /// <summary>
    /// Set once Awake has found the template and container; until then setData only stores the
    /// options.
    /// </summary>
    private bool dataSetted = false;

    /// <summary>
    /// Renderer pool; index 0 is the template itself, so the template shows the first content
    /// entry.
    /// </summary>
    private List<IItemRenderer> items = new List<IItemRenderer>();
    public OnItemClickHandler onItemClickHandler;

    /// <summary>
    /// _options is the caller's list as given (or a new empty list for null) and is what click
    /// indices refer to; options is what gets laid out and, with autoSeperator, is a copy with
    /// separators inserted.
    /// </summary>
    private List<MenuListOption> options;
    private List<MenuListOption> _options;
    private List<RectTransform> seperators = new List<RectTransform>();

    public bool autoSeperator = true;

    void Awake()    {
        if (itemRenderer == null) {
            IItemRenderer[] aNodes = this.GetComponentsInChildren<IItemRenderer>(true);
            foreach (IItemRenderer aItemRenderer in aNodes) {
                itemRenderer = ((MonoBehaviour)aItemRenderer).transform as RectTransform;
                break;
            }
        }
        if (itemRenderer == null) {
            throw new Exception ("must specify the item_original object");
        }
        if (seperator != null) {
            seperator.gameObject.SetActive (false);
        }

        // Clones are parented to the template's parent so they share its coordinate space.
        container = itemRenderer.parent as RectTransform;
        dataSetted = true;
        // 方便计算，设置 container 的 anchor 为 top left，水平和垂直都不缩放
        container.pivot = new Vector2 (0, 1);
        itemRendererTopPos = itemRenderer.localPosition;
        // 与父节点 pivot topleft 的距离
        itemTopMarginY = -itemRenderer.localPosition.y;

        //待复用
        itemRenderer.gameObject.SetActive(false);
        items.Add(itemRenderer.GetComponent<IItemRenderer>());

        addClickHandler(itemRenderer);

        // setData may have run before Awake; its stored options are laid out now.
        if (options != null) {
            fillData ();
        }
    }

    public void setData(List<MenuListOption> d) {
        if (d == null) {
            this._options = new List<MenuListOption> ();
        } else {
            this._options = d;
        }
        if (this.autoSeperator) {
            //复制一份以免影响外部
            options = this._options.GetRange (0, _options.Count); 
            // Example: [A, B, spacer, C] becomes [A, separator, B, spacer, C]; the i++ skips the
            // inserted separator so it is not compared again. A new separator takes the template's
            // height, or 1 if there is no template.
            for (int i = 1; i < options.Count; i++) {
                MenuListOption last = options [i - 1];
                MenuListOption cur = options [i];
                // 如果前后两项都不是分隔符，则插入
                if (last.type == MenuListOptionType.content && cur.type == MenuListOptionType.content) {
                    MenuListOption separator = MenuListOption.separator (seperator != null ? seperator.rect.height : 1);
                    options.Insert (i, separator);
                    i++;
                }
            }
        } else {
            options = this._options;
        }

        if (!dataSetted) {
            return;
        }
        fillData ();
    }

    void fillData () {
        uint itemCount = 0;
        uint seperatorCount = 0;
        float totalSeperatorHeight = 0;
        float totalSpacerHeight = 0;
        // First pass counts content entries and separators and sums separator and spacer heights,
        // so the pools can be sized and the total height known before anything is positioned.
        for (int i = 0; i < options.Count; i++) {
            MenuListOption op = options [i];
            switch (op.type) {
            case MenuListOptionType.content:
                itemCount++;
                break;
            case MenuListOptionType.seperator:
                seperatorCount++;
                totalSeperatorHeight += op.seperatorHeight;
                break;
            case MenuListOptionType.spacer:
                totalSpacerHeight += op.spacerHeight;
                break;
            }
        }

        createItems ((int)itemCount);
        createSeperators ((int)seperatorCount);

        // isp and ise carry over between loops: the first itemCount renderers and the first
        // seperatorCount separators are shown, the rest hidden for later reuse.
        int isp = 0;
        int ise = 0;
        for (; isp < itemCount; isp++) {
            (items [isp] as MonoBehaviour).gameObject.SetActive (true);
        }
        for (; isp < items.Count; isp++) {
            (items [isp] as MonoBehaviour).gameObject.SetActive (false);
        }
        for (; ise < seperatorCount; ise++) {
            seperators [ise].gameObject.SetActive (true);
        }
        for (; ise < seperators.Count; ise++) {
            seperators [ise].gameObject.SetActive (false);
        }

        int ci = 0;
        int cse = 0;
        Vector3 itemCurTopPos = itemRendererTopPos;
        for (int i = 0; i < options.Count; i++) {
            MenuListOption option = options [i];
            switch (option.type) {
            case MenuListOptionType.content:
                // Content entries take renderers in order, and each moves the cursor down by the
                // template's height.
                IItemRenderer item = items [ci];
                item.setData (options [i]); 
                ((MonoBehaviour)item).transform.localPosition = itemCurTopPos; 
                ci++;
                itemCurTopPos += new Vector3 (0, -itemRenderer.rect.height, 0);
                break;
            case MenuListOptionType.seperator:
                // With no separator template the pool stays empty, but the separator's height is
                // still reserved.
                if (seperators.Count > cse) {
                    RectTransform sep = seperators [cse];
                    // 由于image的pivot是中心点，所以要减一半
                    sep.localPosition = new Vector3 (sep.localPosition.x, itemCurTopPos.y - option.seperatorHeight * 0.5f, 0);
                }
                cse++;
                itemCurTopPos += new Vector3 (0, -option.seperatorHeight, 0);
                break;
            case MenuListOptionType.spacer:
                itemCurTopPos += new Vector3 (0, -option.spacerHeight, 0);
                break;
            }
        }

        // Example: three items of height 40, two separators of 1, no spacers and a top margin of
        // 10 give 120 + 2 + 0 + 20 = 142; the margin counts once above and once below.
        float height = itemRenderer.rect.height * itemCount + totalSeperatorHeight + totalSpacerHeight + itemTopMarginY * 2;
        if ((transform as RectTransform).rect.height != height) {
            (transform as RectTransform).SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, Mathf.Max (0, height));
        }
    }

    void createItems(int c) {
        // Grows the pool by cloning the template until it holds c renderers; the pool never
        // shrinks, and clones start inactive because the template was deactivated in Awake.
        while (items.Count < c) {
            RectTransform newOne = Instantiate (itemRenderer);
            newOne.SetParent (container, false);
            items.Add(newOne.GetComponent<IItemRenderer> ());
            addClickHandler (newOne);
        }
    }

    void createSeperators(int c) {
        if (seperator == null) {
            return;
        }
        // The template itself becomes the first pooled separator and is moved to the end of its
        // sibling order, so it draws over earlier siblings.
        if (seperators.Count == 0) {
            seperator.SetAsLastSibling ();
            seperators.Add (seperator);
        }
        while (seperators.Count < c) {
            RectTransform newOne = Instantiate (seperator);
            newOne.SetParent (container, false);
            seperators.Add (newOne);
        }
    }

    void addClickHandler(Transform aTransform) {
        PointerEventTrigger eTrigger = aTransform.GetComponent<PointerEventTrigger> ();
        if (eTrigger == null) {
            eTrigger = aTransform.gameObject.AddComponent<PointerEventTrigger> ();
        }
        // Assignment replaces any handler already set on the trigger rather than adding another.
        eTrigger.onClickHandler = onRowClick;
    }

    void onRowClick(PointerEventData aEventData) {
        // Clicks with no pressed object or no IItemRenderer on it are ignored.
        if (aEventData.pointerPress == null) {
            return;
        }
        IItemRenderer item = aEventData.pointerPress.GetComponent<IItemRenderer> ();
        if (item == null) {
            return;
        }
        // 转换成 options 中的索引，1:1转化，可能会超出options范围
        int c = items.IndexOf (item);
        if (c < 0) {
            return;
        }
        MenuListOption option = null;
        int index = -1;
        // Walk the caller's list counting content entries; when the count reaches c, index is
        // switched to that entry's position in _options, which has no auto-inserted separators.
        // Example: _options [A, spacer, B] and a click on the second renderer (c = 1) report index
        // 2 and option B.
        for (int i = 0; i < _options.Count; i++) {
            MenuListOption tmpOption = _options [i];
            if (tmpOption.type == MenuListOptionType.content) {
                index++;
            }
            if (index == c) {
                option = tmpOption;
                index = i;
                break;
            }
        }
        if (option != null && onItemClickHandler != null) {
            onItemClickHandler (index, option);
        }
    }
}

/// <summary>
/// One menu entry: content carrying optionData, or a separator or spacer carrying only a height.
/// </summary>
public class MenuListOption {
    public object optionData;
    public MenuListOptionType type;
    // 分割符的高度
    public float seperatorHeight;
    //待Layout做断行处理之后用来决定两个item之间的距离
    public float spacerHeight;

    public MenuListOption() {
    }

    public MenuListOption(object data) {
        this.optionData = data;
        this.type = MenuListOptionType.content;
    }

    /// <summary>
    /// size goes to the field that matches type; for content it is ignored and optionData stays
    /// null.
    /// </summary>
    public MenuListOption(MenuListOptionType type, float size) {
        if (type == MenuListOptionType.seperator) {
            this.seperatorHeight = size;
        } else if (type == MenuListOptionType.spacer) {
            this.spacerHeight = size;
        }
        this.type = type;
    }

    public static MenuListOption separator(float height = 1) {
        return new MenuListOption () {
            type = MenuListOptionType.seperator,
            seperatorHeight = height
        };
    }

    public static MenuListOption spacer(float height) {
        return new MenuListOption () {
            type = MenuListOptionType.spacer,
            spacerHeight = height
        };
    }
}
}
