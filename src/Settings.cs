/*
 * Loads saved player preferences into the settings controls and the running game, then writes each
 * later change back to PlayerPrefs. OnEnable first finds the image-effect Volume, the canvas
 * scaler and the input manager. Start then applies each stored key, waits for localization to
 * initialise, selects the saved language and, in the Menu scene only, the saved region. The
 * initialized flag is set only when Start finishes, and most change handlers return early until
 * then, so calls made while values are loading save nothing. A language change keeps the audio
 * listener muted until the new locale is ready, then restores the saved master volume.
 */
using System.Collections;
using System.IO;
using TMPro;
using RTLTMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Localization.Settings;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

public class Settings : MonoBehaviour
{
    [SerializeField] private Slider masterVolume;
    [SerializeField] private Slider musicVolume;
    [SerializeField] private Slider viewSensitivity;
    [SerializeField] private Slider UIScale;
    [SerializeField] private TMP_Dropdown resolution;
    [SerializeField] private Toggle imageEffectToggle;
    [SerializeField] private Toggle realtimeReflectionsToggle;
    [SerializeField] private Toggle onScreenInput;
    [SerializeField] private Toggle fullscreenToggle;
    [SerializeField] private RTLTextMeshPro defaultFPSText;
    [SerializeField] private TMP_InputField customFPS;
    [SerializeField] private RTLTextMeshPro FPSPlaceholder;
    [SerializeField] private TMP_InputField customScreensaver;
    [SerializeField] private GameObject languageStartupPanel;
    [SerializeField] private GameObject pfpSelectionPanel;
    [SerializeField] private GameObject pfpSelectionPanelCloseButton;
    /// <summary>
    /// Objects switched on while a language change is in progress and switched off once the new
    /// locale is selected.
    /// </summary>
    [SerializeField] private GameObject[] langRefresh;
    [SerializeField] private Scrollbar credits;
    [SerializeField] private Toggle defaultInputToggle;
    [SerializeField] private GameObject customInputLock;
    [SerializeField] private TMP_Dropdown region;
    [SerializeField] private Text currentAvatarCache;
    /// <summary>
    /// Volume found by tag in OnEnable; the image effects setting enables or disables it.
    /// </summary>
    private Volume imageEffect;
    private CanvasScaler uiScaler;
    /// <summary>
    /// Reused vector whose two components both take the UI scale slider value; it becomes the
    /// canvas scaler's reference resolution.
    /// </summary>
    private Vector3 uiScaleVec;
    /// <summary>
    /// Set at the end of Start; change handlers check it so that calls made while saved values are
    /// being applied return without saving.
    /// </summary>
    private bool initialized;
    /// <summary>
    /// Cached so the language coroutine does not create a new yield instruction on each change.
    /// </summary>
    private WaitForEndOfFrame oneFrame;
    private SystemLanguage currentLanguage;
    /// <summary>
    /// Holds the region code chosen in SetRegionPrompt until SetRegion applies it.
    /// </summary>
    private string regionToSet;
    private void OnEnable()
    {
        // Other code here reaches the input manager through this shared static, so it must be set
        // before Start applies the on-screen and custom input settings.
        CommonVars.inputManager = GetComponent<InputManager>();
        //Find Image Effect Settings
        imageEffect = FindObjectOfType<Volume>(true);
        // An object tagged HeavyImageFX that carries a Volume must exist when this runs.
        imageEffect = GameObject.FindWithTag("HeavyImageFX").GetComponent<Volume>();

        // Disable it by default on Android
        if (Application.platform == RuntimePlatform.Android)
        {
            // Starts off on Android; Start turns it back on only if an ImageEffects value of 1 was
            // saved.
            imageEffect.enabled = false;
        }

        //Find UI Scaler
        if (GameObject.FindWithTag("Canvas").GetComponent<CanvasScaler>())
        {
            // The UI scale code in Start and UIScaleChanged uses this scaler.
            uiScaler = GameObject.FindWithTag("Canvas").GetComponent<CanvasScaler>();
        }
        oneFrame = new WaitForEndOfFrame();
    }

    /// <summary>
    /// Runs as a coroutine so it can wait for localization before choosing the language; every
    /// setting above that wait is applied in the first frame.
    /// </summary>
    private IEnumerator Start()
    {
        if (PlayerPrefs.HasKey("MusicVolume"))
        {
            if (musicVolume)
            {
                musicVolume.value = PlayerPrefs.GetFloat("MusicVolume");
            }
        }

        // A missing key gets a default of 1 saved even when no slider is assigned; a saved key
        // with no slider assigned does nothing.
        if (PlayerPrefs.HasKey("ViewSensitivity") && viewSensitivity)
        {
            viewSensitivity.value = PlayerPrefs.GetFloat("ViewSensitivity");
        }
        else if (!PlayerPrefs.HasKey("ViewSensitivity"))
        {
            PlayerPrefs.SetFloat("ViewSensitivity", 1f);
        }

        if (PlayerPrefs.HasKey("MasterVolume"))
        {
            if (masterVolume)
            {
                masterVolume.value = PlayerPrefs.GetFloat("MasterVolume");
                // Master volume goes through the global AudioListener, so it scales all audio
                // heard.
                AudioListener.volume = masterVolume.value;

                // The reverb zone is found by name, switched off at zero volume and on otherwise;
                // VolumeChanged repeats the same rule.
                if (GameObject.Find("Reverb Zone (Name Important)"))
                {
                    if (AudioListener.volume == 0)
                    {
                        GameObject.Find("Reverb Zone (Name Important)").GetComponent<AudioReverbZone>().enabled = false;
                    }
                    else
                    {
                        GameObject.Find("Reverb Zone (Name Important)").GetComponent<AudioReverbZone>().enabled = true;
                    }
                }
            }
        }

        // With no saved choice, the toggle defaults to off on Android and on elsewhere, but the
        // Volume is left as OnEnable set it.
        if (PlayerPrefs.HasKey("ImageEffects"))
        {
            if (PlayerPrefs.GetInt("ImageEffects") == 1)
            {
                imageEffectToggle.isOn = true;

                if (imageEffect)
                {
                    imageEffect.enabled = true;
                }
            }
            else
            {
                imageEffectToggle.isOn = false;

                if (imageEffect)
                {
                    imageEffect.enabled = false;
                }
            }
        }
        else
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                imageEffectToggle.isOn = false;
            }
            else
            {
                imageEffectToggle.isOn = true;
            }
        }

        // Both branches call the same update, which reads the saved key itself, so the toggle only
        // mirrors it. With no key saved, nothing runs and the probes keep their scene state.
        if (PlayerPrefs.HasKey("RealtimeReflections"))
        {
            if (PlayerPrefs.GetInt("RealtimeReflections") == 1)
            {
                realtimeReflectionsToggle.isOn = true;
                UpdateRealtimeReflections();
            }
            else
            {
                realtimeReflectionsToggle.isOn = false;
                UpdateRealtimeReflections();
            }
        }

        // Fullscreen is reapplied only when a toggle is assigned; without one the saved value is
        // ignored.
        if (PlayerPrefs.HasKey("Fullscreen"))
        {
            if (fullscreenToggle)
            {
                if (PlayerPrefs.GetInt("Fullscreen") == 1)
                {
                    fullscreenToggle.isOn = true;
                    Screen.fullScreen = true;
                }
                else
                {
                    fullscreenToggle.isOn = false;
                    Screen.fullScreen = false;
                }
            }
        }

        // Both axes always match: a saved 800 becomes an 800 by 800 reference resolution.
        if (PlayerPrefs.HasKey("UIScale"))
        {
            if (UIScale)
            {
                UIScale.value = PlayerPrefs.GetFloat("UIScale");
                uiScaleVec.x = UIScale.value;
                uiScaleVec.y = UIScale.value;
                uiScaler.referenceResolution = uiScaleVec;
            }
        }

        // On-screen controls are shown or hidden only outside the Menu and Startup scenes. With no
        // saved value, the toggle defaults to on for Android only and no coroutine is started.
        if (PlayerPrefs.HasKey("OnScreenInput") && onScreenInput)
        {
            if (PlayerPrefs.GetInt("OnScreenInput") == 1)
            {
                onScreenInput.isOn = true;
                if (SceneManager.GetActiveScene().name != "Menu" && SceneManager.GetActiveScene().name != "Startup")
                {
                    StartCoroutine(CommonVars.inputManager.ScreenInput(true));
                }
            }
            else
            {
                onScreenInput.isOn = false;

                if (SceneManager.GetActiveScene().name != "Menu" && SceneManager.GetActiveScene().name != "Startup")
                {
                    StartCoroutine(CommonVars.inputManager.ScreenInput(false));
                }
            }
        }
        else if (onScreenInput)
        {
            onScreenInput.isOn = (Application.platform == RuntimePlatform.Android);
        }

        // With no saved FPS, the frame cap follows the display refresh rate, so a 60 Hz screen
        // gets 60.
        if(PlayerPrefs.HasKey("FPS"))
        {
            Application.targetFrameRate = PlayerPrefs.GetInt("FPS");
        }
        else
        {
            Application.targetFrameRate = Screen.currentResolution.refreshRate;
        }

        // The default input toggle is the inverse of the saved flag: 1 means custom input is on,
        // the toggle is off and the lock is hidden. customInputLock must be assigned whenever the
        // toggle is.
        if (PlayerPrefs.HasKey("CustomInput"))
        {
            if (defaultInputToggle)
            {
                if (PlayerPrefs.GetInt("CustomInput") == 1)
                {
                    defaultInputToggle.isOn = false;
                    customInputLock.SetActive(false);

                    CommonVars.inputManager.overrideDefaultInput = true;
                }
                else
                {
                    defaultInputToggle.isOn = true;
                    customInputLock.SetActive(true);
                    CommonVars.inputManager.overrideDefaultInput = false;
                }
            }
        }

        if (defaultFPSText)
        {
            defaultFPSText.text = "Target FPS (Default: " + Screen.currentResolution.refreshRate + ")";
        }

        // The profile picture panel, the language and the region are applied only after
        // localization has finished initialising.
        yield return LocalizationSettings.InitializationOperation;

        if (pfpSelectionPanel)
        {
            // A profilePicture value of 1 opens the selection panel with its close button hidden.
            if (AccountInfo.profilePicture == 1)
            {
                pfpSelectionPanel.SetActive(true);
                pfpSelectionPanelCloseButton.SetActive(false);
            }
        }

        if (PlayerPrefs.HasKey("Language"))
        {
            // Set Saved Language
            SetLanguage(PlayerPrefs.GetInt("Language"));
        }
        else
        {
            // Set Deployed Default Language
            SetLanguage(2);
        }

        // Region and music volume are restored only in the Menu scene.
        if (SceneManager.GetActiveScene().name != "Startup")
        {
            if (SceneManager.GetActiveScene().name == "Menu")
            {
                if (PlayerPrefs.HasKey("PreferedRegion"))
                {
                    CommonVars.preferedRegion = PlayerPrefs.GetString("PreferedRegion");

                    // Maps region codes to dropdown indexes in the same order SetRegionPrompt
                    // uses. An unknown code selects index 0, the eu entry.
                    switch (CommonVars.preferedRegion)
                    {
                        case "eu":
                            region.value = 0;
                            break;
                        case "us":
                            region.value = 1;
                            break;
                        case "usw":
                            region.value = 2;
                            break;
                        case "asia":
                            region.value = 3;
                            break;
                        case "jp":
                            region.value = 4;
                            break;
                        case "kr":
                            region.value = 5;
                            break;
                        case "sa":
                            region.value = 6;
                            break;
                        default:
                            region.value = 0;
                            break;
                    }
                }
                else
                {
                    // On the first Menu visit, eu is saved as the default without changing the
                    // dropdown or CommonVars.
                    PlayerPrefs.SetString("PreferedRegion", "eu");
                }

                if (PlayerPrefs.HasKey("MusicVolume"))
                {
                    if (GameObject.FindWithTag("Music"))
                    {
                        // The music source gets its volume straight from the saved value, not from
                        // the slider.
                        GameObject.FindWithTag("Music").GetComponent<AudioSource>().volume = PlayerPrefs.GetFloat("MusicVolume");
                    }
                }
            }
        }

        // Set last, so any handler call caused by the control assignments above returns without
        // saving.
        initialized = true;
        // Rebuilds the settings layout immediately, now that labels and values have changed.
        if (masterVolume)
            LayoutRebuilder.ForceRebuildLayoutImmediate(masterVolume.transform.parent.GetComponent<RectTransform>());
    }

    /// <summary>
    /// Saves the slider value, applies it to the global listener and disables the reverb zone while
    /// volume is zero, the same rule Start uses.
    /// </summary>
    public void VolumeChanged()
    {
        if (initialized)
        {
            PlayerPrefs.SetFloat("MasterVolume", masterVolume.value);
            AudioListener.volume = masterVolume.value;

            if (GameObject.Find("Reverb Zone (Name Important)"))
            {
                if (AudioListener.volume == 0)
                {
                    GameObject.Find("Reverb Zone (Name Important)").GetComponent<AudioReverbZone>().enabled = false;
                }
                else
                {
                    GameObject.Find("Reverb Zone (Name Important)").GetComponent<AudioReverbZone>().enabled = true;
                }
            }
        }
    }

    /// <summary>
    /// Only the object tagged Music is changed; other audio sources keep their volume.
    /// </summary>
    public void MusicVolumeChanged()
    {
        if (initialized)
        {
            PlayerPrefs.SetFloat("MusicVolume", musicVolume.value);

            if (GameObject.FindWithTag("Music"))
            {
                GameObject.FindWithTag("Music").GetComponent<AudioSource>().volume = musicVolume.value;
            }
        }
    }

    /// <summary>
    /// Saves the value before calling SetSensitivity, which takes no argument, on every MouseLook
    /// and ControllerKCC found in the scene.
    /// </summary>
    public void ViewSensitivityChanged()
    {
        if (initialized)
        {
            PlayerPrefs.SetFloat("ViewSensitivity", viewSensitivity.value);

            for (int i = 0; i < FindObjectsOfType<MouseLook>().Length; i++)
            {
                FindObjectsOfType<MouseLook>()[i].SetSensitivity();
            }

            for (int i = 0; i < FindObjectsOfType<ControllerKCC>().Length; i++)
            {
                FindObjectsOfType<ControllerKCC>()[i].SetSensitivity();
            }
        }
    }

    /// <summary>
    /// Same rule as Start: the slider value becomes both axes of the reference resolution.
    /// </summary>
    public void UIScaleChanged()
    {
        if (initialized)
        {
            PlayerPrefs.SetFloat("UIScale", UIScale.value);
            uiScaleVec.x = UIScale.value;
            uiScaleVec.y = UIScale.value;
            uiScaler.referenceResolution = uiScaleVec;
        }
    }

    /// <summary>
    /// Reflections are updated after the quality level changes. When no reflections preference is
    /// saved, they follow the new quality level.
    /// </summary>
    public void SetQualityLevel(int index)
    {
        UIStuff.loadingPanel.SetActive(true);
        QualitySettings.SetQualityLevel(index);
        UpdateRealtimeReflections();
        UIStuff.loadingPanel.SetActive(false);
    }

    /// <summary>
    /// Saves 1 or 0 and enables or disables the Volume to match the toggle.
    /// </summary>
    public void ImageEffectToggled()
    {
        if (initialized)
        {
            if (imageEffectToggle.isOn)
            {
                PlayerPrefs.SetInt("ImageEffects", 1);
                imageEffect.enabled = true;
            }
            else
            {
                PlayerPrefs.SetInt("ImageEffects", 0);
                imageEffect.enabled = false;
            }
        }
    }

    /// <summary>
    /// Saves 1 or 0 before updating, because UpdateRealtimeReflections reads the saved key rather
    /// than the toggle.
    /// </summary>
    public void RealtimeReflectionsToggled()
    {
        if (initialized)
        {
            if (realtimeReflectionsToggle.isOn)
            {
                PlayerPrefs.SetInt("RealtimeReflections", 1);
                UpdateRealtimeReflections();
            }
            else
            {
                PlayerPrefs.SetInt("RealtimeReflections", 0);
                UpdateRealtimeReflections();
            }
        }
    }

    /// <summary>
    /// Sets each probe from the saved preference, or from the quality level when none is saved.
    /// With the preference on, realtime probes are enabled, and in the Menu scene every probe is.
    /// With it off, realtime probes are disabled except in the Menu scene. With no preference,
    /// quality levels 0 and 1 disable realtime probes and level 2 or above enables them. Probes
    /// that are not realtime are touched only when the preference is on in the Menu scene.
    /// </summary>
    private void UpdateRealtimeReflections()
    {
        // FindObjectsOfType returns only active objects, so probes on inactive objects keep their
        // state.
        ReflectionProbe[] probes = FindObjectsOfType<ReflectionProbe>();

        if(PlayerPrefs.HasKey("RealtimeReflections"))
        {
            if (PlayerPrefs.GetInt("RealtimeReflections") == 1)
            {
                foreach (ReflectionProbe probe in probes)
                {
                    if (probe.mode == ReflectionProbeMode.Realtime || SceneManager.GetActiveScene().name == "Menu")
                    {
                        probe.enabled = true;
                    }
                }
            }
            else
            {
                foreach (ReflectionProbe probe in probes)
                {
                    if(probe.mode == ReflectionProbeMode.Realtime && SceneManager.GetActiveScene().name != "Menu")
                    {
                        probe.enabled = false;
                    }
                }
            }
        }
        else
        {
            if (QualitySettings.GetQualityLevel() < 2)
            {
                foreach (ReflectionProbe probe in probes)
                {
                    if (probe.mode == ReflectionProbeMode.Realtime)
                    {
                        probe.enabled = false;
                    }
                }
            }
            else
            {
                foreach (ReflectionProbe probe in probes)
                {
                    if (probe.mode == ReflectionProbeMode.Realtime)
                    {
                        probe.enabled = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Unlike Start, which also skips the Startup scene, this shows or hides on-screen input in
    /// every scene except Menu.
    /// </summary>
    public void OnScreenInput()
    {
        if (initialized)
        {
            if (onScreenInput.isOn)
            {
                PlayerPrefs.SetInt("OnScreenInput", 1);

                if (SceneManager.GetActiveScene().name != "Menu")
                {
                    StartCoroutine(CommonVars.inputManager.ScreenInput(true));
                }
            }
            else
            {
                PlayerPrefs.SetInt("OnScreenInput", 0);

                if (SceneManager.GetActiveScene().name != "Menu")
                {
                    StartCoroutine(CommonVars.inputManager.ScreenInput(false));
                }
            }
        }
    }

    /// <summary>
    /// Saves 1 or 0 and switches fullscreen to match the toggle.
    /// </summary>
    public void FullscreenToggled()
    {
        if (initialized)
        {
            if (fullscreenToggle.isOn)
            {
                PlayerPrefs.SetInt("Fullscreen", 1);
                Screen.fullScreen = true;
            }
            else
            {
                PlayerPrefs.SetInt("Fullscreen", 0);
                Screen.fullScreen = false;
            }
        }
    }

    /// <summary>
    /// Empty text only resets the placeholder prompt. A number below 10 clears the field and shows
    /// a warning. A number of 10 or more becomes the frame cap and is saved, so entering 144 sets
    /// targetFrameRate to 144.
    /// </summary>
    public void SetCustomFPS()
    {
        if(initialized)
        {
            if (string.IsNullOrEmpty(customFPS.text))
            {
                FPSPlaceholder.text = "Enter FPS here...";
            }
            else
            {
                if (int.Parse(customFPS.text) < 10)
                {
                    customFPS.text = "";
                    FPSPlaceholder.text = "Must be higher than 10!";
                }
                else
                {
                    Application.targetFrameRate = int.Parse(customFPS.text);
                    PlayerPrefs.SetInt("FPS", int.Parse(customFPS.text));
                }
            }
        }
    }

    /// <summary>
    /// Text that is not a number is ignored. The screensaver restarts by calling its Start again so
    /// the new time is read.
    /// </summary>
    public void SetCustomScreensaverTime()
    {
        // Any integer that parses is saved as it is, including zero or negative values.
        if (int.TryParse(customScreensaver.text, out int time))
        {
            PlayerPrefs.SetInt("ScreensaverTime", time);
            FindObjectOfType<Screensaver>().Start();
        }
    }

    /// <summary>
    /// Returns to the display's native size, keeping the mode the fullscreen toggle shows.
    /// </summary>
    public void ResetResolution()
    {
        Screen.SetResolution(Display.main.systemWidth, Display.main.systemHeight, fullscreenToggle.isOn);
    }

    /// <summary>
    /// Index 0 leaves the resolution unchanged and indexes 1 to 19 map to fixed sizes, for example
    /// 13 to 1920 by 1080. Any other index does nothing. The fullscreen toggle decides the mode in
    /// every case.
    /// </summary>
    public void SetResolution()
    {
        switch (resolution.value)
        {
            case 0:
                break;
            case 1:
                Screen.SetResolution(640, 360, fullscreenToggle.isOn);
                break;
            case 2:
                Screen.SetResolution(800, 600, fullscreenToggle.isOn);
                break;
            case 3:
                Screen.SetResolution(1024, 768, fullscreenToggle.isOn);
                break;
            case 4:
                Screen.SetResolution(1280, 720, fullscreenToggle.isOn);
                break;
            case 5:
                Screen.SetResolution(1280, 800, fullscreenToggle.isOn);
                break;
            case 6:
                Screen.SetResolution(1280, 1024, fullscreenToggle.isOn);
                break;
            case 7:
                Screen.SetResolution(1360, 768, fullscreenToggle.isOn);
                break;
            case 8:
                Screen.SetResolution(1366, 768, fullscreenToggle.isOn);
                break;
            case 9:
                Screen.SetResolution(1440, 900, fullscreenToggle.isOn);
                break;
            case 10:
                Screen.SetResolution(1536, 864, fullscreenToggle.isOn);
                break;
            case 11:
                Screen.SetResolution(1600, 900, fullscreenToggle.isOn);
                break;
            case 12:
                Screen.SetResolution(1680, 1050, fullscreenToggle.isOn);
                break;
            case 13:
                Screen.SetResolution(1920, 1080, fullscreenToggle.isOn);
                break;
            case 14:
                Screen.SetResolution(1920, 1200, fullscreenToggle.isOn);
                break;
            case 15:
                Screen.SetResolution(2048, 1152, fullscreenToggle.isOn);
                break;
            case 16:
                Screen.SetResolution(2560, 1080, fullscreenToggle.isOn);
                break;
            case 17:
                Screen.SetResolution(2560, 1440, fullscreenToggle.isOn);
                break;
            case 18:
                Screen.SetResolution(3440, 1440, fullscreenToggle.isOn);
                break;
            case 19:
                Screen.SetResolution(3840, 2160, fullscreenToggle.isOn);
                break;
        }
    }

    /// <summary>
    /// Mutes audio, activates the refresh objects and shows the loading panel, saves the index,
    /// then hands the locale switch to WaitUntilLangIsReady. The index is a position in the
    /// localization's available locale list, so saved values depend on that list's order.
    /// </summary>
    public void SetLanguage(int index)
    {
        AudioListener.volume = 0;
        for (int i = 0; i < langRefresh.Length; i++)
        {
            langRefresh[i].SetActive(true);
        }
        AudioListener.volume = 0;
        UIStuff.loadingState.text = "Changing Language...";
        UIStuff.loadingPanel.SetActive(true);
        AudioListener.volume = 0;
        PlayerPrefs.SetInt("Language", index);
        AudioListener.volume = 0;
        StartCoroutine(WaitUntilLangIsReady(index));

        // The kick notice appears once, in the Menu scene only: the flag is reset to 0 right after
        // the error is shown.
        if (SceneManager.GetActiveScene().name == "Menu")
        {
            if (PlayerPrefs.HasKey("KickedByAdmin"))
            {
                if (PlayerPrefs.GetInt("KickedByAdmin") == 1)
                {
                    UIStuff.ShowError(LangStrings.kickedByAdminTitle, LangStrings.kickedByAdminMessage);
                    PlayerPrefs.SetInt("KickedByAdmin", 0);
                }
            }
        }
    }

    /// <summary>
    /// Waits one frame and for localization to initialise, then selects the locale and waits again
    /// before switching the refresh objects off. Audio stays muted until the end, when the saved
    /// master volume, or 1 if none is saved, is restored. An index outside the available locales
    /// throws at the selection step, so nothing after it runs.
    /// </summary>
    private IEnumerator WaitUntilLangIsReady(int index)
    {
        AudioListener.volume = 0;
        yield return oneFrame;
        yield return LocalizationSettings.InitializationOperation;
        AudioListener.volume = 0;
        for (int i = 0; i < langRefresh.Length; i++)
        {
            AudioListener.volume = 0;
            langRefresh[i].SetActive(true);
        }
        UIStuff.loadingState.text = "Changing Language...";
        AudioListener.volume = 0;
        UIStuff.loadingPanel.SetActive(true);
        LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.Locales[index];
        yield return LocalizationSettings.InitializationOperation;

        for (int i = 0; i < langRefresh.Length; i++)
        {
            langRefresh[i].SetActive(false);
        }

        if (PlayerPrefs.HasKey("MasterVolume"))
        {
            AudioListener.volume = PlayerPrefs.GetFloat("MasterVolume");
        }
        else
        {
            AudioListener.volume = 1;
        }
        UIStuff.loadingPanel.SetActive(false);

        // Resets the credits scrollbar to 1 after the language change.
        if(credits)
        {
            credits.value = 1f;
        }
    }

    /// <summary>
    /// Unlike most handlers, this one is not gated by initialized, so a call during loading saves
    /// at once. The default toggle being on means custom input is off: the override is cleared, the
    /// lock is shown and 0 is saved.
    /// </summary>
    public void ToggleCustomInput()
    {
        if (defaultInputToggle.isOn)
        {
            CommonVars.inputManager.overrideDefaultInput = false;
            customInputLock.SetActive(true);
            PlayerPrefs.SetInt("CustomInput", 0);
        }
        else
        {
            CommonVars.inputManager.overrideDefaultInput = true;
            customInputLock.SetActive(false);
            PlayerPrefs.SetInt("CustomInput", 1);
        }
    }

    /// <summary>
    /// Maps the dropdown index to a region code in the same order Start uses, then shows a yes/no
    /// panel with SetRegion as its action. Indexes outside 0 to 6 fall back to eu.
    /// </summary>
    public void SetRegionPrompt()
    {
        if(initialized)
        {
            if (region.value == 0)
            {
                regionToSet = "eu";
                UIStuff.ShowYesNoPanel(LangStrings.setRegionPromptTitle, LangStrings.setRegionPromptMessage, SetRegion);
            }
            else if (region.value == 1)
            {
                regionToSet = "us";
                UIStuff.ShowYesNoPanel(LangStrings.setRegionPromptTitle, LangStrings.setRegionPromptMessage, SetRegion);
            }
            else if (region.value == 2)
            {
                regionToSet = "usw";
                UIStuff.ShowYesNoPanel(LangStrings.setRegionPromptTitle, LangStrings.setRegionPromptMessage, SetRegion);
            }
            else if (region.value == 3)
            {
                regionToSet = "asia";
                UIStuff.ShowYesNoPanel(LangStrings.setRegionPromptTitle, LangStrings.setRegionPromptMessage, SetRegion);
            }
            else if (region.value == 4)
            {
                regionToSet = "jp";
                UIStuff.ShowYesNoPanel(LangStrings.setRegionPromptTitle, LangStrings.setRegionPromptMessage, SetRegion);
            }
            else if (region.value == 5)
            {
                regionToSet = "kr";
                UIStuff.ShowYesNoPanel(LangStrings.setRegionPromptTitle, LangStrings.setRegionPromptMessage, SetRegion);
            }
            else if (region.value == 6)
            {
                regionToSet = "sa";
                UIStuff.ShowYesNoPanel(LangStrings.setRegionPromptTitle, LangStrings.setRegionPromptMessage, SetRegion);
            }
            else
            {
                regionToSet = "eu";
                UIStuff.ShowYesNoPanel(LangStrings.setRegionPromptTitle, LangStrings.setRegionPromptMessage, SetRegion);
            }
        }
    }

    /// <summary>
    /// Copies the pending code into the shared variable, saves it and calls SetRegion on the
    /// NetManager, which is searched for among inactive objects too.
    /// </summary>
    private void SetRegion()
    {
        CommonVars.preferedRegion = regionToSet;
        PlayerPrefs.SetString("PreferedRegion", CommonVars.preferedRegion);
        FindFirstObjectByType<NetManager>(FindObjectsInactive.Include).SetRegion();
    }

    public void ResetDataPrompt()
    {
        UIStuff.ShowYesNoPanel(LangStrings.promptResetAllSettingsTitle, LangStrings.promptResetAllSettingsMessage, ResetPlayerPrefs);
    }

    /// <summary>
    /// Deletes every saved preference and reloads the Menu scene, so all settings start again from
    /// their defaults.
    /// </summary>
    public void ResetPlayerPrefs()
    {
        PlayerPrefs.DeleteAll();
        SceneManager.LoadScene("Menu");
    }

    public void RequestAccountRemovalPrompt()
    {
        UIStuff.ShowYesNoPanel(LangStrings.removeMelvarelAccountTitle, LangStrings.removeMelvarelAccountText, RequestAccountRemoval);
    }

    /// <summary>
    /// Linux opens the mailto link through Process.Start and other platforms through
    /// Application.OpenURL. The message includes the username and the last seven characters of the
    /// account id, so the id must be at least seven characters long or Substring throws.
    /// </summary>
    private void RequestAccountRemoval()
    {
        // Any platform other than Linux
        if (Application.platform != RuntimePlatform.LinuxPlayer)
        {
            Application.OpenURL("mailto:support@mailhost.example?subject=Account%20Removal%20Request%20for%20" + AccountInfo.username + "&body=Hello,%20I%20would%20like%20to%20remove%20my%20data%20from%20Melvarel%20servers%20permanently.%20The%20last%207%20digits%20of%20my%20user%20ID%20is%20" + AccountInfo.id.Substring(AccountInfo.id.Length - 7));
        }
        else
        {
            //Linux Platform
            System.Diagnostics.Process.Start("mailto:support@mailhost.example?subject=Account%20Removal%20Request%20for%20" + AccountInfo.username + "&body=Hello,%20I%20would%20like%20to%20remove%20my%20data%20from%20Melvarel%20servers%20permanently.%20The%20last%207%20digits%20of%20my%20user%20ID%20is%20" + AccountInfo.id.Substring(AccountInfo.id.Length - 7));
        }
    }

    public void DeleteAvatarCachePrompt()
    {
        UIStuff.ShowYesNoPanel(LangStrings.removeAvatarCacheTitle, LangStrings.removeAvatarCacheText, DeleteAvatarCache);
    }

    /// <summary>
    /// Removes the Avatars folder under persistent data with everything in it. Any failure,
    /// including a missing folder, is shown as an error that adds the exception message. The
    /// loading panel is hidden either way.
    /// </summary>
    private void DeleteAvatarCache()
    {
        UIStuff.loadingState.text = "Attempting to delete...";
        UIStuff.loadingPanel.SetActive(true);
        // Delete
        try
        {
            Directory.Delete(Application.persistentDataPath + "/Avatars", true);
            UIStuff.ShowNotification(LangStrings.notifAvatarCacheRemovalSuccess);
        }
        catch (System.Exception e)
        {
            UIStuff.ShowError(LangStrings.notifAvatarCacheRemovalFailTitle, LangStrings.notifAvatarCacheRemovalFailText + e.Message);
        }

        UIStuff.loadingPanel.SetActive(false);
    }

    /// <summary>
    /// Recursively adds the byte length of every file in the folder and all its subfolders; an
    /// empty folder gives 0. A folder with a 10-byte file and a subfolder holding a 5-byte file
    /// gives 15.
    /// </summary>
    public static long DirSize(DirectoryInfo d)
    {
        long size = 0;
        // Add file sizes.
        FileInfo[] fis = d.GetFiles();
        foreach (FileInfo fi in fis)
        {
            size += fi.Length;
        }
        // Add subdirectory sizes.
        DirectoryInfo[] dis = d.GetDirectories();
        foreach (DirectoryInfo di in dis)
        {
            size += DirSize(di);
        }
        return size;
    }
}
