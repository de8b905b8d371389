// The Menu's settings, messages, quick chat, shop previews and mirror; the intro scene.
using System;
using System.Linq;
using FiveMinuteChat.UI;
using RTLTMPro;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// Menu calls Interface before this, so the tag lookup finds the Volume that Interface
        /// created.
        /// </summary>
        static void MenuSettings(Transform canvas)
        {
            // The scene's own UI (Interface) is there: its image effects get the exposure UIStuffSetter fades.
            var effects = ScriptableObject.CreateInstance<VolumeProfile>();
            // The ColorAdjustments override sets postExposure to 1 with its override flag on.
            effects.components.Add(new ColorAdjustments { postExposure = new FloatParameter(1f, true) });
            GameObject.FindWithTag("HeavyImageFX").GetComponent<Volume>().sharedProfile = effects;
            // A Music-tagged AudioSource and a realtime reflection probe are created at the scene
            // root.
            Object<AudioSource>("Music").tag = "Music";
            Object<ReflectionProbe>("Reflection Probe").mode = ReflectionProbeMode.Realtime;

            // This is the same UIStuffSetter that Interface added to the canvas.
            var ui = canvas.GetComponent<UIStuffSetter>();
            var customization = Object("Customization Panel", canvas);
            customization.SetActive(false);
            // The Customization Panel starts inactive, and this event's only listener activates
            // it.
            var shown = new UnityEvent();
            shown.AddListener(() => customization.SetActive(true));
            // The menu canvas Animator is added to the canvas itself. Unlike the level HUD's
            // panels, the Backpack and Emotes objects here stay active.
            Set(ui, ("menuCanvasAnimator", canvas.gameObject.AddComponent<Animator>()), ("donorButton", Object("Donor Button", canvas)),
                ("onCustomizationPanelShown", shown), ("backpackPanel", Object("Backpack", canvas)), ("emotePanel", Object("Emotes", canvas)),
                ("dropAmount", Object<InputField>("Drop Amount", canvas)));
            // This is wired the same way as in Hud: any text change calls DropAmountChanged.
            Widget<InputField>(ui, "dropAmount").onValueChanged.AddListener(_ => ui.DropAmountChanged());

            var chat = Object("Chat", canvas);
            // The chat input is a child of Chat, and the same field is handed to QuickChat as
            // chatField.
            var chatField = Object<TMP_InputField>("Chat Input", chat.transform);
            chatField.gameObject.AddComponent<ChatInputFieldBehavior>();
            Set(ui, ("chat", chat), ("chatNotif", Object("Chat Notification", canvas)));
            var quick = Object<QuickChat>("Quick Chat", canvas);
            // Presets must be created first so it is Quick Chat's child 0, because the preset
            // texts are placed under GetChild(0). Lock then becomes child 1.
            Object("Presets", quick.transform);
            // Both arrays are built from these four presets, so they match by index: Quick Chat 0
            // shows "Hello!" and pairs with Custom 0, up to index 3.
            var presets = new[] { "Hello!", "Follow me!", "Thank you!", "Help!" };
            var overlay = Object("Lock", quick.transform);
            // The lock overlay and its Cooldown text start hidden.
            overlay.SetActive(false);
            Set(quick, ("chatField", chatField), ("lockOverlay", overlay), ("cooldownText", Object<Text>("Cooldown", overlay.transform)),
                ("quickChatTexts", presets.Select((text, i) => { var t = Object<RTLTextMeshPro>("Quick Chat " + i, quick.transform.GetChild(0)); t.text = text; return t; }).ToArray()),
                ("quickChatFields", presets.Select((_, i) => Object<TMP_InputField>("Custom " + i, quick.transform)).ToArray()));

            // One scrollbar is shared: it is CreditScroller's MyScroll and also Settings' credits
            // field.
            var credits = Object<CreditScroller>("Credits", canvas);
            var scroll = Object<Scrollbar>("Scrollbar", credits.transform);
            Set(credits, ("MyScroll", scroll));
            // Passing true lets the search include inactive objects. It finds the Settings that
            // Interface created for this scene.
            Set(UnityEngine.Object.FindObjectOfType<Settings>(true), ("credits", scroll));
            Set(Object<Screensaver>("Screensaver", canvas), ("screensaver", Object("Screen", canvas)));

            // The mirror is placed at (0, 1, 5) and turned 180° about Y, so its forward axis
            // points along -Z toward the origin.
            var mirror = Object<MeshRenderer>("Mirror");
            mirror.transform.SetPositionAndRotation(new Vector3(0, 1, 5), Quaternion.Euler(0, 180, 0));
            mirror.gameObject.AddComponent<PlanarMirrorURP>();
        }

        /// <summary>
        /// This reads a serialized field and casts it to T. A field holding another type throws
        /// InvalidCastException.
        /// </summary>
        static T Widget<T>(Component owner, string field) => (T)Serialized.Get(owner, field);

        /// <summary>
        /// Dropdown index 0 is "Current" and indices 1 to 19 are fixed sizes, so the index matches
        /// the position in this array.
        /// </summary>
        static readonly string[] Resolutions =
        {
            "Current", "640 x 360", "800 x 600", "1024 x 768", "1280 x 720", "1280 x 800", "1280 x 1024", "1360 x 768", "1366 x 768", "1440 x 900",
            "1536 x 864", "1600 x 900", "1680 x 1050", "1920 x 1080", "1920 x 1200", "2048 x 1152", "2560 x 1080", "2560 x 1440", "3440 x 1440", "3840 x 2160"
        };

        /// <summary>
        /// These are seven region names; the dropdown index again matches the array position.
        /// </summary>
        static readonly string[] Regions = { "Europe", "US East", "US West", "Asia", "Japan", "South Korea", "South America" };

        /// <summary>The settings screen's sliders, toggles, dropdowns and fields, each wired to its Settings method as the scene's events are.</summary>
        static Settings SettingsScreen(Settings settings)
        {
            // Every control below becomes a direct child of the Settings object.
            var panel = settings.transform;
            // The range and start value are set before the listener is added, so giving the slider
            // its starting value does not call the Settings handler.
            void Slide(string field, float min, float max, float value, Action changed)
            {
                var slider = Object<Slider>(field, panel);
                slider.minValue = min;
                slider.maxValue = max;
                slider.value = value;
                slider.onValueChanged.AddListener(_ => changed());
                Set(settings, (field, slider));
            }
            // The start state is set before the listener is added, so it does not call the
            // Settings handler.
            void Tick(string field, bool on, Action changed)
            {
                var toggle = Object<Toggle>(field, panel);
                toggle.isOn = on;
                toggle.onValueChanged.AddListener(_ => changed());
                Set(settings, (field, toggle));
            }
            // Options are appended to whatever list the dropdown already has. A Label child
            // becomes the caption, and RefreshShownValue shows the current choice before the
            // listener is added.
            void Choose(string field, string[] options, Action changed)
            {
                var dropdown = Object<TMP_Dropdown>(field, panel);
                dropdown.options.AddRange(options.Select(o => new TMP_Dropdown.OptionData { text = o }));
                dropdown.captionText = Object<TextMeshProUGUI>("Label", dropdown.transform);
                dropdown.RefreshShownValue();
                dropdown.onValueChanged.AddListener(_ => changed());
                Set(settings, (field, dropdown));
            }
            // onEndEdit fires once when editing ends, not on every keystroke.
            void Edit(string field, Action changed)
            {
                var input = Object<TMP_InputField>(field, panel);
                input.onEndEdit.AddListener(_ => changed());
                Set(settings, (field, input));
            }
            // The two volumes run from 0 to 1 and start at 1. View sensitivity runs from 0.1 to 5
            // and starts at 1. UI scale runs from 500 to 2000 and starts at 800.
            Slide("masterVolume", 0, 1, 1, settings.VolumeChanged);
            Slide("musicVolume", 0, 1, 1, settings.MusicVolumeChanged);
            Slide("viewSensitivity", 0.1f, 5, 1, settings.ViewSensitivityChanged);
            Slide("UIScale", 500, 2000, 800, settings.UIScaleChanged);
            Tick("imageEffectToggle", true, settings.ImageEffectToggled);
            Tick("realtimeReflectionsToggle", true, settings.RealtimeReflectionsToggled);
            // On-screen input starts off; the other four toggles start on.
            Tick("onScreenInput", false, settings.OnScreenInput);
            Tick("fullscreenToggle", true, settings.FullscreenToggled);
            Tick("defaultInputToggle", true, settings.ToggleCustomInput);
            Choose("resolution", Resolutions, settings.SetResolution);
            Choose("region", Regions, settings.SetRegionPrompt);
            // The FPS and screensaver fields get no start text.
            Edit("customFPS", settings.SetCustomFPS);
            Edit("customScreensaver", settings.SetCustomScreensaverTime);
            return settings;
        }

        /// <summary>The intro: the body choice, then the customization of the character's four copies (elevator and room, male and female), the upload and the experiment room.</summary>
        static void Headquarters()
        {
            Camera();
            var canvas = Interface("Canvas");
            var choice = Object("Body Choice", canvas);
            var menu = Object("Customization Menu", canvas);
            menu.SetActive(false);

            var intro = Object<IntroCharacterCustomization>("Character Customization");
            intro.gameObject.AddComponent<AudioSource>().playOnAwake = false;
            Object<AudioSource>("Runic Etching", intro.transform).playOnAwake = false;
            var elevator = Object("Elevator");
            var room = Object("Experiment Room");
            // The experiment room starts inactive, while the elevator is active.
            room.SetActive(false);
            // Entering customization hides the Body Choice object and shows the Customization
            // Menu.
            Set(intro, ("elevator", elevator), ("experimentRoom", room),
                ("toDisableForCharacterCustomization", new System.Collections.Generic.List<GameObject> { choice }),
                ("toEnableForCharacterCustomization", new System.Collections.Generic.List<GameObject> { menu }));
            // Four character copies are built: two under the elevator and two under the room. The
            // copy name is appended to each field, for example visorElevatorF or suitRoom.
            foreach (var (copy, place) in new[] { ("Elevator", elevator), ("ElevatorF", elevator), ("Room", room), ("RoomF", room) })
            {
                var character = Object("Character" + copy, place.transform).transform;
                var visor = Object<MeshRenderer>("Visor", character);
                // The two visor slots are given the material names Helmet and Visor Glass.
                visor.sharedMaterials = new[] { new Material(Shader.Find("Standard")) { name = "Helmet" }, new Material(Shader.Find("Standard")) { name = "Visor Glass" } };
                Set(intro, ("visor" + copy, visor));
                // The fields set are suit, suithead, gloves, belt and shoes plus the copy name.
                foreach (var part in new[] { "suit", "suithead", "gloves", "belt", "shoes" })
                    Set(intro, (part + copy, Object<SkinnedMeshRenderer>(part, character)));
                Set(intro, ("logo" + copy, Object<DecalProjector>("Logo", character)));
            }
            // The intro gets eight Decal-shader materials, each stored in the field of the same
            // name and given that name.
            foreach (var logo in new[] { "none", "rallaro", "melvarel", "backroomsTheLore", "backrooms", "awesomeOS", "jolt", "taldatraMotors" })
                Set(intro, (logo, new Material(Shader.Find("Decal")) { name = logo }));
        }
    }
}
