using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace Host
{
    /// <summary>
    /// Unity's part of the start: builds the scenes in code (objects and the components their
    /// scripts expect), registers what Resources.Load asks for, and reads the screen back.
    /// </summary>
    public static class Scenes
    {
        public const string Lobby = "lobby";
        public const string Menu = "menu";
        /// <summary>The built-in game's first scene, where a start of the menu opens.</summary>
        public const string Licence = "licence";
        /// <summary>The examples for the parts that nothing in the program calls.</summary>
        public const string Widgets = "widgets";
        public const string Devices = "devices";

        /// <summary>Fresh player loop under the runtime folder, then the named scene.</summary>
        public static void Start(string runtimeFolder, string scene)
        {
            Engine.Reset(runtimeFolder);
            // The program's own files (Environment's application data, relative paths) live
            // under the runtime folder too.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", System.IO.Directory.CreateDirectory(System.IO.Path.Combine(runtimeFolder, "config")).FullName);
            System.IO.Directory.SetCurrentDirectory(runtimeFolder);
            TablePack.Write(System.IO.File.ReadAllText(TablePack.SourceFile));
            Engine.SceneBuilder = Build;
            SceneManager.LoadScene(scene == Menu ? Licence : scene);
        }

        static void Build(string scene)
        {
            switch (scene)
            {
                case Lobby:
                    BuildLobby();
                    break;
                case Licence:
                    MenuScene.BuildLicence();
                    break;
                case Menu:
                    MenuScene.Build();
                    break;
                case Widgets:
                    WidgetScene.BuildScreen();
                    break;
                case Devices:
                    DevicesScene.Build();
                    break;
                default:
                    Debug.Log("[host] no scene is built for " + scene);
                    break;
            }
        }

        static void BuildLobby()
        {
            var root = new GameObject("GameCenter");
            root.AddComponent<Log>();
            root.AddComponent<AppRoot>();
            // The lobby's voice lines are clips named by their texts: blank here, set before Awake.
            var audio = new GameObject("AudioPlayer");
            audio.SetActive(false);
            audio.AddComponent<AudioPlayer>().Audios = new[] { new AudioClip("对不起，正在为玩家提供服务！", 1f) };
            audio.SetActive(true);
            ServerScene.Build(root, System.IO.Path.Combine(Engine.RuntimeFolder, "update-site"));
            CloudScene.Build(root);
            UpdateScene.Build(root);
            SerialScene.Build();
            PeripheralsScene.Build();
            SocketScene.Register();
            PanelScene.Build();
            LobbyScene.Build();
        }

        /// <summary>Finds an active object by its path from the root ("Canvas/Panel/Button").</summary>
        public static GameObject Find(string path)
        {
            return GameObject.Find(path);
        }

        /// <summary>A pointer press, release and click on the object at that path.</summary>
        public static bool Click(string path)
        {
            var go = Find(path);
            if (go == null)
            {
                Debug.Log("[host] nothing to click at " + path);
                return false;
            }
            var data = new PointerEventData(EventSystem.current) { pointerPress = go, position = go.transform.position };
            data.pointerCurrentRaycast = new RaycastResult { gameObject = go };
            ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerClickHandler);
            return true;
        }

        /// <summary>The active texts on screen, each with its object's path, then the QR codes drawn.</summary>
        public static IEnumerable<string> Show()
        {
            foreach (var root in Engine.RootObjects())
                foreach (var text in root.GetComponentsInChildren<UnityEngine.UI.Text>(false))
                    if (text.enabled && !string.IsNullOrEmpty(text.text)) yield return PathOf(text.transform) + ": " + text.text;
            foreach (var qr in ServerScene.QrCodes()) yield return qr;
        }

        public static string PathOf(Transform t)
        {
            return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
        }
    }
}
