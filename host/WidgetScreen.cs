using System.Collections;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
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
    /// the game scene's round scripts, the scene tip, sound manager, effects, AssetsGC, RSAUtils, and
    /// the platform, selector, layer, cooldown, resize and loader-proxy helpers), each click doing that part's caller's call once, with a short text for show to read back.
    /// The round scripts are built here as their scene holds them, with blank art.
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
            Example(examples, "Popup", () => PopupUtils.GetInstance().ShowPopup(Popup, null, LayerType.LAYER_SECOND));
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
            // The free bundle the scene tip and the sound manager load their art from: a blank
            // placeholder where the program looks, holding a blank clip or sprite under each name.
            Directory.CreateDirectory(Path.GetDirectoryName(ResourceUtils.getFreePath));
            File.WriteAllBytes(ResourceUtils.getFreePath, new byte[0]);
            AssetBundle.Contents = (path, name, type) => type == typeof(AudioClip) ? new AudioClip(name, 1f) : type == typeof(Sprite) ? Blank(100, 40, name) : null;
            Example(examples, "SceneTip", () =>
            {
                SceneTip.ShowSceneTip(new SceneTipParams("tip/high", 2, 0.3f));
                SceneTip.ShowSceneTip(new SceneTipParams("tip/low", 1, 0.3f));
                root.GetComponent<AppRoot>().StartCoroutine(WatchSceneTip());
            });
            Example(examples, "AudioUtils", PlaySounds);
            Example(examples, "Effects", PlayEffects);
            Example(examples, "AssetsGC", () =>
            {
                var registered = new GameObject("registered");
                new GameObject("AssetsGC").AddComponent<AssetsGC>().RegisterGC(registered);
                new ModelBase().Event(aa.a.bg());
                Debug.Log("[widgets] assets gc: the registered object is " + (registered == null ? "gone" : "still there"));
            });
            Example(examples, "RSAUtils", () =>
            {
                var rsa = RSAUtils.getInstance();
                rsa.onRSAGenerate = () =>
                {
                    using (var key = new RSACryptoServiceProvider())
                    {
                        key.ImportParameters(rsa.param);
                        rsa.decodeAsy(key.Encrypt(Encoding.UTF8.GetBytes("rsa text"), false));
                    }
                };
                rsa.onRSADecode = (data, token) => Debug.Log("[widgets] rsa decoded: " + Encoding.UTF8.GetString(data));
                rsa.generate();
            });
            Example(examples, "PlatformUtils", () =>
            {
                var platform = PlatformUtils.GetInstance();
                Debug.Log("[widgets] platform isWin32 " + platform.isWin32 + ", isAndroid " + platform.isAndroid);
                platform.callPhone("10086");
                Debug.Log("[widgets] call phone tip: " + Object.FindObjectOfType<TipView>().GetComponentInChildren<Text>().text);
                platform.setClipboard("copied text");
                Debug.Log("[widgets] clipboard tip: " + Object.FindObjectOfType<TipView>().GetComponentInChildren<Text>().text);
            });
            Example(examples, "AndroidCallSelector", () => CallSelector(canvas));
            Example(examples, "LayerUtils", () =>
            {
                var view = new GameObject("LayerView", typeof(RectTransform)).transform;
                LayerUtils.setLayer(view, LayerUtils.LAYER_TIP);
                Debug.Log("[widgets] layer view under " + view.parent.name);
                try
                {
                    LayerUtils.setLayer(view, "LAYER_TOP");
                }
                catch (System.Exception e)
                {
                    Debug.Log("[widgets] layer refused: " + e.Message);
                }
            });
            Example(examples, "MonoBehaviourWithCD", () =>
            {
                var cd = new GameObject("CoolDown").AddComponent<MonoBehaviourWithCD>();
                cd.StartCD();
                Debug.Log("[widgets] cooling down at once: " + cd.isCDing);
                TimerUtils.getInstance().StartTimer(cd.CD + 0.1f, () =>
                {
                    Debug.Log("[widgets] cooling down after " + cd.CD + " s: " + cd.isCDing);
                    cd.ClearCD();
                });
            });
            Example(examples, "RectTransformResizeListener", () =>
            {
                // A size fitter over a layout element resizes the rect, as a layout pass does.
                var rect = Node(canvas, "Resized", 100, 40, 0, 0);
                var element = rect.AddComponent<LayoutElement>();
                rect.AddComponent<ContentSizeFitter>().horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
                rect.AddComponent<RectTransformResizeListener>().OnResizeCallback = go => Debug.Log("[widgets] resized to width " + ((RectTransform)go.transform).sizeDelta.x);
                foreach (var width in new[] { 200f, 300f })
                {
                    element.preferredWidth = width;
                    LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)rect.transform);
                }
            });
            Example(examples, "AssetLoaderProxy", () =>
            {
                var file = Path.Combine(Engine.RuntimeFolder, "example-asset.txt");
                File.WriteAllText(file, "asset text");
                AssetLoaderUtils.get().loadText("file://" + file, (option, asset) => Debug.Log("[widgets] loaded " + asset), null, null, AssetLoaderProxy.Instance());
                root.GetComponent<AppRoot>().StartCoroutine(WatchLoader());
            });
        }

        /// <summary>Prints each tip the scene tip shows, then that it hid itself.</summary>
        static IEnumerator WatchSceneTip()
        {
            var image = Object.FindObjectOfType<SceneTip>().transform.Find("tip_bg").GetComponent<Image>();
            Sprite shown = null;
            while (SceneTip.IsSceneTipActive)
            {
                if (image.sprite != shown) Debug.Log("[widgets] scene tip shows " + (shown = image.sprite).name);
                yield return null;
            }
            Debug.Log("[widgets] scene tip hidden");
        }

        /// <summary>The selector shown as the canvas's first child, hidden, then shown again; prints its state after each.</summary>
        static void CallSelector(GameObject canvas)
        {
            var templates = Node(canvas, "[templates]", 0, 0, 0, 0);
            templates.SetActive(false);
            var caller = canvas.AddComponent<AndroidCallSelector>();
            caller.SelectorRootCanvas = canvas.GetComponent<Canvas>();
            caller.VideoSelectorPrefab = Label(Node(templates, "VideoSelector", 400, 300, 0, 0), "video selector");
            caller.CallSelector("call");
            var selector = canvas.transform.GetChild(0).gameObject;
            Debug.Log("[widgets] selector " + selector.name + " first child, active " + selector.activeSelf);
            caller.CloseSelector("close");
            Debug.Log("[widgets] selector closed, active " + selector.activeSelf);
            caller.CallSelector("call");
            Debug.Log("[widgets] selector called again, same one " + (canvas.transform.GetChild(0).gameObject == selector) + ", active " + selector.activeSelf);
        }

        /// <summary>Prints the loader panel's text as the load starts, then that it hid.</summary>
        static IEnumerator WatchLoader()
        {
            var view = LoaderProxyView.createLoaderProxyView();
            Debug.Log("[widgets] loader panel active " + view.gameObject.activeSelf + ": " + view.transform.Find("text").GetComponent<Text>().text);
            while (view.gameObject.activeSelf) yield return null;
            Debug.Log("[widgets] loader panel hidden");
        }

        /// <summary>Music fading in, one sound, two sounds in turn; prints the music once faded in.</summary>
        static void PlaySounds()
        {
            var audio = AudioUtils.getIntance();
            audio.playBackgroundMusic(ResourceUtils.HALL);
            audio.playSoundEffect(ResourceUtils.LOGIN);
            audio.playMultiSoundEffects(new[] { ResourceUtils.LOGIN, ResourceUtils.HALL }, () => Debug.Log("[widgets] both sounds played"));
            var sources = GameObject.Find("backgroundGameObject").GetComponents<AudioSource>();
            Debug.Log("[widgets] sound playing: " + sources[1].isPlaying);
            TimerUtils.getInstance().StartTimer(1.2f, () => Debug.Log("[widgets] music " + sources[0].clip.name + " at volume " + sources[0].volume));
        }

        /// <summary>
        /// The three effects on blank art and a clip whose events name the animation state's two
        /// handlers, each played once; prints the keyframe, completion and handler lines that fire.
        /// The sprite effects' animators send no clip events: their end event's name is hidden.
        /// </summary>
        static void PlayEffects()
        {
            var sprite = Animated("SpriteEffect", new AnimationClip("burst", 1f));
            sprite.GetComponent<Animator>().fireEvents = false;
            sprite.AddComponent<SpriteEffect>().CompleteCallback = go => Debug.Log("[widgets] sprite effect done");
            var keyed = Animated("SpriteEffectWithCallback", new AnimationClip("walk", 1f));
            keyed.GetComponent<Animator>().fireEvents = false;
            var walk = keyed.AddComponent<SpriteEffectWithCallback>();
            walk.addKeyframe(0.5f, (self, arg) => Debug.Log("[widgets] sprite keyframe " + arg), "half");
            walk.completeHandler = self => Debug.Log("[widgets] sprite effect with callback done");
            var sparks = new GameObject("ParticleEffect");
            sparks.SetActive(false);
            var main = sparks.AddComponent<ParticleSystem>().main;
            main.duration = 1f;
            var particles = sparks.AddComponent<ParticleEffect>();
            particles.AutoDestroy = true;
            particles.addKeyframe(0.5f, (self, arg) => Debug.Log("[widgets] particle keyframe " + arg), "half");
            particles.completeHandler = self => Debug.Log("[widgets] particle effect done");
            sparks.SetActive(true);
            var clip = new AnimationClip("spell", 1f);
            clip.AddEvent(new AnimationEvent { time = 0.5f, functionName = "AnimationSpellEventHandler", stringParameter = "spell" });
            clip.AddEvent(new AnimationEvent { time = 1f, functionName = "AnimationEndHandler", stringParameter = "end" });
            var state = Animated("AnimationEventState", clip).AddComponent<AnimationEventState>();
            state.animationEventHandler = p => Debug.Log("[widgets] animation event hands on " + p);
            state.animationEndHandler = p => Debug.Log("[widgets] animation end hands on " + p);
        }

        static GameObject Animated(string name, AnimationClip clip)
        {
            var go = new GameObject(name);
            go.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController(clip.name, clip);
            return go;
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
