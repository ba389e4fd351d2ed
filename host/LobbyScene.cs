/*
 * Builds the lobby's objects in code, in the order a loaded scene would hand them over. The
 * objects whose scripts read their fields on waking are the idle video player, UIGameCenter and
 * each GameItem. Each is made while inactive, given its named children, and then switched on, so
 * Awake finds those fields set. Hand-wired fields come first. Fill then uses reflection to give
 * each field still left empty a child of the field's type. Last, one executable script is written
 * for each game in the settings table.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Host
{
    /// <summary>
    /// The lobby screen as its scene would hold it: UIGameCenter under a canvas with every object
    /// its fields name (texts, grid and items, category toggles, the four panels, video players),
    /// the video players the items reach, and a stand-in executable for each game of the table.
    /// </summary>
    public static class LobbyScene
    {
        /// <summary>Grid columns and the items the scene holds before the lobby clones more.</summary>
        public const int Columns = 4;

        /// <summary>A game the lobby launches: runs until a file named "exit" appears beside it (a minute at most).</summary>
        public const string StandInGame = "#!/bin/sh\n# Stand-in for a game the lobby starts; not a game.\nexec >/dev/null 2>&1 </dev/null\nrm -f exit\ni=0\nwhile [ ! -f exit ] && [ $i -lt 600 ]; do sleep 0.1; i=$((i+1)); done\n";

        public static UIGameCenter Build()
        {
            var canvas = Node("Canvas", null);
            canvas.AddComponent<Canvas>();
            canvas.AddComponent<CanvasScaler>();
            canvas.AddComponent<GraphicRaycaster>();
            // Scenes.Click builds its pointer events on EventSystem.current, which this object
            // supplies.
            new GameObject("EventSystem").AddComponent<EventSystem>();
            // The MainCamera tag is what lets Camera.main find this camera.
            var camera = new GameObject("Main Camera") { tag = "MainCamera" };
            camera.AddComponent<Camera>();
            camera.AddComponent<TransparencyCamera>();

            var preview = Node("GameVideoPlayer", canvas.transform);
            preview.AddComponent<VideoPlayer>();
            preview.AddComponent<GameVideoPlayer>();

            var idle = Node("GameIdleVideoPlayer", canvas.transform);
            idle.SetActive(false);
            idle.AddComponent<VideoPlayer>();
            idle.AddComponent<Image>();
            Node("Video", idle.transform).AddComponent<RawImage>();
            // Fill runs while idle is still inactive; the SetActive(true) that follows is what
            // wakes the player with its fields in place.
            Fill(idle.AddComponent<GameIdleVideoPlayer>(), idle.transform);
            idle.SetActive(true);

            var center = Node("GameCenter", canvas.transform);
            // UIGameCenter is added while its object is off, so it wakes only at the end of Build,
            // after every field below has been wired.
            center.SetActive(false);
            var ui = center.AddComponent<UIGameCenter>();

            var toggles = Node("Types", center.transform);
            // The group has to exist before MakeToggle runs, because each toggle looks the group
            // up on its parent.
            toggles.AddComponent<ToggleGroup>();
            ui.ToggleRecomment = MakeToggle("ToggleRecomment", toggles.transform);
            ui.ToggleOther = MakeToggle("ToggleOther", toggles.transform);

            var scroll = Node("ScrollViewList", center.transform);
            ui.ScrollViewList = scroll.AddComponent<ScrollRect>();
            ui.ScrollViewList.viewport = Node("Viewport", scroll.transform).GetComponent<RectTransform>();
            var content = Node("Content", ui.ScrollViewList.viewport);
            ui.ScrollViewList.content = content.GetComponent<RectTransform>();
            var grid = content.AddComponent<GridLayoutGroup>();
            // A fixed count of Columns (4) columns lays the four premade items out as exactly one
            // full row.
            grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            grid.constraintCount = Columns;
            ui.GameItems = new GameItem[Columns];
            for (int i = 0; i < Columns; i++) ui.GameItems[i] = MakeItem("GameItem" + i, content.transform);

            // Each panel comes back as its GameObject and is never switched on here, so its script
            // first wakes when the lobby shows it.
            ui.GameInfo = Panel<UIGameInfo>("GameInfo", center.transform);
            ui.GameLoading = Panel<UIGameLoading>("GameLoading", center.transform);
            ui.GameHelp = Panel<UIGameHelp>("GameHelp", center.transform);
            ui.GameShutdown = Panel<UIShutdownTip>("GameShutdown", center.transform);
            // Fill comes after the explicit assignments and skips fields that already hold a live
            // object, so only the fields left null get generic children.
            Fill(ui, center.transform);
            center.SetActive(true);

            foreach (var game in LocalDataUtil.GetGameSettings()) WriteGame(game.exe);
            return ui;
        }

        static void WriteGame(string exe)
        {
            // An entry with a null or empty exe gets no file.
            if (string.IsNullOrEmpty(exe)) return;
            // exe is taken relative to LocalResDataPath, so "games/a/run" lands at
            // LocalResDataPath/games/a/run, with its folders created first. An absolute exe
            // replaces the base, as Path.Combine does.
            var path = Path.Combine(ScreenSizeInit.LocalResDataPath, exe);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, StandInGame);
            // Sets the mode to exactly owner read, write and execute, clearing any group or other
            // bits, so the file can be run as a program.
            File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        }

        static GameObject Node(string name, Transform parent)
        {
            var go = new GameObject(name);
            // Adding a RectTransform replaces the plain Transform, so every node takes part in UI
            // layout and can be cast to RectTransform.
            go.AddComponent<RectTransform>();
            // Passing false keeps local position, rotation and scale rather than world ones; a
            // null parent leaves the node at the scene root.
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        static Toggle MakeToggle(string name, Transform parent)
        {
            var go = Node(name, parent);
            var toggle = go.AddComponent<Toggle>();
            // Set off before it joins the group, so the scene itself leaves neither category
            // selected.
            toggle.isOn = false;
            toggle.group = parent.GetComponent<ToggleGroup>();
            // The label's Text starts empty, so Show lists nothing for it until text is written.
            Node("Label", go.transform).AddComponent<Text>();
            return toggle;
        }

        static GameItem MakeItem(string name, Transform parent)
        {
            var go = Node(name, parent);
            go.tag = "GameItem";
            go.SetActive(false);
            go.AddComponent<Image>();
            var item = go.AddComponent<GameItem>();
            item.tFlag = Node("Flags", go.transform).transform;
            foreach (var flag in new[] { "Double", "Save", "New", "Mine" }) Node(flag, item.tFlag);
            // tFlag is already set, so Fill leaves it alone and the four named flags stay its only
            // children.
            Fill(item, go.transform);
            go.SetActive(true);
            return item;
        }

        static GameObject Panel<T>(string name, Transform parent) where T : Component
        {
            var go = Node(name, parent);
            go.SetActive(false);
            var panel = go.AddComponent<T>();
            // Only the loading and help panels get hand-made parts with their own names and
            // nesting; every other field comes from Fill.
            if (panel is UIGameLoading loading)
                loading.tProgress = Node("Progress", go.transform).GetComponent<RectTransform>();
            if (panel is UIGameHelp help)
            {
                // The shutdown countdown is hidden until the shutdown nears, its text inside it.
                help.goShutdown = Node("goShutdown", go.transform);
                help.TextShutdown = Node("TextShutdown", help.goShutdown.transform).AddComponent<Text>();
                // Hidden after its text is made, so the object still exists for the panel to
                // switch on later.
                help.goShutdown.SetActive(false);
                // What shows only while a cloud game runs (blank).
                go.AddComponent<CloudGameOnly>().gameObjects = new[] { Node("CloudOnly", go.transform) };
            }
            Fill(panel, go.transform);
            return go;
        }

        /// <summary>Gives every empty public field of an engine type a child object of that name.</summary>
        static void Fill(Component owner, Transform parent)
        {
            // Public instance fields include those inherited from base types; private fields are
            // never filled.
            foreach (var f in owner.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                // Unity's overloaded != treats a destroyed object as null, so only live references
                // are kept. Values that are not Unity objects fall through to the type checks.
                if (f.GetValue(owner) is UnityEngine.Object o && o != null) continue;
                var type = f.FieldType;
                if (type == typeof(GameObject)) f.SetValue(owner, Node(f.Name, parent));
                else if (type == typeof(Transform) || type == typeof(RectTransform)) f.SetValue(owner, Node(f.Name, parent).transform);
                else if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
                {
                    // A QR code view is awake before the panel that fills it shows (made at the root).
                    var qr = type == typeof(QRCodeGenerator);
                    // Abstract component types never reach this point, since AddComponent cannot
                    // create them. A QR view is parented to null, and the object is active there.
                    var child = Node(f.Name, qr ? null : parent);
                    // The RawImage goes on first, so it is already present when the QR view wakes
                    // on being added.
                    if (qr) child.AddComponent<RawImage>();
                    // Reuses a component of that type already on the child, otherwise adds one.
                    // Fields of any other type, such as strings or arrays, are left as they are.
                    f.SetValue(owner, child.GetComponent(type) ?? child.AddComponent(type));
                    // Moved under its parent afterwards with local values kept; its Awake has
                    // already run at the root.
                    if (qr) child.transform.SetParent(parent, false);
                }
            }
        }
    }
}
