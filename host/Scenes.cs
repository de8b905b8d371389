// The build list and the scene builders. Scene files are not written: each builder creates only the
// objects the scripts look up or bind, with blank placeholders for art.
using System;
using Fusion;
using RTLTMPro;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// Register adds these twelve levels after Level 0 and The Manila Room, which are added on
        /// their own.
        /// </summary>
        public static readonly string[] Levels =
        {
            "Level -0", "Level 1", "Level 2", "The Hub", "Level 19", "Level 3", "Level 4", "Level 6", "Level 12",
            "Level 202", "Level 69", "Level Fun =)"
        };

        /// <summary>
        /// The build list is cleared and then refilled. Startup is added first, and Start loads
        /// scene 0. In total Register adds 16 scenes: Startup, Menu, 14 levels and Rallaro
        /// Headquarters.
        /// </summary>
        public static void Register()
        {
            Engine.ClearBuildList();
            Engine.AddScene("Startup", "Assets/Scenes/Startup.unity", Startup);
            Engine.AddScene("Menu", "Assets/Scenes/Menu.unity", Menu);
            Engine.AddScene("Level 0", "Assets/Scenes/Levels/Level 0.unity", () => Level("Level 0"));
            Engine.AddScene("The Manila Room", "Assets/Scenes/Levels/The Manila Room.unity", () => Level("The Manila Room"));
            // The foreach variable is a fresh variable on every iteration, so each lambda builds
            // its own level name.
            foreach (var level in Levels) Engine.AddScene(level, "Assets/Scenes/Levels/" + level + ".unity", () => Level(level));
            Engine.AddScene("Rallaro Headquarters", "Assets/Scenes/Rallaro Headquarters.unity", Headquarters);
        }

        /// <summary>Starts the game as the player does: a fresh engine, the build list, scene 0, a first frame.</summary>
        public static void Start()
        {
            // The engine and LocalCloud are reset before Register, so the build list and scene 0
            // come from a fresh state. One Step then runs the first frame.
            Engine.Reset();
            LocalCloud.Reset();
            Register();
            SceneManager.LoadScene(0);
            Engine.Step();
        }

        /// <summary>
        /// With worldPositionStays false, a child keeps its default local position, so it sits at
        /// its parent's origin. A null parent leaves the object at the scene root.
        /// </summary>
        static GameObject Object(string name, Transform parent = null, string tag = "Untagged")
        {
            var go = new GameObject(name) { tag = tag };
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>
        /// This returns the added component; its GameObject is reached through .gameObject.
        /// </summary>
        static T Object<T>(string name, Transform parent = null) where T : Component => Object(name, parent).AddComponent<T>();

        /// <summary>
        /// Fields are set in the order given. The component is returned so it can be created,
        /// filled and kept in one expression, as the oof sound player is.
        /// </summary>
        static T Set<T>(T component, params (string field, object value)[] fields)
        {
            foreach (var (field, value) in fields) Serialized.Set(component, field, value);
            return component;
        }

        static void Camera()
        {
            // The camera is tagged MainCamera.
            Object("Main Camera", null, "MainCamera").AddComponent<Camera>();
        }

        /// <summary>The first scene: the persistent NetManager, the shared UI, the settings, the startup account page and the DLC downloader.</summary>
        static void Startup()
        {
            Camera();
            // This NetworkRunner is a scene object, separate from the NetRunner prefab that
            // NetManager receives.
            Object<NetworkRunner>("Prototype Runner");

            var runnerPrefab = Engine.Prefab(Object("NetRunner"));
            runnerPrefab.AddComponent<NetworkRunner>();
            var netManager = Object("NetManager", null, "NetManager");
            netManager.AddComponent<NetworkSceneManagerDefault>();
            var gradient = new Gradient();
            // The ping gradient runs from green at 0 to red at 1, fully opaque throughout.
            gradient.SetKeys(new[] { new GradientColorKey(Color.green, 0), new GradientColorKey(Color.red, 1) }, new[] { new GradientAlphaKey(1, 0) });
            Set(netManager.AddComponent<NetManager>(), ("netRunner", runnerPrefab), ("gameName", "backrooms"), ("pingGradient", gradient));
            // The session button prefab has a Text child and is handed to NetCallbacks.
            var sessionButton = Engine.Prefab(Object("Session Button"));
            sessionButton.AddComponent<Button>();
            Object<Text>("Text", sessionButton.transform);
            Set(netManager.AddComponent<NetCallbacks>(), ("sessionButton", sessionButton));

            // The startup account page: on a set password its Animator takes "Email Match" to the next page.
            var page = AccountSettings(Interface("Canvas"), true).AddComponent<Animator>();
            // The Password Page state is added before the transition that starts from it.
            page.AddState("Password Page");
            page.AddTransition("Password Page", "Next Page", "Email Match");

            var pad = Object<PadBackgroundDownloader>("PADCanvas");
            var bar = Object("Loading Bar", pad.transform);
            // playStoreVersion is true only when the STORE_BUILD environment variable is exactly
            // "1". An unset variable gives false.
            Set(pad, ("playStoreVersion", Environment.GetEnvironmentVariable("STORE_BUILD") == "1"), ("loadingBarRoot", bar), ("loadingBar", Object<Slider>("Slider", bar.transform)), ("statusText", Object<Text>("Status", bar.transform)));
        }

        /// <summary>Each scene's own UI: the image effects, the canvas whose UIStuffSetter hands its messages to UIStuff, the
        /// moderators' session list, and Settings with InputManager. Returns the canvas for the scene's other parts.</summary>
        static Transform Interface(string name)
        {
            // MenuSettings finds this Volume through its HeavyImageFX tag.
            Object("Image FX", null, "HeavyImageFX").AddComponent<Volume>();
            // Hud and MenuSettings fetch the UIStuffSetter from the canvas made here.
            var canvas = Object(name, null, "Canvas");
            canvas.AddComponent<CanvasScaler>();
            var ui = canvas.AddComponent<UIStuffSetter>();
            var loading = Object("Loading Panel", canvas.transform);
            var error = Object("Error Panel", canvas.transform);
            var yesNo = Object("Yes No Panel", canvas.transform);
            var notification = Object<Animation>("Notification", canvas.transform);
            var ping = Object("Ping", canvas.transform);
            // The loading, error, yes/no and notification objects start hidden; Ping stays
            // visible.
            loading.SetActive(false);
            error.SetActive(false);
            yesNo.SetActive(false);
            notification.gameObject.SetActive(false);
            Set(ui, ("loadingPanel", loading), ("loadingState", Object<RTLTextMeshPro>("Loading State", loading.transform)),
                ("errorPanel", error), ("errorTitle", Object<RTLTextMeshPro>("Title", error.transform)), ("errorText", Object<RTLTextMeshPro>("Text", error.transform)),
                ("yesNoPanel", yesNo), ("yesNoTitle", Object<RTLTextMeshPro>("Title", yesNo.transform)), ("yesNoText", Object<RTLTextMeshPro>("Text", yesNo.transform)),
                ("notification", notification), ("notificationText", Object<RTLTextMeshPro>("Text", notification.transform)),
                ("pingText", Object<RTLTextMeshPro>("Ping Text", ping.transform)), ("playersListText", Object<RTLTextMeshPro>("Players", canvas.transform)),
                ("langStringsTable", new LocalizedStringTable("LangStrings")));
            // The Ping Icon is created but not bound to any field.
            Object<Image>("Ping Icon", ping.transform);
            // The eight fonts are a title font and a message font for each of ENG, FA, RU and TH.
            foreach (var font in new[] { "titleFontENG", "messageFontENG", "titleFontFA", "messageFontFA", "titleFontRU", "messageFontRU", "titleFontTH", "messageFontTH" })
                Set(ui, (font, new TMP_FontAsset { name = font }));

            var sessions = Object("Sessions Panel", canvas.transform);
            sessions.SetActive(false);
            // This builds the nesting Sessions Panel/Window/Scroll View/Viewport/Content, and only
            // Content is bound.
            var list = Object("Content", Object("Viewport", Object("Scroll View", Object("Window", sessions.transform).transform).transform).transform);
            Set(ui, ("sessionsListForModerators", list.transform));

            // Settings sits at the scene root, not under the canvas, alongside its InputManager.
            // SettingsScreen adds the controls as its children before FillPlaceholders runs on it.
            var settings = Object("Settings");
            settings.AddComponent<InputManager>();
            Commands.FillPlaceholders(SettingsScreen(settings.AddComponent<Settings>()));
            // The canvas is returned so the scene's other builders can parent to it.
            return canvas.transform;
        }
    }
}
