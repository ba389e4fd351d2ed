/*
 * Tests the panel system through the test runtime: LayerManager opens panels built by
 * Host.PanelScene.Prefab onto named layers, plays open and close effects through a queue held by
 * PanelEffectUtil, and masks modal panels. AssetLoaderUtils and MultiLoaderUtils load assets with
 * retry caps and report to proxy objects, and PopupUtils and LoaderProxyView show loads in
 * progress. CanvasRaycaster subclasses check how clicks and pixel hit tests pick a canvas by
 * sorting layer, order and opaque pixels. Start must run first in each test, because it brings up
 * the runtime, registers the prefabs and initialises the layers that every other step uses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using common;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace GameCenter.Tests
{
    public class PanelTests
    {
        /// <summary>
        /// Shared by ModalPanel and SubPanel, so the modal closes itself by this path and the sub
        /// panel is bound to it.
        /// </summary>
        const string Modal = "test/modal_panel";

        /// <summary>
        /// The lobby as the host builds it, and the two calls Scenes.cs and AppRoot make
        /// (PanelScene.Build, LayerManager.Init) made again: Build is skipped once its views are
        /// registered and Init ignores a second call.
        /// </summary>
        static LayerManager Start()
        {
            Runtime.Start();
            // The loader view's prefab being loadable is the sign that PanelScene.Build already
            // ran in this runtime.
            if (Resources.Load(aa.StringConst.UI_PANEL_LOADERASSET) == null) Host.PanelScene.Build();
            // The second Init is ignored by LayerManager, so this line only matters when the
            // runtime has not initialised the layers yet.
            LayerManager.GetInstance().Init(Screen.width, Screen.height);
            Engine.Step(0.02f);
            return LayerManager.GetInstance();
        }

        /// <summary>A blank panel prefab: one image, so it has a renderer to fade.</summary>
        static void Panel(string path, Action<GameObject> build = null)
        {
            // Registers a prefab under the path; every panel gets an Image, and the optional
            // callback adds the components a test needs.
            Host.PanelScene.Prefab(path, go =>
            {
                go.AddComponent<Image>();
                build?.Invoke(go);
            });
        }

        /// <summary>
        /// LayerManager names each layer object after the enum's text, so LayerType.LAYER_SECOND
        /// finds the object called "LAYER_SECOND".
        /// </summary>
        static Transform Layer(LayerType layer) { return LayerManager.GetInstance().GetLayer(layer.ToString()).transform; }

        class ModalPanel : MonoBehaviour, IModalPanel
        {
            public int backKeys;
            /// <summary>
            /// Counts mask clicks and then closes the panel by its path, which also closes the sub
            /// panel tied to Modal.
            /// </summary>
            public void BackKeyDown() { backKeys++; LayerManager.GetInstance().ClosePanelByName(Modal); }
            // LayerManager takes the mask's colour and alpha from these two.
            public uint priority { get { return 0x336699; } }
            public float topdownoffset { get { return 0.5f; } }
        }

        class SubPanel : MonoBehaviour, ISubPanel
        {
            /// <summary>
            /// The sub panel names Modal as its semaphore, so closing the modal also closes it.
            /// </summary>
            public string[] semaphores { get { return new[] { Modal }; } }
        }

        [Fact]
        public void PanelOpensWithItsEffectOntoItsLayerAndClosesBack()
        {
            var layers = Start();
            Panel("test/fade_panel");
            var option = new PanelOpenOption("test/fade_panel", null, true, PanelEffectType.alphaFadeIn, PanelEffectType.alphaFadeOut);
            var panel = layers.OpenPanel(option, null, LayerType.LAYER_SECOND);
            Assert.Same(Layer(LayerType.LAYER_SECOND), panel.transform.parent);
            // The fade-in starts the renderer's alpha at 0, and after 0.3 s it reaches 1.
            Assert.Equal(0f, panel.GetComponent<CanvasRenderer>().GetAlpha());
            Engine.Run(0.3f);
            Assert.Equal(1f, panel.GetComponent<CanvasRenderer>().GetAlpha());

            layers.ClosePanel(option);
            Engine.Run(0.1f);
            // The fade-out is still running at 0.1 s, so the panel counts as showing until the
            // effect ends and the panel is removed.
            Assert.True(layers.IsPanelShowing("test/fade_panel"));
            Engine.Run(0.2f);
            Assert.Null(layers.GetPanel("test/fade_panel"));
            // Closing destroys the instance, so the layer is left with no children.
            Assert.Equal(0, Layer(LayerType.LAYER_SECOND).childCount);
        }

        [Fact]
        public void ModalPanelTakesTheMaskClickAndItsSubPanelClosesWithIt()
        {
            var layers = Start();
            Panel(Modal, go => go.AddComponent<ModalPanel>());
            Panel("test/sub_panel", go => go.AddComponent<SubPanel>());
            var modal = layers.OpenPanel<ModalPanel>(new PanelOpenOption(Modal), null, LayerType.LAYER_MODAL);
            layers.OpenPanel(new PanelOpenOption("test/sub_panel"), null, LayerType.LAYER_SECOND);
            var mask = Host.Scenes.Find("LAYER_MODAL/" + aa.a.bed());
            // The mask's colour is read from the modal panel's priority and topdownoffset, as
            // worked out on ModalPanel.
            Assert.Equal(new Color(0.2f, 0.4f, 0.6f, 0.5f), mask.GetComponent<Image>().color);

            // The mask sits under LAYER_MODAL, and clicking it calls BackKeyDown once, which
            // closes both panels.
            Assert.True(Host.Scenes.Click("LAYER_MODAL/" + aa.a.bed()));
            Assert.Equal(1, modal.backKeys);
            Assert.Null(layers.GetPanel(Modal));
            Assert.Null(layers.GetPanel("test/sub_panel"));
            // The mask fades out and then leaves, so it catches no later click.
            Engine.Run(0.3f);
            Assert.False(mask.activeSelf);
        }

        [Fact]
        public void AssetGroupLoadsWithItsProgressViewShownAndHidden()
        {
            var layers = Start();
            Panel("test/big_panel");
            var preloads = new[] { "test/asset1", "test/asset2", "test/asset3" };
            foreach (var path in preloads) Panel(path);
            // LoadPanel loads the three preloads and the panel itself before showing anything, so
            // the panel stays absent while the progress view is up.
            layers.LoadPanel(new PanelOpenOption("test/big_panel", preloads), null, LayerType.LAYER_SECOND);
            var view = layers.GetPanel(aa.StringConst.UI_PANEL_LOADERASSET);
            Assert.False(view.activeSelf);

            // Four loads take longer than the view's 0.1 s, so it shows; then it stays its 0.3 s.
            Assert.True(Engine.RunUntil(() => view.activeSelf, 1f));
            // The progress view is placed on the modal layer so it covers the panel layers below.
            Assert.Same(Layer(LayerType.LAYER_MODAL), view.transform.parent);
            Assert.Null(layers.GetPanel("test/big_panel"));
            Assert.True(Engine.RunUntil(() => layers.IsPanelShowing("test/big_panel"), 1f));
            Assert.False(view.activeSelf);
        }

        [Fact]
        public void EffectQueuedBehindAnotherPlaysWhenTheFirstEnds()
        {
            var layers = Start();
            Panel("test/scale_panel");
            Panel("test/second_panel");
            var first = layers.OpenPanel(new PanelOpenOption("test/scale_panel", null, true, PanelEffectType.scaleUp), null, LayerType.LAYER_SECOND);
            layers.OpenPanel(new PanelOpenOption("test/second_panel", null, true, PanelEffectType.alphaFadeIn), null, LayerType.LAYER_SECOND);
            // The second open waits behind the running scaleUp, so no instance exists yet, and
            // 0.25 s later there is still none.
            Assert.Null(layers.GetPanel("test/second_panel"));
            Engine.Run(0.25f);
            Assert.Null(layers.GetPanel("test/second_panel"));
            Assert.True(Engine.RunUntil(() => layers.GetPanel("test/second_panel") != null, 1f));
            // By the time the second panel appears, the first effect has finished and left its
            // panel at full scale.
            Assert.Equal(Vector3.one, first.transform.localScale);
        }

        [Theory]
        [InlineData(PanelEffectType.movebottom, PanelEffectType.moveleft)]
        [InlineData(PanelEffectType.slidetop, PanelEffectType.slideright)]
        [InlineData(PanelEffectType.blurScale, PanelEffectType.blurScale)]
        [InlineData(PanelEffectType.scaleUp, PanelEffectType.scaleDown)]
        public void EffectOpensAndClosesItsPanelAndFreesTheQueue(PanelEffectType open, PanelEffectType close)
        {
            var layers = Start();
            Panel("test/effect_panel");
            var option = new PanelOpenOption("test/effect_panel", null, true, open, close);
            layers.OpenPanel(option, null, LayerType.LAYER_SECOND);
            // The panel's open operation leaves the effect queue once its effect is done, which is
            // when the end position and scale can be read.
            Assert.True(Engine.RunUntil(() => !PanelEffectUtil.Instance.CheckPanelResourceLoadOpOf("test/effect_panel"), 2f));
            var panel = layers.GetPanel("test/effect_panel").transform;
            // Every pair, whether it moves, slides, blurs or scales, must end with the panel at
            // its home position, zero, and scale one.
            Assert.Equal(Vector3.zero, panel.localPosition);
            Assert.Equal(Vector3.one, panel.localScale);
            layers.ClosePanel(option);
            Assert.True(Engine.RunUntil(() => layers.GetPanel("test/effect_panel") == null, 2f));
            // The close operation also has to leave the queue, or it would hold up the next
            // panel's effect.
            Assert.True(Engine.RunUntil(() => !PanelEffectUtil.Instance.CheckPanelResourceLoadOpOfCloseState("test/effect_panel"), 1f));
        }

        [Fact]
        public void FailedLoadIsRetriedUpToItsCap()
        {
            Start();
            var loader = AssetLoaderUtils.get();
            int errors = 0;
            // Each attempt from 1 to the cap is accepted with a positive id and fails through the
            // error callback, one failure per attempt.
            for (int i = 1; i <= AssetLoaderUtils.MAX_ASSET_LOADER_COMMON_LOAD_COUNT; i++)
            {
                Assert.True(loader.loadAssetByUrl("test/missing", null, null, (o, e) => errors++) > 0);
                Assert.True(Engine.RunUntil(() => errors == i, 1f));
            }
            // Past the cap the url is refused at once.
            Assert.Equal(-1, loader.loadAssetByUrl("test/missing", null, null, (o, e) => errors++));
            Assert.Equal(AssetLoaderUtils.MAX_ASSET_LOADER_COMMON_LOAD_COUNT + 1, errors);
        }

        class Proxy : IAssetLoaderProxy
        {
            /// <summary>
            /// Every progress value the loader reports is recorded, so a test can check the last
            /// one.
            /// </summary>
            public readonly List<float> progress = new List<float>();
            public float unpackProgress { get { return 0f; } }
            public float close;
            public int completed;
            /// <summary>
            /// The value returned as downloadProgress is the point where the loader treats the
            /// progress display as closed; the half-download test sets it to 0.4.
            /// </summary>
            public float downloadProgress { get { return close; } }
            public void AssetLoadStart(AssetLoaderOption a) { }
            public void AssetLoadProgress(AssetLoaderOption a, float f) { progress.Add(f); }
            public void AssetLoadComplete(AssetLoaderOption a) { completed++; }
            public void AssetLoadError(AssetLoaderOption a) { }
        }

        [Fact]
        public void LoaderProxyGetsTheLoadsProgressNotItsTime()
        {
            Start();
            Panel("test/asset");
            var proxy = new Proxy();
            AssetLoaderUtils.get().loadAssetByUrl("test/asset", null, null, null, proxy);
            Assert.True(Engine.RunUntil(() => AssetLoaderUtils.get().isLoaded("test/asset"), 1f));
            // The last progress value reported is 1, tied to the load being done and not to time
            // passed.
            Assert.Equal(1f, proxy.progress[proxy.progress.Count - 1]);
        }

        [Fact]
        public void LoaderWhoseProgressDisplayClosedEarlyStillCompletes()
        {
            Start();
            // A loopback listener on a free port plays the HTTP server, so the test controls when
            // each part of the body is sent.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var rest = new ManualResetEventSlim();
            // Half the body at once, the rest once the test has seen the display closed.
            Task.Run(() =>
            {
                using (var client = listener.AcceptTcpClient())
                {
                    var stream = client.GetStream();
                    var reader = new StreamReader(stream);
                    // Reads the request up to the blank line that ends its headers before
                    // replying.
                    while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                    // Content-Length says 4 bytes, but only "ab" is sent, so the client is half
                    // way through when the progress reaches the 0.4 set below.
                    var half = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 4\r\n\r\nab");
                    stream.Write(half, 0, half.Length);
                    // Holds back the rest until the test has seen AssetLoadComplete, waiting at
                    // most 10 s.
                    rest.Wait(10000);
                    stream.Write(Encoding.ASCII.GetBytes("cd"), 0, 2);
                }
            });
            var proxy = new Proxy { close = 0.4f };
            object loaded = null;
            var url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/half";
            AssetLoaderUtils.get().loadAssetByUrl(url, (o, asset) => loaded = asset, null, null, proxy);
            // The proxy's completion comes while half the body is still missing, because progress
            // has passed the proxy's close value.
            Assert.True(Runtime.UntilReal(() => proxy.completed == 1, 10));
            rest.Set();
            Assert.True(Runtime.UntilReal(() => loaded != null, 5));
            // The load itself still finishes with the whole body, and the proxy is not told a
            // second time.
            Assert.Equal("abcd", loaded);
            Assert.Equal(1, proxy.completed);
            listener.Stop();
        }

        class MultiProxy : IMultiLoaderProxy
        {
            public readonly List<string> started = new List<string>();
            public float unpackProgress { get { return 0.01f; } }
            public float downloadProgress { get { return 0f; } }
            public void Start(string s) { started.Add(s); }
            public void Progress(float progress, int currentIndex, int totalCount, string name) { }
            public void Complete(string name) { }
        }

        [Fact]
        public void GroupQueuedFromACompletionStillGetsItsSlowLoadNotice()
        {
            Start();
            Panel("test/first");
            Panel("test/second");
            var proxy = new MultiProxy();
            bool done = false;
            MultiLoaderUtils.GetInstance().Load(new[] { "test/first" }, "first", (assets, name) =>
                MultiLoaderUtils.GetInstance().LoadWithProxy(new[] { "test/second" }, "second", (a, n) => done = true, proxy));
            Assert.True(Engine.RunUntil(() => done, 1f));
            Assert.Equal(new[] { "second" }, proxy.started);
        }

        [Fact]
        public void PopupLoadsWithTheLoaderViewOntoItsLayerAndABundleWithoutItIsDropped()
        {
            Start();
            Panel("test/popup");
            var view = LoaderProxyView.createLoaderProxyView();
            // The popup is shown with the loader view on LAYER_SECOND, and the view stays visible
            // until the popup has loaded onto that layer.
            PopupUtils.GetInstance().ShowPopup("test/popup", null, LayerType.LAYER_SECOND, view);
            Assert.True(view.gameObject.activeSelf);
            Assert.True(Engine.RunUntil(() => Layer(LayerType.LAYER_SECOND).childCount == 1, 1f));
            Assert.True(PopupUtils.GetInstance().IsPopupOpen("test/popup"));
            Assert.False(view.gameObject.activeSelf);

            var bundle = Path.Combine(Engine.RuntimeFolder, "empty.assetbundle");
            // A one-byte file cannot be loaded as an asset bundle.
            File.WriteAllBytes(bundle, new byte[1]);
            // Run on a task with a 2 s wait, so a call that blocks fails the test instead of
            // hanging it, and the unloadable bundle leaves no open popup.
            Assert.True(Task.Run(() => PopupUtils.GetInstance().ShowPopup(bundle)).Wait(2000));
            Assert.False(PopupUtils.GetInstance().IsPopupOpen(bundle));
        }

        class Catcher : CanvasRaycaster
        {
            public int clicks;
            /// <summary>
            /// Counts a click only when a hit test at the tap point finds this canvas's graphic,
            /// and returns false otherwise so the click can fall to a lower canvas.
            /// </summary>
            public override bool CheckClick()
            {
                if (!HitTest(RayHitTest.OccasionalPoint)) return false;
                clicks++;
                return true;
            }
        }

        /// <summary>
        /// Builds a canvas with the given sortingOrder, a GraphicRaycaster and one full-size child
        /// Image, and returns its Catcher.
        /// </summary>
        static Catcher OrderedCanvas(int order, out Image image)
        {
            var go = new GameObject("canvas" + order, typeof(RectTransform));
            go.AddComponent<Canvas>().sortingOrder = order;
            go.AddComponent<GraphicRaycaster>();
            var child = new GameObject("image", typeof(RectTransform));
            child.transform.SetParent(go.transform, false);
            image = child.AddComponent<Image>();
            return go.AddComponent<Catcher>();
        }

        static void ClickScreenCentre()
        {
            // Clicks the mouse at the screen centre, where the child image of every ordered canvas
            // lies until a test moves it.
            Input.mousePosition = new Vector3(Screen.width / 2, Screen.height / 2, 0);
            Input.QueueKey(KeyCode.Mouse0);
            Engine.Step(0.02f);
        }

        [Fact]
        public void ClickOnOrderedCanvasesGoesToTheTopOneThatTakesIt()
        {
            Start();
            // Clicks reach the canvases only while a game is being played.
            CommonModel.Instance.gameStartPlaying = true;
            var top = OrderedCanvas(20, out var topImage);
            var low = OrderedCanvas(10, out _);
            Engine.Step(0.02f);
            ClickScreenCentre();
            // Order 20 draws over order 10 and takes the click, so the lower canvas does not get
            // it.
            Assert.Equal(1, top.clicks);
            Assert.Equal(0, low.clicks);

            // Moving the top image 500 px to the side leaves the centre uncovered, so the next
            // click falls through to the lower canvas.
            topImage.transform.localPosition = new Vector3(500, 0, 0);
            ClickScreenCentre();
            Assert.Equal(1, top.clicks);
            Assert.Equal(1, low.clicks);
        }

        [Fact]
        public void PixelTestThatFindsNoOpaquePixelHitsNothing()
        {
            Start();
            var catcher = OrderedCanvas(10, out var image);
            var clear = new Texture2D(100, 100);
            // A new Color32 array holds only zero values, so every pixel has alpha 0 and the pixel
            // test finds nothing to hit.
            clear.SetPixels32(new Color32[100 * 100]);
            image.sprite = Sprite.Create(clear, new Rect(0, 0, 100, 100), new Vector2(0.5f, 0.5f));
            catcher.IgnoreImageTransparentPixels = true;
            Assert.False(catcher.HitTest(new Vector3(Screen.width / 2, Screen.height / 2, 0), out GameObject hit));
            Assert.Null(hit);
        }

        [Fact]
        public void PixelTestReadsTheTextureRowUnderThePoint()
        {
            Start();
            var catcher = OrderedCanvas(10, out var image);
            var topHalf = new Texture2D(100, 100);
            var pixels = new Color32[100 * 100];
            // Texture rows count from the bottom: rows 50 to 99 are the image's top half.
            for (int i = 50 * 100; i < pixels.Length; i++) pixels[i] = new Color32(255, 255, 255, 255);
            topHalf.SetPixels32(pixels);
            image.sprite = Sprite.Create(topHalf, new Rect(0, 0, 100, 100), new Vector2(0.5f, 0.5f));
            // A 100 × 100 image centred on the screen: 25 px above the centre reads row 75, which
            // is opaque, and 25 px below reads row 25, which is clear.
            image.rectTransform.sizeDelta = new Vector2(100, 100);
            catcher.IgnoreImageTransparentPixels = true;
            var centre = new Vector3(Screen.width / 2, Screen.height / 2, 0);
            Assert.True(catcher.HitTest(centre + new Vector3(0, 25, 0), out GameObject hit));
            Assert.False(catcher.HitTest(centre - new Vector3(0, 25, 0), out hit));
            // With the pivot at its bottom edge the image stands above the centre.
            image.rectTransform.pivot = new Vector2(0.5f, 0f);
            // With the image spanning centre to centre + 100, +75 reads row 75 and is hit, while
            // +25 reads row 25 and is not.
            Assert.True(catcher.HitTest(centre + new Vector3(0, 75, 0), out hit));
            Assert.False(catcher.HitTest(centre + new Vector3(0, 25, 0), out hit));
        }

        [Fact]
        public void ClickGoesToTheCanvasWhoseSortingLayerDrawsInFront()
        {
            Start();
            CommonModel.Instance.gameStartPlaying = true;
            // The project's layers are kept and put back in finally, so tests that run later see
            // the usual layers.
            var projectLayers = SortingLayer.layers;
            // Layer ids are not in render order: Back (id 9) draws first, Front (id 4) last.
            SortingLayer.layers = new[] { new SortingLayer(9, "Back"), new SortingLayer(0, "Default"), new SortingLayer(4, "Front") };
            try
            {
                var back = OrderedCanvas(20, out _);
                back.Canvas.sortingLayerID = 9;
                var front = OrderedCanvas(10, out _);
                front.Canvas.sortingLayerID = 4;
                Engine.Step(0.02f);
                ClickScreenCentre();
                // Front is drawn after Back, so its canvas takes the click even though its
                // sortingOrder of 10 is below Back's 20.
                Assert.Equal((1, 0), (front.clicks, back.clicks));
            }
            finally
            {
                SortingLayer.layers = projectLayers;
            }
        }

        [Fact]
        public void EffectFlagFollowsTheQueueAndAnOpenBetweenQueuedEffectsWaits()
        {
            var layers = Start();
            Panel("test/scale_panel");
            Panel("test/second_panel");
            Panel("test/third_panel");
            layers.OpenPanel(new PanelOpenOption("test/scale_panel", null, true, PanelEffectType.scaleUp), null, LayerType.LAYER_SECOND);
            // isPlayEffect is raised as soon as an effect is queued.
            Assert.True(layers.isPlayEffect);
            layers.OpenPanel(new PanelOpenOption("test/second_panel", null, true, PanelEffectType.alphaFadeIn), null, LayerType.LAYER_SECOND);
            // The first effect has ended and the second waits out the 0.1 s between them.
            Assert.True(Engine.RunUntil(() => !PanelEffectUtil.Instance.CheckPanelResourceLoadOpOf("test/scale_panel"), 1f));
            Assert.Null(layers.GetPanel("test/second_panel"));
            // A third open made while the second is still waiting joins the queue and is shown
            // later, and the flag drops only once the queue is empty.
            layers.OpenPanel(new PanelOpenOption("test/third_panel", null, true, PanelEffectType.alphaFadeIn), null, LayerType.LAYER_SECOND);
            Assert.True(Engine.RunUntil(() => layers.GetPanel("test/third_panel") != null, 2f));
            Assert.True(Engine.RunUntil(() => !layers.isPlayEffect, 2f));
        }

        [Fact]
        public void AssetsGCDestroysWhatWasRegisteredOnItsKey()
        {
            Start();
            var gc = new GameObject("gc").AddComponent<AssetsGC>();
            var registered = new GameObject("registered");
            gc.RegisterGC(registered);
            new ModelBase().Event(aa.a.bg());
            // Unity's overloaded == returns true for a destroyed object, so this shows the event
            // destroyed the registered object.
            Assert.True(registered == null);
        }

        [Fact]
        public void DisconnectViewShowsOnTheTipLayerAndAClickHidesIt()
        {
            Start();
            DisconnectView.showDisconnect();
            var view = Layer(LayerType.LAYER_TIP).GetComponentInChildren<DisconnectView>();
            Assert.Same(Layer(LayerType.LAYER_TIP), view.transform.parent);
            // The view is clicked through its scene path, and a click hides it without removing
            // it.
            Assert.True(Host.Scenes.Click(Host.Scenes.PathOf(view.transform)));
            Assert.False(view.gameObject.activeSelf);
        }

        [Fact]
        public void BroadcastScrollsAcrossAndTheTickerHidesItself()
        {
            Start();
            BrocastView.showBroadcast(new BrocastOption("hello"));
            var ticker = Layer(LayerType.LAYER_TIP).GetComponentInChildren<BrocastView>();
            Engine.Step(0.02f);
            // The scrolling text is the clone the ticker makes of its text object, looked up after
            // one step so that it exists.
            var text = ticker.transform.Find("Copy(Clone)");
            var x = text.localPosition.x;
            Engine.Run(1f);
            Assert.True(text.localPosition.x < x);
            // The ticker hides itself once its text has scrolled across, within 60 s.
            Assert.True(Engine.RunUntil(() => !ticker.gameObject.activeSelf, 60f));
        }
    }
}
