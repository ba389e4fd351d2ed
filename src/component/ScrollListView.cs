/*
 * Shows a long list in a scroll view with a small fixed pool of renderers, rebinding them to data
 * as the content scrolls. Awake measures spacing from two template renderers and takes the axis
 * from the Scrollbar. It then clones enough renderers to cover the viewport plus one. setData
 * stores the list and calls fillData, which sizes the content. onScrollValueChange then places
 * each renderer at the slot of the data item it shows. showOptionAt scrolls to an index, or keeps
 * it pending until a first layout has happened.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

namespace component {
    public class ScrollListView : MonoBehaviour {
        // first sprite item dup from the item_original node
        public RectTransform renderItem1;
        public RectTransform renderItem2;
        private RectTransform container;
        private float containerSize;
        private float height;
        private float step;
        private Vector3 item1Pos;
        /// <summary>
        /// Offset from the first template to the second; the cross-axis part is zeroed so items
        /// line up in one row or column.
        /// </summary>
        private Vector3 itemPositionOffset;
        private Scrollbar scrollBar;

        private List<IItemRenderer> renderItems = new List<IItemRenderer>();
        private List<object> _data = new List<object>();

        private float validMarginSize;
        private float contentSize;
        /// <summary>
        /// Data index shown by the first renderer at the last layout; -1 forces the next layout to
        /// rebind every renderer.
        /// </summary>
        private int lastOptionIndex = -1;
        private int optionIndexToShowInvisibleOptionFirst = -1;

        private bool dataSetted = false;

        private RectTransform.Axis scrollSizeAxis;

        void Awake() {
            // Expects children named Viewport and Content, and a Scrollbar whose direction chooses
            // the axis.
            RectTransform viewport = transform.Find ("Viewport") as RectTransform;
            container = viewport.Find ("Content") as RectTransform;
            scrollBar = GetComponentInChildren<Scrollbar> (true);
            scrollBar.onValueChanged.AddListener(onScrollValueChange);
            if (scrollBar.direction == Scrollbar.Direction.LeftToRight || scrollBar.direction == Scrollbar.Direction.RightToLeft) {
                scrollSizeAxis = RectTransform.Axis.Horizontal;
            } else {
                scrollSizeAxis = RectTransform.Axis.Vertical;
            }
            
            if (renderItem1 == null || renderItem2 == null) {
                int i = 0;
                // Without both templates assigned, the first two renderers under Content are taken
                // in order.
                foreach (IItemRenderer item in container.GetComponentsInChildren<IItemRenderer>(true)) {
                    if (i == 0) {
                        renderItem1 = ((MonoBehaviour)item).transform as RectTransform;
                    } else if (i == 1) {
                        renderItem2 = ((MonoBehaviour)item).transform as RectTransform;
                        break;
                    }
                    i++;
                }
            }
            if (renderItem1 == null || renderItem2 == null) {
                throw new Exception ("line item_normal or the line to add after it must be specified at first place");
            }
            dataSetted = true;
            item1Pos = renderItem1.localPosition;
            itemPositionOffset = renderItem2.localPosition - item1Pos;

            if (scrollSizeAxis == RectTransform.Axis.Vertical) {
                containerSize = (transform as RectTransform).rect.height;
                step = Mathf.Abs (itemPositionOffset.y);
                // Item length minus step, which is negative if items have gaps. contentSize is the
                // distance from Content's origin down to the first item's top edge, worked out
                // from the item's pivot and local position.
                validMarginSize = renderItem1.rect.height - step;
                contentSize = -(1 - renderItem1.pivot.y) * renderItem1.rect.height - renderItem1.localPosition.y;
                itemPositionOffset.x = 0;
            } else {
                containerSize = (transform as RectTransform).rect.width;
                step = Mathf.Abs (itemPositionOffset.x);
                validMarginSize = renderItem1.rect.width - step;
                // Horizontally, contentSize is the first item's left edge relative to Content's
                // origin.
                contentSize = renderItem1.localPosition.x - renderItem1.pivot.x * renderItem1.rect.width;
                itemPositionOffset.y = 0;
            }

            // Enough renderers to cover the viewport plus one for a partly shown item: a 300 high
            // viewport with step 50 gets 6 + 1 = 7.
            int itemCount = (int)Mathf.Ceil (containerSize  / step) + 1;

            renderItem1.gameObject.SetActive (false);
            renderItem2.gameObject.SetActive (false);
            renderItems.Add (renderItem1.GetComponent<IItemRenderer> ());
            renderItems.Add (renderItem2.GetComponent<IItemRenderer>());
            while (renderItems.Count < itemCount) {
                RectTransform newOne = Instantiate (renderItem1);
                newOne.SetParent (container, false);
                newOne.localPosition = item1Pos + itemPositionOffset * renderItems.Count;
                renderItems.Add (newOne.GetComponent<IItemRenderer> ());
            }

            // _data starts as an empty list, so this lays out nothing unless setData already ran.
            if (_data != null) {
                fillData ();
            }
        }

        void Start () {
        }

        public void setData<T>(List<T> d) {
            if (d == null) {
                this._data = new List<object>();
            } else if (typeof (T) == typeof (object)) {
                // A List<object> is kept as the same list, not copied.
                this._data = d as List<object>;
            } else {
                _data = ObjectUtils.subList<T> (d);
            }

            // Clearing both makes the next layout rebind every renderer and drops any pending
            // showOptionAt.
            optionIndexToShowInvisibleOptionFirst = -1;
            lastOptionIndex = -1;

            if (!dataSetted) {
                return;
            }
            if (scrollSizeAxis == RectTransform.Axis.Vertical) {
                // Vertically the scroll position is kept unless it now lies past the end of the
                // new content; horizontally the view always returns to the start.
                float s = step * _data.Count + validMarginSize + contentSize;
                if (container.localPosition.y > 0 && container.localPosition.y > s - containerSize) {
                    scrollBar.value = 0;
                    container.localPosition = Vector3.zero;
                }
            } else {
                scrollBar.value = 0;
                container.localPosition = Vector3.zero;
            }
            fillData ();
        }

        private void fillData() {
            // Example: 20 items, step 50, item height 60 and contentSize 5 give 1000 + 10 + 5 =
            // 1015.
            height = step * _data.Count + validMarginSize + contentSize;
            container.SetSizeWithCurrentAnchors(scrollSizeAxis, Mathf.Max(0, height));

            int i = 0;
            int itemCount = renderItems.Count;
            for (; i < _data.Count; i++) {
                if (i >= itemCount) {
                    break;
                }
                IItemRenderer item = renderItems [i];
                item.setData (_data [i]);
                ((MonoBehaviour)item).gameObject.SetActive (true);
            }
            for (; i < itemCount; i++) {
                ((MonoBehaviour)renderItems [i]).gameObject.SetActive (false);
            }

            // Positions the renderers through the scroll handler, then retries a showOptionAt made
            // before data or layout was ready.
            onScrollValueChange (scrollBar.value);
            if (optionIndexToShowInvisibleOptionFirst > -1) {
                showOptionAt (optionIndexToShowInvisibleOptionFirst);
            }
        }

        private void onScrollValueChange(float aValue) {
            float validscroll;
            int topOptionIndex;
            if (scrollSizeAxis == RectTransform.Axis.Vertical) {
                float y = container.localPosition.y;
                // The offset is clamped to [0, height - containerSize], with the upper limit
                // applied only when the content is taller than the viewport.
                if (y < 0) {
                    y = 0;
                } else if (height > containerSize && container.localPosition.y > height - containerSize) {
                    y = height - containerSize;
                }
                validscroll = y - contentSize;
                // 从container的顶部开始的第1个屏幕外的数据index
                topOptionIndex = Mathf.Max((int)(validscroll / step), 0);
                if (container.localPosition.y < 0) {
                    topOptionIndex = 0;
                }
            } else {
                validscroll = container.localPosition.x + contentSize;
                topOptionIndex = Mathf.Abs((int)(validscroll / step));
                if (container.localPosition.x > 0) {
                    topOptionIndex = 0;
                }
            }
            bool dataChanged = false;
            // Renderers are rebound only when the first shown index changes; otherwise only their
            // positions move.
            if (lastOptionIndex != topOptionIndex) {
                lastOptionIndex = topOptionIndex;
                dataChanged = true;
            }
            
            int ir = 0;
            int iv = 0;
            int itemCount = renderItems.Count;
            int optionsCount = _data.Count;
            for (;ir < itemCount; ir++) {
                IItemRenderer item = renderItems [ir];
                RectTransform t = ((MonoBehaviour)item).transform as RectTransform;
                iv = ir + topOptionIndex;
                if (iv >= optionsCount) {
                    if (t.gameObject.activeSelf) {
                        t.gameObject.SetActive (false);
                    }
                    continue;
                }
                if (!t.gameObject.activeSelf) {
                    t.gameObject.SetActive (true);
                }
                if (dataChanged) {
                    item.setData (_data [iv]);
                }
                if (scrollSizeAxis == RectTransform.Axis.Vertical) {
                    // Puts renderer ir at the slot of data item iv: with step 50 and validscroll
                    // 130, -130 + 130 % 50 = -100 moves renderer 0 down two steps to item 2's
                    // place.
                    t.localPosition = new Vector3(item1Pos.x, item1Pos.y + itemPositionOffset.y * ir - validscroll + validscroll % step, 0);
                } else{
                    t.localPosition = new Vector3(item1Pos.x + itemPositionOffset.x * ir - validscroll + validscroll % step, item1Pos.y, 0);
                }
            }
            // showOptionAt clears the pending index before calling back here, so the chain stops
            // after one round.
            if (optionIndexToShowInvisibleOptionFirst > -1) {
                showOptionAt (optionIndexToShowInvisibleOptionFirst);
            }
        }

        public void showOptionAt(int index) {
            // Kept pending until Awake has run and a layout has set lastOptionIndex.
            optionIndexToShowInvisibleOptionFirst = index;

            if (!dataSetted || lastOptionIndex == -1) {
                return;
            }
            optionIndexToShowInvisibleOptionFirst = -1;
            // Content that fits, or an index whose offset would pass the end of the scroll range,
            // leaves the view as it is.
            if (height <= containerSize) {
                return;
            }

            float scroll = index * step + contentSize;
            if (scroll > height - containerSize) {
                return;
            }

            float scrollBarValue;
            if (scrollSizeAxis == RectTransform.Axis.Vertical) {
                // The vertical bar value is inverted, 1 meaning the top. Example: height 1015,
                // viewport 300, index 4, step 50, contentSize 5: a scroll of 205 out of a 715
                // range gives 1 - 205 / 715, about 0.71.
                scrollBarValue = 1f - (index * step + contentSize) / (height - containerSize);
                container.localPosition = new Vector3(container.localPosition.x, scroll, 0);
            } else {
                scrollBarValue = (index * step + contentSize) / (height - containerSize);
                container.localPosition = new Vector3(-scroll, container.localPosition.y, 0);
            }
            // Setting the bar may also reach onScrollValueChange through its listener; the direct
            // call lays out again even when the bar's value did not change.
            scrollBar.value = scrollBarValue;
            onScrollValueChange(scrollBarValue);
        }
    }
}
