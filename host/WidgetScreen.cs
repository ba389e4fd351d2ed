using System.Linq;
using common;
using component;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The examples screen ("widgets"): a button for each part that no screen of the program
    /// places (the component/ widgets, the broadcast, tip, popup and effect panel of the framework,
    /// the game scene's round scripts), each click doing that part's caller's call once, with a
    /// short text for show to read back. The round scripts are built here as their scene holds
    /// them, with blank art.
    /// </summary>
    public static partial class WidgetScene
    {
        public const string Popup = "example/popup";
        public const string Panel = "example/panel";

        public static void BuildScreen()
        {
            var root = new GameObject("WidgetExamples");
            root.AddComponent<Log>();
            root.AddComponent<AppRoot>();
            PanelScene.Build();
            SocketScene.Register();
            Build();
            PanelScene.Prefab(Popup, go => Label(go, "popup text"));
            PanelScene.Prefab(Panel, go =>
            {
                go.AddComponent<Image>();
                Label(go, "panel text");
                Label(Button(go, "Close", 100, 40, 0, -100), "Close");
            });

            var canvas = new GameObject("Canvas", typeof(RectTransform));
            canvas.AddComponent<Canvas>();
            var examples = Node(canvas, "Examples", 200, 800, -800, 0);
            Example(examples, "Alert", () => Alert.Create("alert text", answer => Debug.Log("[widgets] alert answered " + answer), Alert.YES | Alert.NO));
            Example(examples, "DateChooser", () => DateChooser());
            Example(examples, "MenuList", () => MenuList().setData(new[] { "Start", "Stop", "Quit" }.Select(l => new MenuListOption(l)).ToList()));
            Example(examples, "Stepper", () => Stepper());
            Example(examples, "Pager", () => Pager().setPage(0, 3));
            Example(examples, "ScrollList", () => ScrollList(false).setData(Enumerable.Range(0, 20).Select(i => new MenuListOption("Item " + i)).ToList()));
            Example(examples, "Tabbar", () => Tabbar().TabNames = new[] { "Games", "Prizes" });
            Example(examples, "Broadcast", () => BrocastView.showBroadcast(new BrocastOption("broadcast text")));
            Example(examples, "Tip", () => TipView.ShowTextTip("tip text"));
            Example(examples, "Popup", () => PopupUtils.etl().etn(Popup, null, LayerType.LAYER_SECOND));
            Example(examples, "Panel", OpenPanel);
            Example(examples, "RoundStart", () => RoundIntro());
            Example(examples, "GameOver", () => GameOver());
            Example(examples, "Score", () =>
            {
                var score = Score();
                score.UpdateScoreView(42);
                Debug.Log("[widgets] score " + string.Concat(score.GetComponentsInChildren<SpriteRenderer>().Select(r => r.sprite.name)));
            });
            Example(examples, "FishGift", () =>
            {
                var gift = new FishGiftData(new proto.p_fish_info { id = 7, name = "Golden carp king" });
                var reward = new FishGiftReward { id = gift.fischID, name = gift.fishName };
                Debug.Log("[widgets] fish gift reward " + reward.id + ": " + reward.name);
            });
        }

        /// <summary>
        /// The round intro: a full-screen backdrop, the two lights, and the "Round" and index
        /// markers (each text is the art's place) with three index sprites.
        /// </summary>
        public static CommonGameStart RoundIntro()
        {
            var root = Root("CommonGameStart", 1920, 1080);
            root.AddComponent<Image>();
            var start = root.AddComponent<CommonGameStart>();
            start.TopLight = (RectTransform)Node(root, "TopLight", 400, 20, 0, 200).transform;
            start.BottomLight = (RectTransform)Node(root, "BottomLight", 400, 20, 0, -200).transform;
            var rounds = Node(root, "Rounds", 400, 100, 0, 0);
            start.Rounds = new[] { "Round", "Index" }.Select((n, i) => (RectTransform)Label(Node(rounds, n, 120, 80, 140 * i - 70, 0), n).transform).ToArray();
            start.Rounds[1].gameObject.AddComponent<Image>();
            start.RoundIndexSprites = new[] { Blank(60, 80, "1"), Blank(70, 80, "2"), Blank(80, 80, "3") };
            return Wake(start);
        }

        /// <summary>Game over: a full-screen backdrop and its title, the first child, pulsing.</summary>
        public static CommonGameOver GameOver()
        {
            var root = Root("CommonGameOver", 1920, 1080);
            root.AddComponent<Image>();
            Label(Node(root, "Title", 800, 200, 0, 0), "Title").AddComponent<Image>();
            return Wake(root.AddComponent<CommonGameOver>());
        }

        /// <summary>Score: a sprite sheet of the digits, "+" and "-" (sprites named so) over one digit renderer.</summary>
        public static ScoreSheet Score()
        {
            var root = Root("Score", 200, 40);
            var sheet = root.AddComponent<SpriteSheet>();
            sheet.sprites = "0123456789+-".Select(c => Blank(20, 30, c.ToString())).ToArray();
            Node(root, "digit", 20, 30, 0, 0).AddComponent<SpriteRenderer>().sprite = sheet.sprites[0];
            return Wake(root.AddComponent<ScoreSheet>());
        }

        /// <summary>Opens the example panel with a fade; its Close button fades it out and closes it.</summary>
        static void OpenPanel()
        {
            var option = new PanelOpenOption(Panel, null, true, PanelEffectType.alphaFadeIn, PanelEffectType.alphaFadeOut);
            var panel = LayerManager.GetInstance().OpenPanel(option, null, LayerType.LAYER_SECOND);
            panel.transform.Find("Close").GetComponent<Button>().onClick.AddListener(() => LayerManager.GetInstance().ClosePanel(option));
        }

        /// <summary>A button of the examples column, labelled with its name.</summary>
        static void Example(GameObject column, string name, UnityAction onClick)
        {
            var button = Button(column, name, 200, 40, 0, 380 - 50 * column.transform.childCount);
            Label(button, name);
            button.GetComponent<Button>().onClick.AddListener(onClick);
        }

        /// <summary>An object with a child "Text" holding that text.</summary>
        static GameObject Label(GameObject go, string text)
        {
            Node(go, "Text", ((RectTransform)go.transform).sizeDelta.x, 40, 0, 0).AddComponent<Text>().text = text;
            return go;
        }

        static Sprite Blank(int width, int height, string name)
        {
            var sprite = Sprite.Create(new Texture2D(width, height), new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f));
            sprite.name = name;
            return sprite;
        }
    }
}
