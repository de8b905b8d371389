/*
 * Fetches one page of up to ten shared avatars from a web service, fills ten preview slots with
 * each one's name, rank, likes, vehicle and commentary, and then downloads a rendered image for
 * each slot. GetAvatars is the central coroutine. The page buttons, the jump field and the filter
 * toggle each stop everything that is running and restart it, and it in turn starts ten per-slot
 * image coroutines in two batches of five. ShowcaseMe copies one slot's stored data into the
 * detail view, and LikeOrDislike posts a like toggle for the avatar that view shows. Update reads
 * the per-slot request and busy arrays to draw each slot's progress ring.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Enabling the component starts a fresh fetch and disabling it stops every coroutine, so its
/// active state drives all network work here.
/// </summary>
public class AvatarShowcase : MonoBehaviour
{
    [SerializeField] private MenuSkin skinLoader;
    [SerializeField] private GameObject nothingToShow;
    /// <summary>
    /// Needs at least ten entries, because every loop and every image coroutine indexes slots 0 to
    /// 9 directly.
    /// </summary>
    [SerializeField] private AvatarButton[] avatarButtons;
    /// <summary>
    /// Shared placeholder texture for all slots; GetAvatars destroys only downloaded previews and
    /// always skips this one.
    /// </summary>
    [SerializeField] private Texture loadingAvatar;
    [SerializeField] private Sprite loadingPFP;
    /// <summary>
    /// Chosen by a substring of a row's vehicle name; the last one is used for any name that
    /// matches none of the others.
    /// </summary>
    [SerializeField] private Sprite livethinkLogo, joltLogo, ehsanMotorsLogo, masherLogo;
    [SerializeField] private Button prevPage, nextPage;
    [SerializeField] private Text pageNo;
    [SerializeField] private TMP_InputField jumpTo;

    [SerializeField] private Toggle melvarelCommentary, myFavs;

    /// <summary>
    /// The like label doubles as state: "Dislike" means the current user already likes the shown
    /// avatar, and LikeOrDislikeStart reads it to decide whether to subtract or add one.
    /// </summary>
    [SerializeField] private Text usernameShowcase, likeCountShowcase, likeOrDislikeTextShowcase;
    public Text commentaryTitleShowcase, commentaryShowcase;
    [SerializeField] private GameObject commentaryButtonShowcase;
    [SerializeField] private TMP_InputField commentaryInputFieldShowcase;
    [SerializeField] private Text rankShowcase;
    [SerializeField] private Image rankImageShowcase, pfpShowcase;
    /// <summary>
    /// Root of the vehicle preview, moved between two poses by ShowcaseMe and ShowcaseBack.
    /// </summary>
    [SerializeField] private Transform cars;

    /// <summary>
    /// Holds one slot's widgets plus the strings parsed from its row. Because it is a struct stored
    /// in an array, its string fields must be written through avatarButtons[i]; a write to a
    /// foreach copy would be lost, while widget changes made through a copy still reach the shared
    /// objects.
    /// </summary>
    [System.Serializable]
    private struct AvatarButton
    {
        public string id;
        public Button butt;
        public Image loading;
        public RawImage avatarPreview;
        public Text usernameText;
        public Text rankText;
        public Image rankImage;
        public Image pfpHidden;
        public Text likesCountText;
        public Image vehicleIcon;
        public GameObject hasMelvarelCommentary;
        /// <summary>
        /// commentary holds "title&amp;body" text, vehicle is empty when the row has none, and
        /// avatarURL keeps only the part of the row's URL field before its first '&amp;'.
        /// </summary>
        public string commentary, vehicle, avatarURL;
    }
    /// <summary>
    /// Shared by the list fetch and the like request; each assigns it inside its own using block.
    /// </summary>
    UnityWebRequest currentWebRequest;
    WWWForm currentForm;
    /// <summary>
    /// page is 1-based. retries counts consecutive connection failures and is shared by both
    /// request coroutines; any successful response resets it.
    /// </summary>
    int page = 1, retries = 0;
    WaitForSeconds oneSecWait;
    /// <summary>
    /// One image request per slot index 0 to 9. GetAvatars disposes and nulls them before a slot is
    /// reused.
    /// </summary>
    UnityWebRequest[] downloadingTextureWebRequest = new UnityWebRequest[10];
    /// <summary>
    /// True while a slot's image coroutine is running. Update reads that slot's request only while
    /// this is set.
    /// </summary>
    bool[] gettingTextures = new bool[10];
    WaitUntil halfDone;
    /// <summary>
    /// Set from the item count in each successful response; the paging methods compare page against
    /// it.
    /// </summary>
    int totalPages;

    private void Start()
    {
        // Passing true includes inactive objects in the search, so the component is found even
        // while its object is hidden. ShowcaseMe fills it for admin accounts.
        adminCommentary = FindObjectOfType<AdminCommentary>(true);
    }

    /// <summary>
    /// The initial pose sits at the origin facing -180 degrees of yaw; the showcase pose is pushed
    /// 5 units along z and turned to -150.
    /// </summary>
    Vector3 carsInitialPos, carsShowcasePos, carsInitialRot, carsShowcaseRot;

    private void OnEnable()
    {
        // Set before the fetch starts. GetAvatars runs synchronously only up to sending its first
        // request, and it uses oneSecWait and halfDone only after that yield, so assigning them
        // after StartCoroutine still works.
        areAvatarsRefreshed = new WaitUntil(() => { return avatarsRefreshed; });
        StartCoroutine(GetAvatars());
        oneSecWait = new WaitForSeconds(1);
        // Only slots 0 to 4 are checked, and a slot with no request counts as done. GetAvatars waits
        // on this before starting the second five downloads, so no more than five image requests run
        // at once.
        halfDone = new WaitUntil(() => { return (downloadingTextureWebRequest[0] == null || downloadingTextureWebRequest[0].isDone) && (downloadingTextureWebRequest[1] == null || downloadingTextureWebRequest[1].isDone) && (downloadingTextureWebRequest[2] == null || downloadingTextureWebRequest[2].isDone) && (downloadingTextureWebRequest[3] == null || downloadingTextureWebRequest[3].isDone) && (downloadingTextureWebRequest[4] == null || downloadingTextureWebRequest[4].isDone); });
        carsInitialPos = new Vector3(0, -0.04f, 0);
        carsShowcasePos = new Vector3(0, -0.04f, 5);
        carsInitialRot = new Vector3(0, -180, 0);
        carsShowcaseRot = new Vector3(0, -150, 0);
    }

    private void OnDisable()
    {
        // Requests still in flight stay in their slots until the next GetAvatars disposes them.
        StopAllCoroutines();
    }

    private void Update()
    {
        // A slot's ring is yellow and full while no bytes have arrived, then cyan and filling with
        // progress from 0 to 1; for example, progress 0.4 fills 40%. Once the request is done, the
        // image coroutine sets the final white or red color.
        for (int i = 0; i < 10; i++)
        {
            // The busy flag is checked first, so a slot whose request is null or already disposed
            // is never read while its flag is false.
            if (gettingTextures[i] && !downloadingTextureWebRequest[i].isDone)
            {
                if (downloadingTextureWebRequest[i].downloadProgress == 0)
                {
                    avatarButtons[i].loading.color = Color.yellow;
                    avatarButtons[i].loading.fillAmount = 1;
                }
                else
                {
                    avatarButtons[i].loading.color = Color.cyan;
                    avatarButtons[i].loading.fillAmount = downloadingTextureWebRequest[i].downloadProgress;
                }
            }
        }
    }

    public void NextPage()
    {
        // Stopping first keeps the old page's coroutines from writing into slots that the new page
        // reuses.
        StopAllCoroutines();
        page++;
        // GetAvatars runs up to its first yield inside this call and enables both page buttons
        // there, so the checks below run after it and decide the buttons until the response sets
        // them again. For example, moving from page 1 to page 2 of 2 enables previous and disables
        // next.
        StartCoroutine(GetAvatars());
        if (page == 2) prevPage.interactable = true;
        if (page == totalPages) nextPage.interactable = false;
    }

    public void PrevPage()
    {
        StopAllCoroutines();
        // The guard keeps page at a minimum of 1; on page 1 this still reloads page 1.
        if (page > 1)
            page--;
        StartCoroutine(GetAvatars());
        if (page == 1) prevPage.interactable = false;
        if (page != totalPages) nextPage.interactable = true;
    }

    public void JumpToPage()
    {
        // Only a whole number from 1 to totalPages is accepted. Input such as "0", "-3", "abc", or
        // a number above totalPages shows a notification and leaves the current page running.
        if (!int.TryParse(jumpTo.text, out int jumpPage) || jumpPage > totalPages || jumpPage <= 0)
        {
            UIStuff.ShowNotification(LangStrings.pageNumberOutOfBounds);
        }
        else
        {
            StopAllCoroutines();
            // Parses the same text again, giving the same value already held in jumpPage.
            page = int.Parse(jumpTo.text);
            StartCoroutine(GetAvatars());
            if (page == 1)
            {
                prevPage.interactable = false;
            }
            else
            {
                prevPage.interactable = true;
            }

            if (page == totalPages)
            {
                nextPage.interactable = false;
            }
            else
            {
                nextPage.interactable = true;
            }
        }
    }

    public void MelvarelCommentaryToggled()
    {
        // Changing the filter can change the item count, so browsing restarts at page 1.
        page = 1;
        StopAllCoroutines();
        StartCoroutine(GetAvatars());
    }

    WaitUntil areAvatarsRefreshed;
    bool avatarsRefreshed = false;
    /// <summary>
    /// Posts the account id, the page number and two yes/no filter flags. A usable body contains
    /// "Success!" and splits on '~': part 0 holds the user's liked ids joined by commas after the
    /// marker, part 1 the total item count, and parts 2 onward up to ten rows. Each row splits on
    /// '|' into username, profile picture index, id, avatar URL field, like count, commentary and
    /// rank.
    /// </summary>
    IEnumerator GetAvatars()
    {
        // Both start enabled here and are narrowed once the response gives totalPages.
        prevPage.interactable = true;
        nextPage.interactable = true;
        avatarsRefreshed = false;
        // The previous page's image requests and downloaded previews are released before the slots
        // are used again.
        for (int i = 0; i < 10; i++)
        {
            downloadingTextureWebRequest[i]?.Dispose();
            downloadingTextureWebRequest[i] = null;
            gettingTextures[i] = false;
            // loadingAvatar is excluded because every slot shares it, unlike the per-slot
            // downloads.
            if (avatarButtons[i].avatarPreview.texture && avatarButtons[i].avatarPreview.texture != loadingAvatar) Destroy(avatarButtons[i].avatarPreview.texture);
        }
        // The foreach works on copies of the structs but writes only through their widget
        // references, so these changes still reach the shown UI.
        foreach (AvatarButton avatarButton in avatarButtons)
        {
            avatarButton.usernameText.text = "Loading...";
            avatarButton.likesCountText.text = "...";
            avatarButton.avatarPreview.texture = loadingAvatar;
            avatarButton.rankText.text = "...";
            avatarButton.rankImage.color = Color.white;
            avatarButton.loading.fillAmount = 0;
            avatarButton.vehicleIcon.gameObject.SetActive(false);
            avatarButton.hasMelvarelCommentary.SetActive(false);
            // Slots stay unclickable until the row parse below sets them interactable again.
            avatarButton.butt.interactable = false;
        }
        UIStuff.loadingPanel.SetActive(true);
        UIStuff.loadingState.text = "Getting Avatars...";
        currentForm = new WWWForm();
        currentForm.AddField("id", AccountInfo.id);
        currentForm.AddField("page", page);
        currentForm.AddField("commentary", (melvarelCommentary.isOn) ? "yes" : "no");
        currentForm.AddField("myfavs", (myFavs.isOn) ? "yes" : "no");
        currentForm.AddField("token", "YOUR_API_TOKEN");
        // The using block disposes the request when it ends. On the success path that happens only
        // after the first five images finish, because the halfDone wait sits inside the block.
        using (currentWebRequest = UnityWebRequest.Post("https://gamehub.example/lore/avatar-showcase.php", currentForm))
        {
            yield return currentWebRequest.SendWebRequest();
            yield return new WaitUntil(() => { return currentWebRequest.isDone; });
            if (currentWebRequest.result == UnityWebRequest.Result.Success)
            {
                UIStuff.loadingPanel.SetActive(false);
                retries = 0;
                // This exact body is treated as a server-side error even though the transfer
                // itself succeeded.
                if (currentWebRequest.downloadHandler.text == "Error 404: Page Not Found!")
                {
                    UIStuff.ShowError(LangStrings.errorUnknownTitle, LangStrings.errorUnknownMessage);
                }
                else if (currentWebRequest.downloadHandler.text.Contains("Success!"))
                {
                    string[] data = currentWebRequest.downloadHandler.text.Split('~');
                    // For example, a part 0 of "Success!3,17" becomes ",3,17,", so each id can be
                    // searched with commas on both sides.
                    myLikes = "," + data[0].Replace("Success!", "") + ",";
                    // An item count of "0" shows the empty state as a single page and hides every
                    // slot.
                    if (data[1] == "0")
                    {
                        nothingToShow.SetActive(true);
                        totalPages = 1;
                        nextPage.interactable = false;
                        prevPage.interactable = false;
                        pageNo.text = "1 / 1";
                        for (int i = 0; i < 10; i++)
                        {
                            avatarButtons[i].butt.gameObject.SetActive(false);
                        }
                    }
                    else
                    {
                        nothingToShow.SetActive(false);
                        // Example: 23 items gives 2.3, which the ceiling rounds to 3 pages. The
                        // float passes through a string to become an int.
                        totalPages = int.Parse(Mathf.Ceil(float.Parse(data[1]) / 10).ToString());
                        // With a single page, both paging buttons are disabled.
                        if (totalPages == 1)
                        {
                            nextPage.interactable = false;
                            prevPage.interactable = false;
                        }
                        pageNo.text = page.ToString() + " / " + totalPages.ToString();
                        if (page == 1)
                        {
                            prevPage.interactable = false;
                        }
                        if (page == totalPages)
                        {
                            nextPage.interactable = false;
                        }

                        for (int i = 0; i < 10; i++)
                        {
                            // The rows present number data.Length - 2. For example, page 3 of 23
                            // items has three rows, so data.Length is 5 and slots 3 to 9 are
                            // hidden.
                            if (data.Length <= i + 2)
                            {
                                avatarButtons[i].butt.gameObject.SetActive(false);
                            }
                            else
                            {

                                avatarButtons[i].butt.gameObject.SetActive(true);
                                string[] cacheData = data[i + 2].Split('|');

                                // Only the part before the first '&' is kept as the URL. The rest
                                // of the field carries extra values, and its fourth '&' part is
                                // the vehicle read below.
                                avatarButtons[i].avatarURL = cacheData[3].Split("&")[0];
                                avatarButtons[i].usernameText.text = cacheData[0];
                                // The row's picture index selects from the profilePics list of the
                                // account settings component, which is searched again for each
                                // row. The sprite is kept on a hidden image so that ShowcaseMe can
                                // copy it later.
                                avatarButtons[i].pfpHidden.sprite = FindObjectOfType<MelvarelAccountSettings>().profilePics[int.Parse(cacheData[1])];
                                // Special ranks are shown verbatim. Any other rank is divided by
                                // 1000 and floored, so "12500" shows as "12". The color always
                                // comes from the full rank string.
                                if (AccountInfo.IsSpecialRank(cacheData[6]))
                                {
                                    avatarButtons[i].rankText.text = cacheData[6];
                                }
                                else
                                {
                                    avatarButtons[i].rankText.text = Mathf.Floor(float.Parse(cacheData[6]) / 1000).ToString();
                                }
                                avatarButtons[i].rankImage.color = AccountInfo.RankColor(cacheData[6]);
                                avatarButtons[i].id = cacheData[2];
                                // The id is matched whole inside the comma list of liked ids
                                // from data[0].
                                if (myLikes.Contains("," + avatarButtons[i].id + ","))
                                {
                                    avatarButtons[i].likesCountText.transform.parent.GetComponent<Image>().color = Color.yellow;
                                }
                                else
                                {
                                    avatarButtons[i].likesCountText.transform.parent.GetComponent<Image>().color = Color.white;
                                }

                                // The vehicle is the fourth '&' part of the URL field; for
                                // example, "a.glb&x&y&CarName" gives "CarName". An empty value or
                                // "No Car Default" means no vehicle.
                                if (cacheData[3].Split("&").Length > 3 && !string.IsNullOrEmpty(cacheData[3].Split("&")[3]) && cacheData[3].Split("&")[3] != "No Car Default")
                                {
                                    avatarButtons[i].vehicleIcon.gameObject.SetActive(true);
                                    // The substrings are tested in order and the first match wins;
                                    // a name matching none of them gets the last logo.
                                    avatarButtons[i].vehicleIcon.sprite = (cacheData[3].Split("&")[3].Contains("Livethink")) ? livethinkLogo : (cacheData[3].Split("&")[3].Contains("Ehsan")) ? ehsanMotorsLogo : (cacheData[3].Split("&")[3].Contains("Jolt")) ? joltLogo : masherLogo;
                                    avatarButtons[i].vehicle = cacheData[3].Split("&")[3];
                                }
                                else
                                {
                                    avatarButtons[i].vehicleIcon.gameObject.SetActive(false);
                                    avatarButtons[i].vehicle = "";
                                }
                                avatarButtons[i].likesCountText.text = cacheData[4];
                                // The marker shows for any non-empty commentary. The stored copy
                                // has its backslashes removed, and ShowcaseMe later splits it on
                                // '&' into title and body.
                                avatarButtons[i].hasMelvarelCommentary.SetActive(cacheData[5] != "");
                                avatarButtons[i].commentary = cacheData[5].Replace("\\", "");
                                avatarButtons[i].butt.interactable = true;
                            }
                        }

                        // Each image coroutine runs synchronously up to sending its request, so
                        // the first five downloads are all in flight before the wait below.
                        StartCoroutine(GetTexture1(data));
                        StartCoroutine(GetTexture2(data));
                        StartCoroutine(GetTexture3(data));
                        StartCoroutine(GetTexture4(data));
                        StartCoroutine(GetTexture5(data));
                        yield return halfDone;
                        // The second batch, slots 5 to 9, starts only after every request in slots
                        // 0 to 4 reports done.
                        StartCoroutine(GetTexture6(data));
                        StartCoroutine(GetTexture7(data));
                        StartCoroutine(GetTexture8(data));
                        StartCoroutine(GetTexture9(data));
                        StartCoroutine(GetTexture10(data));
                    }
                }
                else
                {
                    // Any other successful body, one with neither the error text nor "Success!",
                    // ends here without filling the slots.
                    UIStuff.ShowError("Unknown Error", "Failed to load the avatars due to an unknown error! Please contact the developer at contact@gamehub.example");
                    Debug.LogError("Error: " + currentWebRequest.downloadHandler.text);
                }
            }
            else
            {
                // retries rises from 0 to 5 over five retries spaced one second apart. The failure
                // that finds it already at 5 gives up, so the notification comes after six failed
                // attempts in a row.
                if (retries > 4)
                {
                    UIStuff.loadingPanel.SetActive(false);
                    UIStuff.ShowNotification("<color=red>ERROR</color>: Failed to load the avatars after 4 tries!");
                    UIStuff.ReportUWRError(currentWebRequest);
                }
                else
                {
                    retries++;
                    UIStuff.loadingPanel.SetActive(true);
                    UIStuff.loadingState.text = "Failed to connect. Retrying...";
                    yield return oneSecWait;
                    // The new coroutine repeats the whole reset and resend; retries carries over
                    // between the attempts.
                    StartCoroutine(GetAvatars());
                }
            }
        }
        // On a successful page with items, this point is reached only after the first five
        // downloads finish and the second batch has started.
        avatarsRefreshed = true;
    }


    public void LikeOrDislike()
    {
        // Passes false, so a successful reply updates the detail view's count and label.
        StartCoroutine(LikeOrDislikeStart(false));
    }
    /// <summary>
    /// Sends the current account as liker and currentShowcasing as likee, so ShowcaseMe must have
    /// set that id first. Its retry handling follows the same rule as GetAvatars and shares its
    /// retries counter.
    /// </summary>
    public IEnumerator LikeOrDislikeStart(bool selfLike)
    {
        UIStuff.loadingPanel.SetActive(true);
        UIStuff.loadingState.text = "One Moment...";
        currentForm = new WWWForm();
        currentForm.AddField("platform", "Backrooms_The_Lore_Avatar_Likes");
        currentForm.AddField("liker", AccountInfo.id);
        currentForm.AddField("likee", currentShowcasing);
        currentForm.AddField("token", "YOUR_API_TOKEN");
        using (currentWebRequest = UnityWebRequest.Post("https://gamehub.example/id/like-dislike.php", currentForm))
        {
            yield return currentWebRequest.SendWebRequest();
            yield return new WaitUntil(() => { return currentWebRequest.isDone; });
            if (currentWebRequest.result == UnityWebRequest.Result.Success)
            {
                retries = 0;
                if (currentWebRequest.downloadHandler.text == "Error 404: Page Not Found!")
                {
                    UIStuff.loadingPanel.SetActive(false);
                    UIStuff.ShowError("Unexpected Error", "An unexpected error has occured! Please update your game or contact the developer at contact@gamehub.example");
                }
                else if (!selfLike)
                {
                    if (currentWebRequest.downloadHandler.text.Contains("Success!"))
                    {
                        // A "Dislike" label means the user had liked this avatar, so success
                        // subtracts one and flips the label to "Like" (7 becomes 6); otherwise it
                        // adds one (7 becomes 8). The count text must parse as an integer.
                        if (likeOrDislikeTextShowcase.text == "Dislike")
                        {
                            likeCountShowcase.text = (int.Parse(likeCountShowcase.text) - 1).ToString();
                            likeOrDislikeTextShowcase.text = "Like";
                        }
                        else
                        {
                            likeCountShowcase.text = (int.Parse(likeCountShowcase.text) + 1).ToString();
                            likeOrDislikeTextShowcase.text = "Dislike";
                        }
                        // Deactivating this object runs OnDisable, which stops its coroutines. If
                        // the object is enabled again, OnEnable fetches the list again, so the new
                        // like state shows in the slots.
                        transform.GetChild(0).gameObject.SetActive(true);
                        gameObject.SetActive(false);
                        UIStuff.loadingPanel.SetActive(false);
                    }
                    else
                    {
                        UIStuff.loadingPanel.SetActive(false);
                        UIStuff.ShowError("Unknown Error", "Failed to load due to an unknown error! Please contact the developer at contact@gamehub.example");
                        Debug.LogError("Error: " + currentWebRequest.downloadHandler.text);
                    }
                }
            }
            else
            {
                // As in GetAvatars, five retries one second apart come before the notification.
                if (retries > 4)
                {
                    UIStuff.loadingPanel.SetActive(false);
                    UIStuff.ShowNotification("<color=red>ERROR</color>: Failed to load after 4 tries!");
                    UIStuff.ReportUWRError(currentWebRequest);
                }
                else
                {
                    retries++;
                    UIStuff.loadingPanel.SetActive(true);
                    UIStuff.loadingState.text = "Failed to connect. Retrying...";
                    yield return oneSecWait;
                    StartCoroutine(LikeOrDislikeStart(selfLike));
                }
            }
        }
    }

    /// <summary>
    /// Id of the avatar in the detail view, set by ShowcaseMe and sent as likee.
    /// </summary>
    public string currentShowcasing;
    /// <summary>
    /// Comma-wrapped list of liked ids, rebuilt on each successful fetch. It stays null until the
    /// first one, and ShowcaseMe searches it.
    /// </summary>
    string myLikes;
    private AdminCommentary adminCommentary;
    /// <summary>
    /// who is a slot index from 0 to 9. The view is filled from the stored strings and widget texts
    /// that GetAvatars wrote for that slot.
    /// </summary>
    public void ShowcaseMe(int who)
    {
        currentShowcasing = avatarButtons[who].id;

        skinLoader.CheckCharacterURLAvatarShowcase(avatarButtons[who].avatarURL);
        usernameShowcase.text = avatarButtons[who].usernameText.text;
        likeCountShowcase.text = avatarButtons[who].likesCountText.text;
        if (myLikes.Contains("," + avatarButtons[who].id + ","))
        {
            likeOrDislikeTextShowcase.text = "Dislike";
        }
        else
        {
            likeOrDislikeTextShowcase.text = "Like";
        }

        // Only rank "A" gets the commentary editor. It is prefilled with the body after '&', and
        // adminCommentary receives the name, the id, and an image URL made by replacing ".glb"
        // with ".png" and adding a size, so "a.glb" becomes "a.png?size=512".
        if (AccountInfo.rank == "A")
        {
            commentaryButtonShowcase.SetActive(true);
            if (string.IsNullOrEmpty(avatarButtons[who].commentary))
            {
                commentaryInputFieldShowcase.text = "";
            }
            else
            {
                commentaryInputFieldShowcase.text = avatarButtons[who].commentary.Split('&')[1];
            }

            adminCommentary.commentee = avatarButtons[who].usernameText.text;
            adminCommentary.commenteeID = avatarButtons[who].id;
            adminCommentary.avatarURL = avatarButtons[who].avatarURL.Split("&")[0].Replace(".glb", ".png") + "?size=512";
        }
        else
        {
            commentaryButtonShowcase.SetActive(false);
        }
        // With no commentary, the title is cleared and a fixed message stands in for the body.
        if (string.IsNullOrEmpty(avatarButtons[who].commentary))
        {
            commentaryTitleShowcase.text = "";
            commentaryShowcase.text = "This avatar has not recieved any comment from any Melvarel admin yet.";
        }
        else
        {
            commentaryTitleShowcase.text = avatarButtons[who].commentary.Split('&')[0];
            commentaryShowcase.text = avatarButtons[who].commentary.Split('&')[1];
        }
        rankImageShowcase.color = avatarButtons[who].rankImage.color;
        pfpShowcase.sprite = avatarButtons[who].pfpHidden.sprite;
        rankShowcase.text = avatarButtons[who].rankText.text;
        // The vehicle preview shows only for a real vehicle name and moves to the showcase pose;
        // otherwise the preview is hidden.
        if (avatarButtons[who].vehicle != "No Car Default" && !string.IsNullOrEmpty(avatarButtons[who].vehicle))
        {
            skinLoader.PreviewSkin(avatarButtons[who].vehicle);
            cars.position = carsShowcasePos;
            cars.eulerAngles = carsShowcaseRot;
            cars.gameObject.SetActive(true);
        }
        else
        {
            cars.gameObject.SetActive(false);
        }
    }
    public void ShowcaseBack()
    {
        // Resets the preview to its initial pose and hides it, so the next ShowcaseMe starts from
        // a known state.
        cars.position = carsInitialPos;
        cars.eulerAngles = carsInitialRot;
        cars.gameObject.SetActive(false);
    }
    /// <summary>
    /// Downloads the preview for slot 0 from row data[2]. The URL swaps ".glb" for ".png" and adds
    /// a size, a random pose and sometimes an expression; for example, "a.glb" with pose roll 1 and
    /// expression roll 2 becomes "a.png?size=256&amp;pose=power-stance&amp;expression=rage".
    /// </summary>
    IEnumerator GetTexture1(string[] data)
    {
        gettingTextures[0] = true;
        if (data.Length > 0 + 2)
        {
            int index = 0;
            string[] cacheData = data[index + 2].Split('|');
            // A pose roll of 0 gives thumbs-up, 1 gives power-stance, and 2 or 3 give relaxed. An
            // expression roll of 4 or 5 adds none; 0 to 3 give happy, lol, rage or sad.
            int spinRandomizer = Random.Range(0, 4);
            int textureRandomizer = Random.Range(0, 6); downloadingTextureWebRequest[index] = UnityWebRequestTexture.GetTexture(cacheData[3]
                .Split("&")[0].Replace(".glb", ".png") + "?size=256&pose=" + ((spinRandomizer == 0) ? "thumbs-up" : (spinRandomizer == 1) ? "power-stance" : "relaxed") + ((textureRandomizer >= 4) ? "" : "&expression=" + ((textureRandomizer == 0) ? "happy" : (textureRandomizer == 1) ? "lol" : (textureRandomizer == 2) ? "rage" : "sad")));
            yield return downloadingTextureWebRequest[index].SendWebRequest();
            // index is fixed for the coroutine's life, so the captured lambda always watches this
            // slot.
            yield return new WaitUntil(() => { return downloadingTextureWebRequest[index].isDone; });
            avatarButtons[index].loading.color = Color.white;
            avatarButtons[index].loading.fillAmount = 1;
            if (downloadingTextureWebRequest[index].result == UnityWebRequest.Result.Success)
            {
                // The downloaded texture is owned by the slot, and GetAvatars destroys it on the
                // next refresh.
                avatarButtons[index].avatarPreview.texture = ((DownloadHandlerTexture)downloadingTextureWebRequest[index].downloadHandler).texture;
            }
            else
            {
                avatarButtons[index].loading.color = Color.red;
            }
        }
        // Cleared after success, after failure, and when the page has no row for this slot. If
        // StopAllCoroutines ends the coroutine first, GetAvatars clears the flag instead.
        gettingTextures[0] = false;
    }
    /// <summary>
    /// Same steps as GetTexture1 for slot 1 and row data[3]; the slot is skipped when the page has
    /// only one row.
    /// </summary>
    IEnumerator GetTexture2(string[] data)
    {
        gettingTextures[1] = true;
        if (data.Length > 1 + 2)
        {
            int index = 1;
            string[] cacheData = data[index + 2].Split('|');
            int spinRandomizer = Random.Range(0, 4);
            int textureRandomizer = Random.Range(0, 6); downloadingTextureWebRequest[index] = UnityWebRequestTexture.GetTexture(cacheData[3]
                .Split("&")[0].Replace(".glb", ".png") + "?size=256&pose=" + ((spinRandomizer == 0) ? "thumbs-up" : (spinRandomizer == 1) ? "power-stance" : "relaxed") + ((textureRandomizer >= 4) ? "" : "&expression=" + ((textureRandomizer == 0) ? "happy" : (textureRandomizer == 1) ? "lol" : (textureRandomizer == 2) ? "rage" : "sad")));
            yield return downloadingTextureWebRequest[index].SendWebRequest();
            yield return new WaitUntil(() => { return downloadingTextureWebRequest[index].isDone; });
            avatarButtons[index].loading.color = Color.white;
            avatarButtons[index].loading.fillAmount = 1;
            if (downloadingTextureWebRequest[index].result == UnityWebRequest.Result.Success)
            {
                avatarButtons[index].avatarPreview.texture = ((DownloadHandlerTexture)downloadingTextureWebRequest[index].downloadHandler).texture;
            }
            else
            {
                avatarButtons[index].loading.color = Color.red;
            }
        }
        gettingTextures[1] = false;
    }
    /// <summary>
    /// Same steps for slot 2 and row data[4]; it runs alongside the other first-batch coroutines.
    /// </summary>
    IEnumerator GetTexture3(string[] data)
    {
        gettingTextures[2] = true;
        if (data.Length > 2 + 2)
        {
            int index = 2;
            string[] cacheData = data[index + 2].Split('|');
            int spinRandomizer = Random.Range(0, 4);
            int textureRandomizer = Random.Range(0, 6); downloadingTextureWebRequest[index] = UnityWebRequestTexture.GetTexture(cacheData[3]
                .Split("&")[0].Replace(".glb", ".png") + "?size=256&pose=" + ((spinRandomizer == 0) ? "thumbs-up" : (spinRandomizer == 1) ? "power-stance" : "relaxed") + ((textureRandomizer >= 4) ? "" : "&expression=" + ((textureRandomizer == 0) ? "happy" : (textureRandomizer == 1) ? "lol" : (textureRandomizer == 2) ? "rage" : "sad")));
            yield return downloadingTextureWebRequest[index].SendWebRequest();
            yield return new WaitUntil(() => { return downloadingTextureWebRequest[index].isDone; });
            avatarButtons[index].loading.color = Color.white;
            avatarButtons[index].loading.fillAmount = 1;
            if (downloadingTextureWebRequest[index].result == UnityWebRequest.Result.Success)
            {
                avatarButtons[index].avatarPreview.texture = ((DownloadHandlerTexture)downloadingTextureWebRequest[index].downloadHandler).texture;
            }
            else
            {
                avatarButtons[index].loading.color = Color.red;
            }
        }
        gettingTextures[2] = false;
    }
    /// <summary>
    /// Same steps for slot 3 and row data[5].
    /// </summary>
    IEnumerator GetTexture4(string[] data)
    {
        gettingTextures[3] = true;
        if (data.Length > 3 + 2)
        {
            int index = 3;
            string[] cacheData = data[index + 2].Split('|');
            int spinRandomizer = Random.Range(0, 4);
            int textureRandomizer = Random.Range(0, 6); downloadingTextureWebRequest[index] = UnityWebRequestTexture.GetTexture(cacheData[3]
                .Split("&")[0].Replace(".glb", ".png") + "?size=256&pose=" + ((spinRandomizer == 0) ? "thumbs-up" : (spinRandomizer == 1) ? "power-stance" : "relaxed") + ((textureRandomizer >= 4) ? "" : "&expression=" + ((textureRandomizer == 0) ? "happy" : (textureRandomizer == 1) ? "lol" : (textureRandomizer == 2) ? "rage" : "sad")));
            yield return downloadingTextureWebRequest[index].SendWebRequest();
            yield return new WaitUntil(() => { return downloadingTextureWebRequest[index].isDone; });
            avatarButtons[index].loading.color = Color.white;
            avatarButtons[index].loading.fillAmount = 1;
            if (downloadingTextureWebRequest[index].result == UnityWebRequest.Result.Success)
            {
                avatarButtons[index].avatarPreview.texture = ((DownloadHandlerTexture)downloadingTextureWebRequest[index].downloadHandler).texture;
            }
            else
            {
                avatarButtons[index].loading.color = Color.red;
            }
        }
        gettingTextures[3] = false;
    }
    /// <summary>
    /// Same steps for slot 4 and row data[6]. This is the last slot halfDone watches, so the second
    /// batch waits on it too.
    /// </summary>
    IEnumerator GetTexture5(string[] data)
    {
        gettingTextures[4] = true;
        if (data.Length > 4 + 2)
        {
            int index = 4;
            string[] cacheData = data[index + 2].Split('|');
            int spinRandomizer = Random.Range(0, 4);
            int textureRandomizer = Random.Range(0, 6); downloadingTextureWebRequest[index] = UnityWebRequestTexture.GetTexture(cacheData[3]
                .Split("&")[0].Replace(".glb", ".png") + "?size=256&pose=" + ((spinRandomizer == 0) ? "thumbs-up" : (spinRandomizer == 1) ? "power-stance" : "relaxed") + ((textureRandomizer >= 4) ? "" : "&expression=" + ((textureRandomizer == 0) ? "happy" : (textureRandomizer == 1) ? "lol" : (textureRandomizer == 2) ? "rage" : "sad")));
            yield return downloadingTextureWebRequest[index].SendWebRequest();
            yield return new WaitUntil(() => { return downloadingTextureWebRequest[index].isDone; });
            avatarButtons[index].loading.color = Color.white;
            avatarButtons[index].loading.fillAmount = 1;
            if (downloadingTextureWebRequest[index].result == UnityWebRequest.Result.Success)
            {
                avatarButtons[index].avatarPreview.texture = ((DownloadHandlerTexture)downloadingTextureWebRequest[index].downloadHandler).texture;
            }
            else
            {
                avatarButtons[index].loading.color = Color.red;
            }
        }
        gettingTextures[4] = false;
    }
    /// <summary>
    /// Same steps for slot 5 and row data[7]. It is started only after halfDone, and is skipped on
    /// pages with five or fewer rows.
    /// </summary>
    IEnumerator GetTexture6(string[] data)
    {
        gettingTextures[5] = true;
        if (data.Length > 5 + 2)
        {
            int index = 5;
            string[] cacheData = data[index + 2].Split('|');
            int spinRandomizer = Random.Range(0, 4);
            int textureRandomizer = Random.Range(0, 6); downloadingTextureWebRequest[index] = UnityWebRequestTexture.GetTexture(cacheData[3]
                .Split("&")[0].Replace(".glb", ".png") + "?size=256&pose=" + ((spinRandomizer == 0) ? "thumbs-up" : (spinRandomizer == 1) ? "power-stance" : "relaxed") + ((textureRandomizer >= 4) ? "" : "&expression=" + ((textureRandomizer == 0) ? "happy" : (textureRandomizer == 1) ? "lol" : (textureRandomizer == 2) ? "rage" : "sad")));
            yield return downloadingTextureWebRequest[index].SendWebRequest();
            yield return new WaitUntil(() => { return downloadingTextureWebRequest[index].isDone; });
            avatarButtons[index].loading.color = Color.white;
            avatarButtons[index].loading.fillAmount = 1;
            if (downloadingTextureWebRequest[index].result == UnityWebRequest.Result.Success)
            {
                avatarButtons[index].avatarPreview.texture = ((DownloadHandlerTexture)downloadingTextureWebRequest[index].downloadHandler).texture;
            }
            else
            {
                avatarButtons[index].loading.color = Color.red;
            }
        }
        gettingTextures[5] = false;
    }
    /// <summary>
    /// Same steps for slot 6 and row data[8].
    /// </summary>
    IEnumerator GetTexture7(string[] data)
    {
        gettingTextures[6] = true;
        if (data.Length > 6 + 2)
        {
            int index = 6;
            string[] cacheData = data[index + 2].Split('|');
            int spinRandomizer = Random.Range(0, 4);
            int textureRandomizer = Random.Range(0, 6); downloadingTextureWebRequest[index] = UnityWebRequestTexture.GetTexture(cacheData[3]
                .Split("&")[0].Replace(".glb", ".png") + "?size=256&pose=" + ((spinRandomizer == 0) ? "thumbs-up" : (spinRandomizer == 1) ? "power-stance" : "relaxed") + ((textureRandomizer >= 4) ? "" : "&expression=" + ((textureRandomizer == 0) ? "happy" : (textureRandomizer == 1) ? "lol" : (textureRandomizer == 2) ? "rage" : "sad")));
            yield return downloadingTextureWebRequest[index].SendWebRequest();
            yield return new WaitUntil(() => { return downloadingTextureWebRequest[index].isDone; });
            avatarButtons[index].loading.color = Color.white;
            avatarButtons[index].loading.fillAmount = 1;
            if (downloadingTextureWebRequest[index].result == UnityWebRequest.Result.Success)
            {
                avatarButtons[index].avatarPreview.texture = ((DownloadHandlerTexture)downloadingTextureWebRequest[index].downloadHandler).texture;
            }
            else
            {
                avatarButtons[index].loading.color = Color.red;
            }
        }
        gettingTextures[6] = false;
    }
    /// <summary>
    /// Same steps for slot 7 and row data[9].
    /// </summary>
    IEnumerator GetTexture8(string[] data)
    {
        gettingTextures[7] = true;
        if (data.Length > 7 + 2)
        {
            int index = 7;
            string[] cacheData = data[index + 2].Split('|');
            int spinRandomizer = Random.Range(0, 4);
            int textureRandomizer = Random.Range(0, 6); downloadingTextureWebRequest[index] = UnityWebRequestTexture.GetTexture(cacheData[3]
                .Split("&")[0].Replace(".glb", ".png") + "?size=256&pose=" + ((spinRandomizer == 0) ? "thumbs-up" : (spinRandomizer == 1) ? "power-stance" : "relaxed") + ((textureRandomizer >= 4) ? "" : "&expression=" + ((textureRandomizer == 0) ? "happy" : (textureRandomizer == 1) ? "lol" : (textureRandomizer == 2) ? "rage" : "sad")));
            yield return downloadingTextureWebRequest[index].SendWebRequest();
            yield return new WaitUntil(() => { return downloadingTextureWebRequest[index].isDone; });
            avatarButtons[index].loading.color = Color.white;
            avatarButtons[index].loading.fillAmount = 1;
            if (downloadingTextureWebRequest[index].result == UnityWebRequest.Result.Success)
            {
                avatarButtons[index].avatarPreview.texture = ((DownloadHandlerTexture)downloadingTextureWebRequest[index].downloadHandler).texture;
            }
            else
            {
                avatarButtons[index].loading.color = Color.red;
            }
        }
        gettingTextures[7] = false;
    }
    /// <summary>
    /// Same steps for slot 8 and row data[10].
    /// </summary>
    IEnumerator GetTexture9(string[] data)
    {
        gettingTextures[8] = true;
        if (data.Length > 8 + 2)
        {
            int index = 8;
            string[] cacheData = data[index + 2].Split('|');
            int spinRandomizer = Random.Range(0, 4);
            int textureRandomizer = Random.Range(0, 6); downloadingTextureWebRequest[index] = UnityWebRequestTexture.GetTexture(cacheData[3]
                .Split("&")[0].Replace(".glb", ".png") + "?size=256&pose=" + ((spinRandomizer == 0) ? "thumbs-up" : (spinRandomizer == 1) ? "power-stance" : "relaxed") + ((textureRandomizer >= 4) ? "" : "&expression=" + ((textureRandomizer == 0) ? "happy" : (textureRandomizer == 1) ? "lol" : (textureRandomizer == 2) ? "rage" : "sad")));
            yield return downloadingTextureWebRequest[index].SendWebRequest();
            yield return new WaitUntil(() => { return downloadingTextureWebRequest[index].isDone; });
            avatarButtons[index].loading.color = Color.white;
            avatarButtons[index].loading.fillAmount = 1;
            if (downloadingTextureWebRequest[index].result == UnityWebRequest.Result.Success)
            {
                avatarButtons[index].avatarPreview.texture = ((DownloadHandlerTexture)downloadingTextureWebRequest[index].downloadHandler).texture;
            }
            else
            {
                avatarButtons[index].loading.color = Color.red;
            }
        }
        gettingTextures[8] = false;
    }
    /// <summary>
    /// Same steps for the last slot, 9, and row data[11], which is present only on a full page of
    /// ten rows.
    /// </summary>
    IEnumerator GetTexture10(string[] data)
    {
        gettingTextures[9] = true;
        if (data.Length > 9 + 2)
        {
            int index = 9;
            string[] cacheData = data[index + 2].Split('|');
            int spinRandomizer = Random.Range(0, 4);
            int textureRandomizer = Random.Range(0, 6); downloadingTextureWebRequest[index] = UnityWebRequestTexture.GetTexture(cacheData[3]
                .Split("&")[0].Replace(".glb", ".png") + "?size=256&pose=" + ((spinRandomizer == 0) ? "thumbs-up" : (spinRandomizer == 1) ? "power-stance" : "relaxed") + ((textureRandomizer >= 4) ? "" : "&expression=" + ((textureRandomizer == 0) ? "happy" : (textureRandomizer == 1) ? "lol" : (textureRandomizer == 2) ? "rage" : "sad")));
            yield return downloadingTextureWebRequest[index].SendWebRequest();
            yield return new WaitUntil(() => { return downloadingTextureWebRequest[index].isDone; });
            avatarButtons[index].loading.color = Color.white;
            avatarButtons[index].loading.fillAmount = 1;
            if (downloadingTextureWebRequest[index].result == UnityWebRequest.Result.Success)
            {
                avatarButtons[index].avatarPreview.texture = ((DownloadHandlerTexture)downloadingTextureWebRequest[index].downloadHandler).texture;
            }
            else
            {
                avatarButtons[index].loading.color = Color.red;
            }
        }
        gettingTextures[9] = false;
    }
}
