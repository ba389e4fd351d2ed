/*
 * Builds two scenes of the built-in game in code: the licence screen and the menu. Each is made
 * under an inactive root, wired field by field, then switched on so its scripts wake with their
 * references set. The menu root carries the shared services. Its one canvas holds the background
 * effects, the copy templates under an inactive holder, and MainMenu with its title and three
 * buttons. Child, Label, Picture and Blank are the small builders everything goes through, and
 * every picture gets a blank sprite sized to its slot.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Host
{
    /// <summary>
    /// The built-in game's menu scene: MainMenu with the objects its fields name, the sound player
    /// and object pool it calls, and the background effects of the game's scenes, with blank art.
    /// </summary>
    public static class MenuScene
    {
        /// <summary>
        /// Canvas size in pixels. Positions below are reckoned from the centre in integer
        /// arithmetic, so Width / 2 is 960 and (Width + 200) / 2 is 1060.
        /// </summary>
        public const int Width = 1920, Height = 1080;

        /// <summary>
        /// The built-in game's first scene: the licence panel on its canvas. Its own Start hands on
        /// through CommonModel.LoginToLoadingScene to the menu.
        /// </summary>
        public static void BuildLicence()
        {
            var canvas = new GameObject("Canvas", typeof(RectTransform));
            // Off while the panel's fields are assigned, so ActiveLicensePanel wakes with its
            // button, input and message already in place.
            canvas.SetActive(false);
            canvas.AddComponent<Canvas>();
            canvas.AddComponent<GraphicRaycaster>();
            var panel = Child(canvas, "ActiveLicensePanel", 800, 400).AddComponent<ActiveLicensePanel>();
            // The button sits on a Label, so its child Text reads loginBtn and Show lists it.
            panel.loginBtn = Label(panel.gameObject, "loginBtn", 200, 60).AddComponent<Button>();
            panel.textInput = Child(panel.gameObject, "textInput", 400, 60).AddComponent<InputField>();
            // textMsg starts empty, and Show prints it only once the panel writes a message into
            // it.
            panel.textMsg = Child(panel.gameObject, "textMsg", 600, 40).AddComponent<Text>();
            canvas.SetActive(true);
        }

        public static void Build()
        {
            // Built inactive and woken at the end, as a loaded scene is: fields are set before Awake.
            var root = new GameObject("GameMenu");
            root.SetActive(false);
            root.AddComponent<Log>();
            root.AddComponent<AppRoot>();
            root.AddComponent<Globe.GameObjectPool>();
            // The clips are assigned while the root is off, so AudioPlayer has them when it wakes.
            root.AddComponent<AudioPlayer>().Audios = new[] { new AudioClip(aa.a.bc(), 1f), new AudioClip(aa.a.l(), 2f) };
            // The request spinner that AppRoot's socket tick asks for.
            SocketScene.Register();

            var canvas = Child(root, "Canvas", Width, Height);
            // Templates the scripts copy: active objects under an inactive holder.
            var templates = Child(canvas, "[templates]", 0, 0);
            // The inactive holder keeps SnowItem, Fireworks and ShiningStar from waking in the
            // templates themselves; a copy placed under an active parent wakes with its scripts.
            templates.SetActive(false);

            var background = Child(canvas, "Background", 100, 100);
            // 192 by 108 keeps the screen's 16:9 shape at a tenth of its size, on a 100 by 100
            // object.
            background.AddComponent<Image>().sprite = Blank(192, 108);
            background.AddComponent<BgUniformFill>();

            var cloud = Child(canvas, "Cloud", Width, 300).AddComponent<Cloud>();
            // These casts hold because Child gives every object a RectTransform.
            cloud.Cloud1 = Picture(cloud.gameObject, "Cloud1", Width, 300).transform as RectTransform;
            cloud.Cloud2 = Picture(cloud.gameObject, "Cloud2", Width, 300).transform as RectTransform;

            var movers = Child(canvas, "HorizontalMoveCloud", Width, 600).AddComponent<HorizontalMoveCloud>();
            movers.CloudSprites = new[] { Blank(400, 200), Blank(300, 150) };
            movers.InitCloud = Picture(movers.gameObject, "InitCloud", 400, 200).transform;

            var snow = Child(canvas, "SnowFall", Width, Height).AddComponent<SnowFall>();
            snow.SnowSprites = new[] { Blank(32, 32), Blank(24, 24) };
            snow.FarContainer = Child(snow.gameObject, "Far", Width, Height).transform;
            snow.SnowContainer = Child(snow.gameObject, "Near", Width, Height).transform;
            snow.Mask = Child(snow.gameObject, "Mask", Width, Height).AddComponent<Image>();
            snow.SnowPrefab = Picture(templates, "SnowItem", 32, 32);
            snow.SnowPrefab.AddComponent<SnowItem>();

            var fireworks = Child(canvas, "Fireworks", Width, Height).AddComponent<FireworksGroup>();
            fireworks.Clips = new[] { new VideoClip("firework", 2, 256, 256) };
            fireworks.FireworksPrefab = Child(templates, "Firework", 256, 256);
            fireworks.FireworksPrefab.AddComponent<RawImage>();
            fireworks.FireworksPrefab.AddComponent<VideoPlayer>();
            fireworks.FireworksPrefab.AddComponent<Fireworks>();

            // One star template serves both StarGroup and MainMenu.StarPrefabs.
            var star = Picture(templates, "Star", 40, 40);
            star.AddComponent<ShiningStar>();
            var stars = Child(canvas, "StarGroup", Width, Height).AddComponent<StarGroup>();
            stars.StarPrefabs = new[] { star };
            stars.Interval = 0.5f;

            var mover = Picture(canvas, "Character", 200, 200).AddComponent<MoveTargetHorizontal>();
            mover.LeftPosition = Child(canvas, "Left", 0, 0).transform;
            // Left and Right sit 1060 either side of centre, which is half the width plus 100,
            // half the 200-wide character. At either point the character's inner edge lies exactly
            // on the screen edge at 960, so it is just out of view.
            mover.LeftPosition.localPosition = new Vector3(-(Width + 200) / 2, 0, 0);
            mover.RightPosition = Child(canvas, "Right", 0, 0).transform;
            mover.RightPosition.localPosition = new Vector3((Width + 200) / 2, 0, 0);

            var loading = Child(canvas, "Loading", Width, 40).AddComponent<SceneLoading>();
            loading.HBD = Picture(loading.gameObject, "HBD", 40, 40).transform;
            // HBD starts at the left edge (-960) and Destination sits at the right edge (+960), so
            // the path between them spans the full 1920 width.
            loading.HBD.localPosition = new Vector3(-Width / 2, 0, 0);
            loading.Destination = Child(loading.gameObject, "Destination", 0, 0).transform;
            loading.Destination.localPosition = new Vector3(Width / 2, 0, 0);

            var menu = Child(canvas, "MainMenu", Width, Height).AddComponent<MainMenu>();
            menu.Title = Label(menu.gameObject, "Title", 800, 200).transform as RectTransform;
            menu.Title.localPosition = new Vector3(0, 300, 0);
            // The buttons sit at x -500, 0 and 500, all at y -200 set by GameButton, below the
            // title at y 300.
            menu.GameBtn1 = GameButton(menu.gameObject, "GameBtn1", -500);
            menu.GameBtn2 = GameButton(menu.gameObject, "GameBtn2", 0);
            menu.GameBtn3 = GameButton(menu.gameObject, "GameBtn3", 500);
            // Lists every object MainMenu scales: the title and the three buttons.
            menu.ScaleTweenObjects = new[] { menu.Title.transform, menu.GameBtn1.transform, menu.GameBtn2.transform, menu.GameBtn3.transform };
            menu.StarPrefabs = new[] { star };
            menu.StarContainer = Child(menu.gameObject, "Stars", Width, Height).transform;
            menu.GameSettingAdjustor = Label(menu.gameObject, "GameSettingAdjustor", 800, 600);
            // The settings adjustor starts hidden but is still built, so the field is set when
            // MainMenu wakes.
            menu.GameSettingAdjustor.SetActive(false);

            // Waking the root runs Awake on every active object built above, while the templates
            // holder stays off.
            root.SetActive(true);
        }

        static Button GameButton(GameObject parent, string name, float x)
        {
            // The Label's Text shows the button's name, so Show prints a line such as
            // GameMenu/Canvas/MainMenu/GameBtn1/Text: GameBtn1.
            var go = Label(parent, name, 400, 300);
            go.transform.localPosition = new Vector3(x, -200, 0);
            go.AddComponent<Image>();
            var particle = Child(go, "Particle", 0, 0).AddComponent<ParticleSystem>();
            // particle.main is a struct handle that writes through to its system, so setting
            // fields on this local copy changes the particle system itself.
            var main = particle.main;
            // With no play on wake and no loop, this is a one-second burst that plays only when
            // started from code.
            main.playOnAwake = false;
            main.loop = false;
            main.duration = 1f;
            return go.AddComponent<Button>();
        }

        /// <summary>An object whose text is its own name (the art's place).</summary>
        static GameObject Label(GameObject parent, string name, float width, float height)
        {
            var go = Child(parent, name, width, height);
            // The Text fills the object's size, and its path is the object's path plus /Text.
            Child(go, "Text", width, height).AddComponent<Text>().text = name;
            return go;
        }

        static GameObject Picture(GameObject parent, string name, int width, int height)
        {
            var go = Child(parent, name, width, height);
            // The sprite matches the slot's size; width and height are ints here because Texture2D
            // takes whole pixels.
            go.AddComponent<Image>().sprite = Blank(width, height);
            return go;
        }

        static GameObject Child(GameObject parent, string name, float width, float height)
        {
            // The RectTransform passed to the constructor replaces the Transform, so every object
            // built here is a UI object.
            var go = new GameObject(name, typeof(RectTransform));
            // Passing false keeps local values, so positions set later are relative to the parent.
            // With the new RectTransform's default centred anchors, the sizeDelta set next is the
            // object's full size, for example 800 by 400 for the licence panel.
            go.transform.SetParent(parent.transform, false);
            ((RectTransform)go.transform).sizeDelta = new Vector2(width, height);
            return go;
        }

        static Sprite Blank(int width, int height)
        {
            // The sprite covers the whole texture with a centred pivot; the texture's pixels are
            // left as the constructor made them.
            return Sprite.Create(new Texture2D(width, height), new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f));
        }
    }
}
