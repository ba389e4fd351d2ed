using component;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The widgets' part of the scenes: the alert window that Alert.Create loads, and each
    /// component/ control as a screen holds it (the named children its Awake looks up, blank art)
    /// under a "Widgets" canvas. Nothing in the lobby places a widget; screens and tests call these.
    /// Each control is built inactive and then switched on, so it wakes as a loaded scene does.
    /// </summary>
    public static partial class WidgetScene
    {
        public const string AlertWindow = "prefab/component/alertWindow";

        public static void Build()
        {
            PanelScene.Prefab(AlertWindow, go =>
            {
                Node(go, "modal", 1920, 1080, 0, 0).AddComponent<Image>();
                Node(go, "title", 400, 40, 0, 120).AddComponent<Text>();
                Node(go, "content", 400, 160, 0, 20).AddComponent<Text>();
                foreach (var b in new[] { "OK:ok", "Cancel:cancel", "Yes:yes", "No:no" })
                    Node(Button(go, "btn" + b.Split(':')[0], 100, 40, 0, -100), b.Split(':')[1] + "Label", 100, 40, 0, 0).AddComponent<Text>();
                Node(go, "checkbox", 30, 30, -180, -60).AddComponent<Toggle>();
                go.AddComponent<Alert>();
            });
        }

        /// <summary>Month grid: year and month buttons, the title, one weekday label and one day cell.</summary>
        public static DateChooser DateChooser()
        {
            var root = Root("DateChooser", 280, 300);
            foreach (var b in new[] { "btnPre", "btnNext", "btnIncYear", "btnDecYear" })
                Button(root, b, 30, 30, 0, 130);
            Node(root, "dayText", 120, 30, 0, 130).AddComponent<Text>();
            Node(root, "dayTest", 40, 30, -120, 100).AddComponent<Text>();
            var day = Node(root, "day", 40, 30, -120, 70);
            day.AddComponent<Image>();
            day.AddComponent<Button>();
            Node(day, "label", 40, 30, 0, 0).AddComponent<Text>();
            day.AddComponent<DateItemRenderer>();
            return Wake(root.AddComponent<DateChooser>());
        }

        /// <summary>Menu: one item row (40 high, 10 below the top) and a separator line.</summary>
        public static MenuListView MenuList()
        {
            var root = Root("Menu", 160, 100);
            TopLeft(Row(root, "item", 160, 40, 0, -10));
            var line = Node(root, "line", 160, 2, 0, 0);
            line.AddComponent<Image>();
            var menu = root.AddComponent<MenuListView>();
            menu.seperator = (RectTransform)line.transform;
            return Wake(menu);
        }

        /// <summary>Stepper: two repeat buttons around an input field.</summary>
        public static NumericStepper Stepper()
        {
            var root = Root("Stepper", 200, 40);
            foreach (var b in new[] { "Button_plus", "Button_minus" })
                Button(root, b, 40, 40, b == "Button_plus" ? 80 : -80, 0).AddComponent<RepeatButton>();
            var field = Node(root, "InputField", 100, 40, 0, 0);
            field.AddComponent<Image>();
            field.AddComponent<InputField>().textComponent = Node(field, "Text", 100, 40, 0, 0).AddComponent<Text>();
            return Wake(root.AddComponent<NumericStepper>());
        }

        /// <summary>Pager: previous, next, first and last buttons and the page text.</summary>
        public static PageButtonView Pager()
        {
            var root = Root("Pager", 300, 40);
            foreach (var b in new[] { "Button_first", "Button_plus", "Button_minus", "Button_last" })
                Button(root, b, 40, 40, 0, 0);
            Node(root, "Page_text", 80, 40, 0, 0).AddComponent<Text>();
            return Wake(root.AddComponent<PageButtonView>());
        }

        /// <summary>
        /// Virtual list in a scroll view (top-left pivots, as Unity's Scroll View makes them): a
        /// 300 long viewport, a content, a scrollbar and two template rows 50 apart, the first 10
        /// from the start.
        /// </summary>
        public static ScrollListView ScrollList(bool horizontal)
        {
            var root = Root(horizontal ? "HScrollList" : "ScrollList", horizontal ? 300 : 200, horizontal ? 100 : 300);
            var size = ((RectTransform)root.transform).sizeDelta;
            var viewport = TopLeft(Node(root, "Viewport", size.x, size.y, 0, 0));
            var content = TopLeft(Node(viewport, "Content", horizontal ? 0 : size.x, horizontal ? size.y : 0, 0, 0));
            for (int i = 0; i < 2; i++)
                TopLeft(Row(content, "row" + (i + 1), horizontal ? 50 : size.x, horizontal ? size.y : 50, horizontal ? 10 + 50 * i : 0, horizontal ? 0 : -10 - 50 * i));
            var bar = Node(root, "Scrollbar", 20, 20, 0, 0).AddComponent<Scrollbar>();
            bar.direction = horizontal ? Scrollbar.Direction.LeftToRight : Scrollbar.Direction.BottomToTop;
            var scroll = root.AddComponent<ScrollRect>();
            scroll.viewport = (RectTransform)viewport.transform;
            scroll.content = (RectTransform)content.transform;
            scroll.horizontal = horizontal;
            scroll.vertical = !horizontal;
            scroll.movementType = ScrollRect.MovementType.Clamped;
            if (horizontal) scroll.horizontalScrollbar = bar; else scroll.verticalScrollbar = bar;
            return Wake(root.AddComponent<ScrollListView>());
        }

        /// <summary>Tab bar: two toggles 100 apart in one toggle group, the first on.</summary>
        public static Tabbar Tabbar()
        {
            var root = Root("Tabbar", 300, 40);
            var group = root.AddComponent<ToggleGroup>();
            for (int i = 0; i < 2; i++)
            {
                var tab = Node(root, "tab" + i, 100, 40, 100 * i, 0);
                tab.AddComponent<Image>();
                var toggle = tab.AddComponent<Toggle>();
                toggle.isOn = i == 0;
                toggle.group = group;
                Node(tab, "label", 100, 40, 0, 0).AddComponent<Text>();
            }
            return Wake(root.AddComponent<Tabbar>());
        }

        /// <summary>An inactive control under the Widgets canvas, made anew each time.</summary>
        static GameObject Root(string name, float w, float h)
        {
            var canvas = GameObject.Find("Widgets");
            if (canvas == null)
            {
                canvas = new GameObject("Widgets", typeof(RectTransform));
                canvas.AddComponent<Canvas>();
            }
            var root = Node(canvas, name, w, h, 0, 0);
            root.SetActive(false);
            return root;
        }

        static T Wake<T>(T widget) where T : Component
        {
            widget.gameObject.SetActive(true);
            return widget;
        }

        static GameObject Node(GameObject parent, string name, float w, float h, float x, float y)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent.transform, false);
            ((RectTransform)go.transform).sizeDelta = new Vector2(w, h);
            go.transform.localPosition = new Vector3(x, y, 0);
            return go;
        }

        static GameObject TopLeft(GameObject go)
        {
            ((RectTransform)go.transform).pivot = new Vector2(0, 1);
            return go;
        }

        static GameObject Button(GameObject parent, string name, float w, float h, float x, float y)
        {
            var go = Node(parent, name, w, h, x, y);
            go.AddComponent<Image>();
            go.AddComponent<Button>();
            return go;
        }

        /// <summary>A menu row: the program's item renderer over a text.</summary>
        static GameObject Row(GameObject parent, string name, float w, float h, float x, float y)
        {
            var go = Node(parent, name, w, h, x, y);
            go.AddComponent<Image>();
            Node(go, "label", w, h, 0, 0).AddComponent<Text>();
            go.AddComponent<MenuListItemRenderer>();
            return go;
        }
    }
}
