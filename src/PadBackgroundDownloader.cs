/*
 * Runs one persistent downloader that, in Play Store builds, fetches the Addressables dependencies
 * of a single address or label in the background and shows progress on a front-most overlay
 * canvas. Awake claims the static Instance, copies the build flag into CommonVars and seeds the
 * UI. Start queues the download for one frame later, and DownloadRoutine then polls the handle
 * each frame, updating State, Progress01, the byte counts and the status text until success,
 * failure or a timeout. Other code reads IsReady or GetWaitMessage to gate content, and can call
 * Retry after a failure.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

/// <summary>
/// The very early execution order lets Awake set Instance and CommonVars.playStoreVersion before
/// default-order scripts in the same scene run their own Awake.
/// </summary>
[DefaultExecutionOrder(-1000)]
public class PadBackgroundDownloader : MonoBehaviour
{
    /// <summary>
    /// DisabledForThisBuild is only set by BeginDownloadNow; in non-Play builds Awake leaves State
    /// at NotStarted.
    /// </summary>
    public enum DownloadState
    {
        DisabledForThisBuild,
        NotStarted,
        Downloading,
        Ready,
        Failed
    }

    [Header("Google Play Build")]
    [SerializeField] private bool playStoreVersion = false;

    [Header("Addressables / PAD")]
    [SerializeField] private string preloadAddressOrLabel = "pad_midgame_preload";
    [SerializeField] private bool startAutomatically = true;

    [Header("PAD UI")]
    [SerializeField] private GameObject loadingBarRoot;
    [SerializeField] private Slider loadingBar;
    [SerializeField] private Text statusText;
    /// <summary>
    /// Only consulted after a successful download; a failure always leaves the bar visible.
    /// </summary>
    [SerializeField] private bool hideWhenDone = false;

    [Header("Canvas Visibility")]
    [SerializeField] private bool forceScreenSpaceOverlay = true;
    /// <summary>
    /// Applied with overrideSorting, so this canvas draws above canvases with a lower sorting
    /// order.
    /// </summary>
    [SerializeField] private int canvasSortOrder = 9999;

    [Header("Status Text")]
    [SerializeField] private string preparingText = "Preparing DLC levels...";
    [SerializeField] private string downloadingText = "Downloading DLC levels... Check the progress in your device's notification bar";
    [SerializeField] private string readyText = "DLC levels loaded.";
    [SerializeField] private string failedText = "DLC download failed! Please check your connection and try again.";
    [SerializeField] private string disabledText = "DLC levels are available locally.";

    [Header("Download Safety")]
    [SerializeField] private float noProgressTimeoutSeconds = 120f;
    /// <summary>
    /// Measured in real (unscaled) seconds from the start of DownloadRoutine; 1800 is 30 minutes.
    /// </summary>
    [SerializeField] private float totalDownloadTimeoutSeconds = 1800f;

    public static PadBackgroundDownloader Instance { get; private set; }

    public DownloadState State { get; private set; } = DownloadState.NotStarted;
    public float Progress01 { get; private set; }
    public long DownloadedBytes { get; private set; }
    public long TotalBytes { get; private set; }
    public string LastError { get; private set; }
    public string CurrentStatusMessage { get; private set; }

    public bool IsReady
    {
        get { return !playStoreVersion || State == DownloadState.Ready; }
    }

    public bool IsBusy
    {
        get { return State == DownloadState.Downloading; }
    }

    /// <summary>
    /// Kept alive after completion because the download is started without auto-release, so Status
    /// can still be read; hasDownloadHandle records whether it holds a live request.
    /// </summary>
    private AsyncOperationHandle downloadHandle;
    private bool hasDownloadHandle = false;
    private Coroutine downloadCoroutine;

    private void Awake()
    {
        // The surviving instance is kept across scenes, so a second copy in a reloaded scene
        // removes itself.
        if (Instance != null && Instance != this)
        {
            Debug.Log("[PAD] Duplicate PadBackgroundDownloader destroyed: " + gameObject.name);
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);

        CommonVars.playStoreVersion = playStoreVersion;

        ForceCanvasToFront();

        // HidePadUi deactivates loadingBarRoot, and if that were this object it would also stop
        // its running coroutines.
        if (loadingBarRoot == gameObject)
        {
            Debug.LogError("[PAD] loadingBarRoot must be a child root, not the PADCanvas object itself.");
        }

        Progress01 = 0f;
        DownloadedBytes = 0;
        TotalBytes = 0;
        LastError = null;
        State = DownloadState.NotStarted;

        if (playStoreVersion)
        {
            ShowPadUi();
            SetStatusMessage(preparingText);
            UpdatePadUi();
        }
        else
        {
            SetStatusMessage(disabledText);
            UpdatePadUi();
            HidePadUi();
        }

        Debug.Log("[PAD] Awake. playStoreVersion=" + playStoreVersion + ", label=" + preloadAddressOrLabel);
    }

    private void Start()
    {
        Debug.Log("[PAD] Start. startAutomatically=" + startAutomatically + ", playStoreVersion=" + playStoreVersion);

        if (playStoreVersion && startAutomatically)
        {
            ShowPadUi();
            SetStatusMessage(preparingText);
            UpdatePadUi();
            // Stored so BeginDownloadNow can stop it before starting DownloadRoutine.
            downloadCoroutine = StartCoroutine(StartOnStartupSceneLoaded());
        }
    }

    private IEnumerator StartOnStartupSceneLoaded()
    {
        // Let Start-scene objects finish initializing before the download begins.
        yield return null;

        Debug.Log("[PAD] Startup scene loaded. Beginning DLC download immediately.");
        BeginDownloadNow();
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }

        // Releases any in-flight download so the Addressables operation is not left held after
        // this object goes away.
        ReleaseDownloadHandle();
    }

    public void BeginDownloadNow()
    {
        if (!playStoreVersion)
        {
            State = DownloadState.DisabledForThisBuild;
            Progress01 = 1f;
            DownloadedBytes = 0;
            TotalBytes = 0;
            LastError = null;

            SetStatusMessage(disabledText);
            UpdatePadUi();
            HidePadUi();
            return;
        }

        // Repeated calls while downloading or after success only refresh the UI instead of
        // starting a second download.
        if (State == DownloadState.Ready || State == DownloadState.Downloading)
        {
            ShowPadUi();
            UpdatePadUi();
            return;
        }

        if (string.IsNullOrEmpty(preloadAddressOrLabel))
        {
            FailDownload("Preload address is empty!");
            return;
        }

        ShowPadUi();

        // Stops any earlier routine so two loops never poll the same handle fields at once.
        if (downloadCoroutine != null)
        {
            StopCoroutine(downloadCoroutine);
        }

        downloadCoroutine = StartCoroutine(DownloadRoutine());
    }

    /// <summary>
    /// Ignored while a download runs; otherwise it releases the old handle and resets State to
    /// NotStarted so BeginDownloadNow passes its Ready guard, which also lets a finished download
    /// be fetched again.
    /// </summary>
    public void Retry()
    {
        if (!playStoreVersion)
        {
            return;
        }

        if (State == DownloadState.Downloading)
        {
            return;
        }

        ReleaseDownloadHandle();

        State = DownloadState.NotStarted;
        Progress01 = 0f;
        DownloadedBytes = 0;
        TotalBytes = 0;
        LastError = null;

        ShowPadUi();
        SetStatusMessage("Retrying DLC download...");
        UpdatePadUi();
        BeginDownloadNow();
    }

    public bool CanLoadPreloadedContentNow()
    {
        return IsReady;
    }

    public string GetWaitMessage()
    {
        // A failure reports the specific LastError set by FailDownload, falling back to
        // failedText; NotStarted and DisabledForThisBuild both yield preparingText.
        if (State == DownloadState.Failed)
        {
            if (!string.IsNullOrEmpty(LastError))
            {
                return LastError;
            }
            return failedText;
        }

        if (State == DownloadState.Ready)
        {
            return string.Empty;
        }

        if (State == DownloadState.Downloading)
        {
            return BuildDownloadingMessage();
        }

        return preparingText;
    }

    private IEnumerator DownloadRoutine()
    {
        State = DownloadState.Downloading;
        LastError = null;
        Progress01 = 0f;
        DownloadedBytes = 0;
        TotalBytes = 0;

        ShowPadUi();
        SetStatusMessage(downloadingText + " 0%");
        UpdatePadUi();

        Debug.Log("[PAD] Starting DLC dependency download for label/address: " + preloadAddressOrLabel);

        // The false argument turns off auto-release, keeping the handle valid after IsDone so
        // Status and OperationException can be read; every exit path releases it explicitly.
        downloadHandle = Addressables.DownloadDependenciesAsync(preloadAddressOrLabel, false);
        hasDownloadHandle = true;

        float startTime = Time.realtimeSinceStartup;
        float lastProgressTime = Time.realtimeSinceStartup;
        // Starting at -1 makes the first poll, even at 0%, count as progress and restart the stall
        // clock.
        float lastProgressValue = -1f;

        while (!downloadHandle.IsDone)
        {
            UpdateDownloadProgress();

            // Progress must grow by more than 0.001 to reset the stall clock; from 0.420, a
            // reading of 0.4205 does not count but 0.4215 does.
            if (Progress01 > lastProgressValue + 0.001f)
            {
                lastProgressValue = Progress01;
                lastProgressTime = Time.realtimeSinceStartup;
            }

            if (Time.realtimeSinceStartup - startTime > totalDownloadTimeoutSeconds)
            {
                FailDownload("DLC download timed out! Please check your connection and try again.");
                ReleaseDownloadHandle();
                downloadCoroutine = null;
                yield break;
            }

            if (Progress01 > 0f && Progress01 < 1f && Time.realtimeSinceStartup - lastProgressTime > noProgressTimeoutSeconds)
            {
                FailDownload("DLC download stopped making progress! Please check your connection and try again.");
                ReleaseDownloadHandle();
                downloadCoroutine = null;
                yield break;
            }

            yield return null;
        }

        // One last poll after completion captures the final byte counts before the result is
        // checked.
        UpdateDownloadProgress();

        if (!downloadHandle.IsValid())
        {
            FailDownload("DLC download operation became invalid!");
            ReleaseDownloadHandle();
            downloadCoroutine = null;
            yield break;
        }

        if (downloadHandle.Status == AsyncOperationStatus.Succeeded)
        {
            State = DownloadState.Ready;
            Progress01 = 1f;

            // If the total was never known, DownloadedBytes keeps its last value rather than being
            // guessed.
            if (TotalBytes > 0)
            {
                DownloadedBytes = TotalBytes;
            }

            LastError = null;

            ShowPadUi();
            SetStatusMessage(readyText);
            UpdatePadUi();

            Debug.Log("[PAD] DLC dependency download completed successfully.");
        }
        else
        {
            string error = failedText;

            if (downloadHandle.OperationException != null)
            {
                error = error + " " + downloadHandle.OperationException.Message;
            }

            FailDownload(error);
            ReleaseDownloadHandle();
            downloadCoroutine = null;
            yield break;
        }

        // Success releases the handle and hides the bar only when hideWhenDone is set.
        ReleaseDownloadHandle();
        downloadCoroutine = null;
        HidePadUiIfAppropriate();
    }

    private void UpdateDownloadProgress()
    {
        if (!hasDownloadHandle || !downloadHandle.IsValid())
        {
            return;
        }

        DownloadStatus status = downloadHandle.GetDownloadStatus();

        // Byte counts are preferred; 30 MB of 120 MB gives 0.25. When no total is reported,
        // PercentComplete is used instead.
        if (status.TotalBytes > 0)
        {
            TotalBytes = status.TotalBytes;
            DownloadedBytes = status.DownloadedBytes;
            Progress01 = Mathf.Clamp01((float)status.DownloadedBytes / (float)status.TotalBytes);
        }
        else
        {
            Progress01 = Mathf.Clamp01(downloadHandle.PercentComplete);

            if (TotalBytes > 0)
            {
                // Estimates bytes from the last known total; 0.5 of a 120 MB total gives 60 MB.
                DownloadedBytes = (long)(TotalBytes * Progress01);
            }
        }

        SetStatusMessage(BuildDownloadingMessage());
        UpdatePadUi();
    }

    private string BuildDownloadingMessage()
    {
        // P0 rounds to a whole percent in the current culture's format, so 0.256 shows as about
        // 26%.
        string percent = Progress01.ToString("P0");

        if (TotalBytes > 0)
        {
            return downloadingText + " " + percent + " (" + FormatBytes(DownloadedBytes) + " / " + FormatBytes(TotalBytes) + ")";
        }

        // Without a known total the message carries no percentage at all.
        return downloadingText;
    }

    private void FailDownload(string error)
    {
        State = DownloadState.Failed;
        LastError = error;

        Debug.LogError("[PAD] " + error);
        ShowPadUi();
        SetStatusMessage(error);
        UpdatePadUi();
    }

    /// <summary>
    /// The flag is cleared even when the handle was already invalid, so a later call never releases
    /// the same handle twice.
    /// </summary>
    private void ReleaseDownloadHandle()
    {
        if (hasDownloadHandle && downloadHandle.IsValid())
        {
            Addressables.Release(downloadHandle);
        }

        hasDownloadHandle = false;
    }

    private void ShowPadUi()
    {
        ForceCanvasToFront();

        if (loadingBarRoot != null)
        {
            loadingBarRoot.SetActive(true);
        }

        if (loadingBar != null)
        {
            loadingBar.gameObject.SetActive(true);
        }

        if (statusText != null)
        {
            statusText.gameObject.SetActive(true);
        }

        // Forces layout to rebuild now so the bar appears in the same frame, before any later
        // blocking work.
        Canvas.ForceUpdateCanvases();
    }

    private void HidePadUi()
    {
        if (loadingBarRoot != null)
        {
            loadingBarRoot.SetActive(false);
        }
    }

    private void HidePadUiIfAppropriate()
    {
        if (!hideWhenDone)
        {
            return;
        }

        HidePadUi();
    }

    /// <summary>
    /// Resets the slider range each time so Progress01 in 0..1 maps straight to the bar's fill.
    /// </summary>
    private void UpdatePadUi()
    {
        ForceCanvasToFront();

        if (loadingBar != null)
        {
            loadingBar.minValue = 0f;
            loadingBar.maxValue = 1f;
            loadingBar.value = Progress01;
        }

        if (statusText != null)
        {
            statusText.text = CurrentStatusMessage;
        }

        Canvas.ForceUpdateCanvases();
    }

    private void SetStatusMessage(string message)
    {
        CurrentStatusMessage = message;

        if (statusText != null)
        {
            statusText.text = message;
        }
    }

    /// <summary>
    /// Runs on every show and update, so render mode, sort order and sibling position are reapplied
    /// even if other code changed them.
    /// </summary>
    private void ForceCanvasToFront()
    {
        if (!forceScreenSpaceOverlay)
        {
            return;
        }

        Canvas canvas = GetComponent<Canvas>();

        if (canvas != null)
        {
            canvas.enabled = true;
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.overrideSorting = true;
            canvas.sortingOrder = canvasSortOrder;
        }

        CanvasGroup group = GetComponent<CanvasGroup>();

        if (group != null)
        {
            group.alpha = 1f;
            // The overlay neither takes input nor blocks raycasts, so taps still reach the UI
            // beneath it.
            group.interactable = false;
            group.blocksRaycasts = false;
        }

        transform.SetAsLastSibling();
    }

    /// <summary>
    /// Uses 1024-based units: 1536 gives "1.5 KB", 1572864 gives "1.5 MB", and anything under 1024
    /// is shown as whole bytes.
    /// </summary>
    private static string FormatBytes(long bytes)
    {
        if (bytes >= 1024f * 1024f * 1024f)
        {
            return ((float)bytes / (1024f * 1024f * 1024f)).ToString("0.00") + " GB";
        }

        if (bytes >= 1024f * 1024f)
        {
            return ((float)bytes / (1024f * 1024f)).ToString("0.0") + " MB";
        }

        if (bytes >= 1024f)
        {
            return ((float)bytes / 1024f).ToString("0.0") + " KB";
        }

        return bytes.ToString() + " B";
    }
}
