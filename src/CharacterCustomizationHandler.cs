/*
 * Chooses and dresses one of three character rigs (male, female, first-person) from a
 * comma-separated customization string, and shows or hides held item models on the chosen rig. In
 * the menu scene, Start applies the first equipped skin when it holds a comma; elsewhere it
 * replays game-state hooks on the Player component. ApplyCustomization sets myAnimator and hands
 * the matching item models to Inventory and Player, so later show and hide calls act on that rig.
 * SetFirstPerson moves a character onto the first-person rig afterwards, and the Set methods
 * recolor both third-person rigs at once.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;

public class CharacterCustomizationHandler : MonoBehaviour
{
    [SerializeField] private Animator myAnimatorM;
    [SerializeField] private Animator myAnimatorF;
    [SerializeField] private Animator myAnimatorFirstPerson;

    [SerializeField] private MeshRenderer visor;
    [SerializeField] private SkinnedMeshRenderer suit;
    [SerializeField] private SkinnedMeshRenderer suitHead;
    [SerializeField] private SkinnedMeshRenderer gloves;
    [SerializeField] private SkinnedMeshRenderer belt;
    [SerializeField] private SkinnedMeshRenderer shoes;
    [SerializeField] private DecalProjector logo;
    [SerializeField] private GameObject head;

    [SerializeField] private MeshRenderer visorF;
    [SerializeField] private SkinnedMeshRenderer suitF;
    [SerializeField] private SkinnedMeshRenderer suitHeadF;
    [SerializeField] private SkinnedMeshRenderer glovesF;
    [SerializeField] private SkinnedMeshRenderer beltF;
    [SerializeField] private SkinnedMeshRenderer shoesF;
    [SerializeField] private DecalProjector logoF;
    [SerializeField] private GameObject headF;

    [SerializeField] private SkinnedMeshRenderer suitFirstPerson;
    [SerializeField] private SkinnedMeshRenderer glovesFirstPerson;

    /// <summary>
    /// MaterialFromName searches these by asset name and falls back to element 0, so the array must
    /// not be empty.
    /// </summary>
    [SerializeField] private Material[] logos;
    [SerializeField] private AudioClip[] femaleOofSounds;
    [SerializeField] private RandomSoundPlayer2000 hitEffect;

    public GameObject knifeVisual;
    public GameObject knifePocket;
    public GameObject flashlightVisual;
    public GameObject flashlightPocket;
    public GameObject almondWaterVisual;
    public GameObject almondWaterPocket;
    public GameObject greasyMarshmallowsVisual;
    public GameObject squirtGunVisual;
    public GameObject wallMaskVisual;
    public GameObject knifeVisualF;
    public GameObject knifePocketF;
    public GameObject flashlightVisualF;
    public GameObject flashlightPocketF;
    public GameObject almondWaterVisualF;
    public GameObject almondWaterPocketF;
    public GameObject greasyMarshmallowsVisualF;
    public GameObject squirtGunVisualF;
    public GameObject wallMaskVisualF;
    public GameObject knifeVisualFirstPerson;
    public GameObject flashlightVisualFirstPerson;
    public GameObject almondWaterVisualFirstPerson;
    public GameObject greasyMarshmallowsVisualFirstPerson;
    public GameObject squirtGunVisualFirstPerson;
    public GameObject wallMaskVisualFirstPerson;

    /// <summary>
    /// The active rig, set by Start in the menu, ApplyCustomization or SetFirstPerson; comparing it
    /// with myAnimatorF decides whether female or male item models are swapped.
    /// </summary>
    [HideInInspector] public Animator myAnimator;

    /// <summary>
    /// These hold the raw names last applied; a name ColorFromName does not know is still stored
    /// here although it renders black.
    /// </summary>
    public string visorColor;
    public string suitColor;
    public string glovesColor;
    public string beltColor;
    public string shoesColor;
    public string logoName;

    /// <summary>
    /// Set only by SetFirstPerson; afterwards ApplyCustomization colors just the first-person suit
    /// and gloves.
    /// </summary>
    private bool firstPerson = false;

    /// <summary>
    /// It yields only in the vehicle branch, so Unity runs it as a coroutine and the two-second
    /// wait does not block a frame.
    /// </summary>
    private IEnumerator Start()
    {
        // In the menu scene a skin with no comma is skipped, leaving every rig as the scene set
        // it; otherwise the first field picks the rig before it is dressed and shown.
        if (SceneManager.GetActiveScene().name == "Menu")
        {
            if (AccountInfo.equipped_skins[0].Contains(','))
            {
                if (AccountInfo.equipped_skins[0].Split(',')[0] == "F")
                    myAnimator = myAnimatorF;
                else
                    myAnimator = myAnimatorM;

                ApplyCustomization(AccountInfo.equipped_skins[0]);
                myAnimator.gameObject.SetActive(true);
            }
        }
        else if (myAnimator != null)
        {
            if (GetComponent<Player>().gameStarted)
                GetComponent<Player>().RPC_SkipStandingAnimation();

            // inAVehicle is cleared for two seconds and then restored from temp, so during the
            // wait Player sees no vehicle.
            if (!string.IsNullOrEmpty(GetComponent<Player>().inAVehicle))
            {
                var temp = GetComponent<Player>().inAVehicle;
                GetComponent<Player>().inAVehicle = null;
                yield return new WaitForSeconds(2);
                GetComponent<Player>().inAVehicle = temp;
            }
        }
    }


    /// <summary>
    /// item must name an animator bool parameter; only Knife and Flashlight also swap pocket and
    /// hand models, and any other name changes just the bool.
    /// </summary>
    public void ShowItem(string item)
    {
        myAnimator.SetBool(item, true);

        switch (item)
        {
            case "Knife":
                // The models of this player's own rig, the one ApplyCustomization picked, are swapped.
                if (myAnimator == myAnimatorF)
                {
                    knifePocketF.SetActive(false);
                    knifeVisualF.SetActive(true);
                }
                else
                {
                    knifePocket.SetActive(false);
                    knifeVisual.SetActive(true);
                }
                break;
            case "Flashlight":
                if (myAnimator == myAnimatorF)
                {
                    flashlightPocketF.SetActive(false);
                    flashlightVisualF.SetActive(true);
                }
                else
                {
                    flashlightPocket.SetActive(false);
                    flashlightVisual.SetActive(true);
                }
                break;
        }
    }

    /// <summary>
    /// Mirrors ShowItem: clears the bool and returns the knife or flashlight from the hand to the
    /// pocket.
    /// </summary>
    public void HideItem(string item)
    {
        myAnimator.SetBool(item, false);

        switch (item)
        {
            case "Knife":
                if (myAnimator == myAnimatorF)
                {
                    knifePocketF.SetActive(true);
                    knifeVisualF.SetActive(false);
                }
                else
                {
                    knifePocket.SetActive(true);
                    knifeVisual.SetActive(false);
                }
                break;
            case "Flashlight":

                if (myAnimator == myAnimatorF)
                {
                    flashlightPocketF.SetActive(true);
                    flashlightVisualF.SetActive(false);
                }
                else
                {
                    flashlightPocket.SetActive(true);
                    flashlightVisual.SetActive(false);
                }

                break;
        }
    }


    /// <summary>
    /// Turns on the first-person model and swaps the third-person hand and pocket models, without
    /// touching any animator bool. GreasyMarshmallows has no pocket model, so only its hand models
    /// appear; other enum values do nothing.
    /// </summary>
    public void ShowItemTypeShit(Items item)
    {
        switch (item)
        {
            case Items.Knife:
                knifeVisualFirstPerson.SetActive(true);
                if (myAnimator == myAnimatorF)
                {
                    knifePocketF.SetActive(false);
                    knifeVisualF.SetActive(true);
                }
                else
                {
                    knifePocket.SetActive(false);
                    knifeVisual.SetActive(true);
                }
                break;
            case Items.Flashlight:
                flashlightVisualFirstPerson.SetActive(true);
                if (myAnimator == myAnimatorF)
                {
                    flashlightPocketF.SetActive(false);
                    flashlightVisualF.SetActive(true);
                }
                else
                {
                    flashlightPocket.SetActive(false);
                    flashlightVisual.SetActive(true);
                }
                break;
            case Items.AlmondWater:
                almondWaterVisualFirstPerson.SetActive(true);
                if (myAnimator == myAnimatorF)
                {
                    almondWaterPocketF.SetActive(false);
                    almondWaterVisualF.SetActive(true);
                }
                else
                {
                    almondWaterPocket.SetActive(false);
                    almondWaterVisual.SetActive(true);
                }
                break;
            case Items.GreasyMarshmallows:
                greasyMarshmallowsVisualFirstPerson.SetActive(true);
                if (myAnimator == myAnimatorF)
                    greasyMarshmallowsVisualF.SetActive(true);
                else
                    greasyMarshmallowsVisual.SetActive(true);
                break;
        }
    }

    /// <summary>
    /// Each case first checks the first-person model; when it is null, that item's third-person
    /// models are left unchanged too.
    /// </summary>
    public void HideItemTypeShit(Items item)
    {
        switch (item)
        {
            case Items.Knife:
                if (knifeVisualFirstPerson != null)
                {
                    knifeVisualFirstPerson.SetActive(false);
                    if (myAnimator == myAnimatorF)
                    {
                        knifePocketF.SetActive(true);
                        knifeVisualF.SetActive(false);
                    }
                    else
                    {
                        knifePocket.SetActive(true);
                        knifeVisual.SetActive(false);
                    }
                }
                break;
            case Items.Flashlight:
                if (flashlightVisualFirstPerson != null)
                {
                    flashlightVisualFirstPerson.SetActive(false);
                    if (myAnimator == myAnimatorF)
                    {
                        flashlightPocketF.SetActive(true);
                        flashlightVisualF.SetActive(false);
                    }
                    else
                    {
                        flashlightPocket.SetActive(true);
                        flashlightVisual.SetActive(false);
                    }

                }
                break;
            case Items.AlmondWater:
                if (almondWaterVisualFirstPerson != null)
                {
                    almondWaterVisualFirstPerson.SetActive(false);
                    if (myAnimator == myAnimatorF)
                    {
                        almondWaterPocketF.SetActive(true);
                        almondWaterVisualF.SetActive(false);
                    }
                    else
                    {
                        almondWaterPocket.SetActive(true);
                        almondWaterVisual.SetActive(false);
                    }

                }
                break;
            case Items.GreasyMarshmallows:
                if (greasyMarshmallowsVisualFirstPerson != null)
                {
                    greasyMarshmallowsVisualFirstPerson.SetActive(false);
                    if (myAnimator == myAnimatorF)
                        greasyMarshmallowsVisualF.SetActive(false);
                    else
                        greasyMarshmallowsVisual.SetActive(false);
                }
                break;
        }
    }


    /// <summary>
    /// Hides the visor, head and animator object of one third-person rig, then points Player and
    /// Inventory at the first-person animator and item models.
    /// </summary>
    public void SetFirstPerson()
    {
        firstPerson = true;

        // The rig to hide comes from AccountInfo's first equipped skin, not from the string last
        // given to ApplyCustomization.
        if (AccountInfo.equipped_skins[0].Contains(',') && AccountInfo.equipped_skins[0].Split(',')[0] == "F")
        {
            visorF.gameObject.SetActive(false);
            headF.gameObject.SetActive(false);
            myAnimatorF.gameObject.SetActive(false);
        }
        else
        {
            visor.gameObject.SetActive(false);
            head.gameObject.SetActive(false);
            myAnimatorM.gameObject.SetActive(false);
        }

        myAnimator = myAnimatorFirstPerson;

        myAnimatorFirstPerson.gameObject.SetActive(true);
        GetComponent<Player>().myAnimator = myAnimatorFirstPerson;
        Inventory inventory = GetComponent<Inventory>();
        // No pocket fields are set here, so Inventory keeps whatever pocket models it held before.
        inventory.playerSkin = myAnimatorFirstPerson;
        inventory.knifeVisual = knifeVisualFirstPerson;
        inventory.flashlightVisual = flashlightVisualFirstPerson;
        // The flashlight light is taken as child 0 of the flashlight model, so that child order
        // must hold on every flashlight model.
        inventory.flashlightLight = flashlightVisualFirstPerson.transform.GetChild(0).gameObject;
        inventory.almondWaterVisual = almondWaterVisualFirstPerson;
        inventory.greasyMarshmallowsVisual = greasyMarshmallowsVisualFirstPerson;
    }

    /// <summary>
    /// Expects seven comma-separated fields: body ("F" for female, anything else male), visor,
    /// suit, gloves, belt and shoes color names, then a logo material name; for example
    /// "F,blue,white,black,black,black,x" gives a blue visor, a white suit and the fallback logo on
    /// the female rig.
    /// </summary>
    public void ApplyCustomization(string customization)
    {

        // A string with no comma gets the built-in default; a string with a comma must still have
        // at least seven fields, or the index reads below throw.
        if (!customization.Contains(','))
            customization = "M,red,yellow,black,black,black,livethink";
        var customzStrings = customization.Split(',');

        // Without an Inventory, rig choice and model wiring are skipped and myAnimator keeps its
        // earlier value.
        if (GetComponent<Inventory>() != null)
        {
            Inventory inventory = GetComponent<Inventory>();

            // The input-authority owner gets the first-person rig whatever the body field says,
            // and its pocket fields and hit sounds are left as they were.
            if (GetComponent<Player>().Object.HasInputAuthority)
            {
                myAnimator = myAnimatorFirstPerson;
                inventory.playerSkin = myAnimatorFirstPerson;
                inventory.knifeVisual = knifeVisualFirstPerson;
                inventory.flashlightVisual = flashlightVisualFirstPerson;
                inventory.flashlightLight = flashlightVisualFirstPerson.transform.GetChild(0).gameObject;
                inventory.almondWaterVisual = almondWaterVisualFirstPerson;
                inventory.greasyMarshmallowsVisual = greasyMarshmallowsVisualFirstPerson;
            }
            else if (customzStrings[0] == "F")
            {
                myAnimator = myAnimatorF;
                // The female rig also sets its animator's female bool and swaps the hit sounds to
                // the female clips.
                myAnimator.SetBool("female", true);
                hitEffect.sounds = femaleOofSounds;
                inventory.knifeVisual = knifeVisualF;
                inventory.knifePocket = knifePocketF;
                inventory.flashlightVisual = flashlightVisualF;
                inventory.flashlightLight = flashlightVisualF.transform.GetChild(0).gameObject;
                inventory.flashlightPocket = flashlightPocketF;
                inventory.almondWaterVisual = almondWaterVisualF;
                inventory.almondWaterPocket = almondWaterPocketF;
                inventory.greasyMarshmallowsVisual = greasyMarshmallowsVisualF;
            }
            else
            {
                myAnimator = myAnimatorM;
                inventory.knifeVisual = knifeVisual;
                inventory.knifePocket = knifePocket;
                inventory.flashlightVisual = flashlightVisual;
                inventory.flashlightLight = flashlightVisual.transform.GetChild(0).gameObject;
                inventory.flashlightPocket = flashlightPocket;
                inventory.almondWaterVisual = almondWaterVisual;
                inventory.almondWaterPocket = almondWaterPocket;
                inventory.greasyMarshmallowsVisual = greasyMarshmallowsVisual;
            }

            GetComponent<Player>().myAnimator = myAnimator;
        }

        visorColor = customzStrings[1];
        suitColor = customzStrings[2];
        glovesColor = customzStrings[3];
        beltColor = customzStrings[4];
        shoesColor = customzStrings[5];
        logoName = customzStrings[6];

        // While firstPerson is false, the body field decides which third-person rig is shown and
        // colored, even if myAnimator was just set to the first-person rig.
        if (!firstPerson)
        {
            if (customzStrings[0] != "F")
            {
                // Rig objects are switched only when the female animator is assigned and
                // myAnimator is set; otherwise the call only recolors.
                if (myAnimatorF && myAnimator)
                {
                    myAnimatorM.gameObject.SetActive(true);
                    myAnimatorF.gameObject.SetActive(false);
                }

                // The visor color goes to material slot 1 of the visor renderer, and the suit and
                // suit head share the suit color.
                visor.materials[1].color = ColorFromName(customzStrings[1]);
                suit.material.color = ColorFromName(customzStrings[2]);
                suitHead.material.color = ColorFromName(customzStrings[2]);
                gloves.material.color = ColorFromName(customzStrings[3]);
                belt.material.color = ColorFromName(customzStrings[4]);
                shoes.material.color = ColorFromName(customzStrings[5]);
                logo.material = MaterialFromName(customzStrings[6]);
            }
            else
            {
                if (myAnimatorF && myAnimator)
                {
                    myAnimatorM.gameObject.SetActive(false);
                    myAnimatorF.gameObject.SetActive(true);
                }
                visorF.materials[1].color = ColorFromName(customzStrings[1]);
                suitF.material.color = ColorFromName(customzStrings[2]);
                suitHeadF.material.color = ColorFromName(customzStrings[2]);
                glovesF.material.color = ColorFromName(customzStrings[3]);
                beltF.material.color = ColorFromName(customzStrings[4]);
                shoesF.material.color = ColorFromName(customzStrings[5]);
                logoF.material = MaterialFromName(customzStrings[6]);
            }
        }
        else
        {
            // In first person only the first-person suit and gloves are recolored and the male rig
            // object is hidden; the female rig is not touched here.
            myAnimatorM.gameObject.SetActive(false);
            suitFirstPerson.material.color = ColorFromName(customzStrings[2]);
            glovesFirstPerson.material.color = ColorFromName(customzStrings[3]);
        }
    }

    /// <summary>
    /// Matches lowercase names only; "gray" and "grey" both give grey, and any other name,
    /// including a different case, gives black.
    /// </summary>
    Color ColorFromName(string color)
    {
        switch (color)
        {
            case "black":
                return Color.black;
            case "gray":
            case "grey":
                return Color.grey;
            case "white":
                return Color.white;
            case "red":
                return Color.red;
            case "green":
                return Color.green;
            case "blue":
                return Color.blue;
            case "cyan":
                return Color.cyan;
            case "yellow":
                return Color.yellow;
            case "magenta":
                return Color.magenta;
            default:
                return Color.black;
        }
    }

    /// <summary>
    /// Linear search by asset name where the first match wins; with no match, logos[0] is returned.
    /// </summary>
    Material MaterialFromName(string material)
    {
        foreach (var item in logos)
            if (item.name == material)
                return item;

        return logos[0];
    }

    /// <summary>
    /// The setters recolor both third-person rigs at once, so the hidden rig already matches if the
    /// body type switches; first-person models are not changed.
    /// </summary>
    public void SetVisorColor(string color)
    {
        visorColor = color;
        visor.materials[1].color = ColorFromName(color);
        visorF.materials[1].color = ColorFromName(color);
    }

    public void SetSuitColor(string color)
    {
        suitColor = color;
        suit.material.color = ColorFromName(color);
        suitHead.material.color = ColorFromName(color);
        suitF.material.color = ColorFromName(color);
        suitHeadF.material.color = ColorFromName(color);
    }

    public void SetGlovesColor(string color)
    {
        glovesColor = color;
        gloves.material.color = ColorFromName(color);
        glovesF.material.color = ColorFromName(color);
    }

    public void SetBeltColor(string color)
    {
        beltColor = color;
        belt.material.color = ColorFromName(color);
        beltF.material.color = ColorFromName(color);
    }

    public void SetShoesColor(string color)
    {
        shoesColor = color;
        shoes.material.color = ColorFromName(color);
        shoesF.material.color = ColorFromName(color);
    }

    /// <summary>
    /// The name is stored as given, even when MaterialFromName falls back to logos[0].
    /// </summary>
    public void SetLogo(string what)
    {
        logoName = what;
        logo.material = MaterialFromName(what);
        logoF.material = MaterialFromName(what);
    }
}
