using System;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The panels' part of the scenes: the views that Resources.Load asks for, in their plainest
    /// working form with blank art, the camera the blur effect looks up and the ordered-canvas
    /// click system.
    /// </summary>
    public static class PanelScene
    {
        static GameObject prefabs;

        public static void Build()
        {
            Prefab(aa.StringConst.UI_PANEL_LOADERASSET, go =>
            {
                go.AddComponent<MultiLoaderProxyView>();
                Child(go, "text").AddComponent<Text>();
            });
            Prefab("ui/load_assets_panel", go =>
            {
                go.AddComponent<LoaderProxyView>();
                Child(go, "text").AddComponent<Text>();
            });
            Prefab("ui/brocast_panel", go =>
            {
                ((RectTransform)go.transform).sizeDelta = new Vector2(800, 40);
                go.AddComponent<BrocastView>();
                var copy = Child(go, "Copy");
                copy.AddComponent<Text>();
                copy.AddComponent<ContentSizeFitterWithEvent>().horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            });
            Prefab("ui/disconnect_panel", go =>
            {
                go.AddComponent<Image>();
                go.AddComponent<Button>();
                go.AddComponent<DisconnectView>();
            });
            // SceneTip and TipView share this prefab: an image named tip_bg and a text.
            Prefab("SceneTip", go =>
            {
                go.AddComponent<SceneTip>();
                go.AddComponent<TipView>();
                Child(go, "tip_bg").AddComponent<Image>();
                Child(go, "text").AddComponent<Text>();
            });
            // The blur-scale effect's backdrop.
            Prefab("ART_Commons/Bg/Pant_V2/PRE_PantV2_BG_MaskBg", go => go.AddComponent<RawImage>());
            // The camera the blur effect finds by name and blurs.
            new GameObject(AA_BK.AA.tg()).AddComponent<Camera>();
            // Hands a click to the topmost ordered canvas that takes it.
            new GameObject("CanvasRaycastSystem").AddComponent<CanvasRaycastSystem>();
        }

        /// <summary>
        /// Registers a template under the path: an active object under an inactive holder, so it
        /// wakes only in its copies.
        /// </summary>
        public static void Prefab(string path, Action<GameObject> build)
        {
            if (prefabs == null)
            {
                prefabs = new GameObject("[prefabs]");
                prefabs.SetActive(false);
                UnityEngine.Object.DontDestroyOnLoad(prefabs);
            }
            var go = new GameObject(path.Substring(path.LastIndexOf('/') + 1), typeof(RectTransform));
            go.transform.SetParent(prefabs.transform, false);
            build(go);
            Resources.Register(path, () => go);
        }

        static GameObject Child(GameObject parent, string name)
        {
            var child = new GameObject(name, typeof(RectTransform));
            child.transform.SetParent(parent.transform, false);
            return child;
        }
    }
}
