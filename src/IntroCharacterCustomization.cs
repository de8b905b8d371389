/*
 * Runs an intro character-customisation sequence in Unity and uploads the chosen look. Choosing a
 * gender starts a timed coroutine that swaps one set of scene objects for another and frees the
 * cursor. Public setters then recolour or re-decal four copies of each body part (elevator and
 * room, each in a plain and an F variant) and remember each choice as a string. Confirming locks
 * the cursor and posts a comma-joined record of those strings as a web form, retrying on network
 * failure. Only a response containing "Success!" moves on: it switches the elevator for the
 * experiment room and later hands off to NetManager to load a level.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.Networking;
using static CryptSharp.Crypter;

/// <summary>
/// Needs an AudioSource on its own GameObject and another on its first child, since both are
/// fetched with GetComponent when the sequence plays.
/// </summary>
public class IntroCharacterCustomization : MonoBehaviour
{
    /// <summary>
    /// Turned on by the reveal coroutine only after the disable list has been turned off, so an
    /// object placed in both lists ends up active.
    /// </summary>
    [SerializeField] List<GameObject> toEnableForCharacterCustomization;
    /// <summary>
    /// Turned off first in the reveal coroutine, before anything in the enable list is switched on.
    /// </summary>
    [SerializeField] List<GameObject> toDisableForCharacterCustomization;

    // customize these
    [SerializeField] MeshRenderer visorElevator;
    [SerializeField] MeshRenderer visorElevatorF;
    [SerializeField] MeshRenderer visorRoom;
    [SerializeField] MeshRenderer visorRoomF;

    /// <summary>
    /// Each body part is kept as four renderers, and every setter writes all four the same way
    /// whether or not isFemale is set, so the elevator and room copies and both body variants
    /// always show the same choice.
    /// </summary>
    [SerializeField] SkinnedMeshRenderer suitElevator;
    [SerializeField] SkinnedMeshRenderer suitElevatorF;
    [SerializeField] SkinnedMeshRenderer suitRoom;
    [SerializeField] SkinnedMeshRenderer suitRoomF;

    [SerializeField] SkinnedMeshRenderer suitheadElevator;
    [SerializeField] SkinnedMeshRenderer suitheadElevatorF;
    [SerializeField] SkinnedMeshRenderer suitheadRoom;
    [SerializeField] SkinnedMeshRenderer suitheadRoomF;

    [SerializeField] SkinnedMeshRenderer glovesElevator;
    [SerializeField] SkinnedMeshRenderer glovesElevatorF;
    [SerializeField] SkinnedMeshRenderer glovesRoom;
    [SerializeField] SkinnedMeshRenderer glovesRoomF;

    [SerializeField] SkinnedMeshRenderer beltElevator;
    [SerializeField] SkinnedMeshRenderer beltElevatorF;
    [SerializeField] SkinnedMeshRenderer beltRoom;
    [SerializeField] SkinnedMeshRenderer beltRoomF;

    [SerializeField] SkinnedMeshRenderer shoesElevator;
    [SerializeField] SkinnedMeshRenderer shoesElevatorF;
    [SerializeField] SkinnedMeshRenderer shoesRoom;
    [SerializeField] SkinnedMeshRenderer shoesRoomF;

    /// <summary>
    /// Logos are decal projectors, so SetLogo swaps their whole material instead of tinting a
    /// colour.
    /// </summary>
    [SerializeField] DecalProjector logoElevator;
    [SerializeField] DecalProjector logoElevatorF;
    [SerializeField] DecalProjector logoRoom;
    [SerializeField] DecalProjector logoRoomF;

    /// <summary>
    /// SetLogo picks one of these by the logo string, one material for each accepted name.
    /// </summary>
    [SerializeField] Material none;
    [SerializeField] Material rallaro;
    [SerializeField] Material melvarel;
    [SerializeField] Material backroomsTheLore;
    [SerializeField] Material backrooms;
    [SerializeField] Material awesomeOS;
    [SerializeField] Material jolt;
    [SerializeField] Material taldatraMotors;

    /// <summary>
    /// Switched on, with the elevator switched off, 3.5 seconds into the coroutine that runs after
    /// a successful upload.
    /// </summary>
    [SerializeField] GameObject experimentRoom;
    [SerializeField] GameObject elevator;

    /// <summary>
    /// These start-up choices are only strings for the upload record and are never applied to the
    /// renderers here, so if a setter is never called its default is sent as it stands.
    /// </summary>
    string visorColor = "blue";
    string suitColor = "yellow";
    string glovesColor = "black";
    string beltColor = "black";
    string shoesColor = "black";
    string logo = "Rallaro";

    /// <summary>
    /// Set by ChooseGender and read only when the record is built, where it becomes the "F" or "M"
    /// first field.
    /// </summary>
    bool isFemale = false;

    /// <summary>
    /// Counts consecutive failed uploads across the restarted coroutines, so it has to be a field
    /// rather than a local; only a successful request resets it to zero.
    /// </summary>
    int retries = 0;

    /// <summary>
    /// The cursor stays locked and hidden until the reveal coroutine or ShowCursor frees it.
    /// </summary>
    void Start()
    {
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    /// <summary>
    /// Frees the cursor without touching any other state; nothing in this class calls it.
    /// </summary>
    public void ShowCursor()
    {
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    /// <summary>
    /// Each call starts a new reveal coroutine, so calling it twice runs the sequence twice with
    /// overlapping timings, and the last call decides isFemale.
    /// </summary>
    public void ChooseGender(bool female)
    {
        isFemale = female;
        StartCoroutine(BringCharacterCustomizationAfterSevenSeconds());
    }

    /// <summary>
    /// The waits are 4.3 s before the sound and 2.5 s more before the swap, 6.8 s in total, then
    /// CommonVars.oneSec between turning objects off and turning the new ones on.
    /// </summary>
    IEnumerator BringCharacterCustomizationAfterSevenSeconds()
    {
        // Locks the cursor for the whole transition; it is freed again only at the end of this
        // coroutine.
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
        yield return new WaitForSeconds(4.3f);
        GetComponent<AudioSource>().Play();
        yield return new WaitForSeconds(2.5f);
        foreach (GameObject item in toDisableForCharacterCustomization)
        {
            item.SetActive(false);
        }
        // Both object sets stay off during this yield, because the disable loop has finished and
        // the enable loop has not yet started.
        yield return CommonVars.oneSec;
        foreach (GameObject item in toEnableForCharacterCustomization)
        {
            item.SetActive(true);
        }
        // The cursor is freed only once the new objects are active, so it appears together with
        // the customisation objects.
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    /// <summary>
    /// Starts the upload without reading or checking the chosen strings; they are sent exactly as
    /// the setters stored them.
    /// </summary>
    public void ConfirmCustomization()
    {
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
        StartCoroutine(UploadCharacterInformationToMelvarel());
    }

    /// <summary>
    /// Runs only after a successful upload. It plays the child AudioSource, waits 3.5 s, swaps
    /// elevator for experiment room, waits a further 92 s, then starts the level load.
    /// </summary>
    IEnumerator ShowExperimentRoomAfterASecond()
    {
        transform.GetChild(0).GetComponent<AudioSource>().Play(); // break lock runic etching
        yield return new WaitForSeconds(3.5f);
        experimentRoom.SetActive(true);
        elevator.SetActive(false);
        yield return new WaitForSeconds(92f);
        // The cursor is freed before the hand-off only when CommonVars.inputManager reports
        // on-screen input; otherwise it stays locked from ConfirmCustomization.
        if (CommonVars.inputManager.onScreenInput)
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
        // The coroutine runs on this component, so it stops if this GameObject is deactivated or
        // destroyed before it finishes.
        StartCoroutine(FindObjectOfType<NetManager>().CheckUserInfoThenLoadLevel(-1, new Fusion.StartGameArgs(), true, false));
    }

    /// <summary>
    /// The string is stored before the switch, so an unknown value such as "orange" changes nothing
    /// on screen but is still written into the upload record.
    /// </summary>
    public void SetVisorColor(string color)
    {
        visorColor = color;
        switch (color)
        {
            case "black":
                // Writes the second material slot of each visor renderer, so each visor mesh needs
                // at least two materials; slot 0 is left as it is.
                visorElevator.materials[1].color = Color.black;
                visorElevatorF.materials[1].color = Color.black;
                visorRoom.materials[1].color = Color.black;
                visorRoomF.materials[1].color = Color.black;
                break;
            case "gray":
                visorElevator.materials[1].color = Color.gray;
                visorElevatorF.materials[1].color = Color.gray;
                visorRoom.materials[1].color = Color.gray;
                visorRoomF.materials[1].color = Color.gray;
                break;
            case "white":
                visorElevator.materials[1].color = Color.white;
                visorElevatorF.materials[1].color = Color.white;
                visorRoom.materials[1].color = Color.white;
                visorRoomF.materials[1].color = Color.white;
                break;
            case "red":
                visorElevator.materials[1].color = Color.red;
                visorElevatorF.materials[1].color = Color.red;
                visorRoom.materials[1].color = Color.red;
                visorRoomF.materials[1].color = Color.red;
                break;
            case "green":
                visorElevator.materials[1].color = Color.green;
                visorElevatorF.materials[1].color = Color.green;
                visorRoom.materials[1].color = Color.green;
                visorRoomF.materials[1].color = Color.green;
                break;
            case "blue":
                visorElevator.materials[1].color = Color.blue;
                visorElevatorF.materials[1].color = Color.blue;
                visorRoom.materials[1].color = Color.blue;
                visorRoomF.materials[1].color = Color.blue;
                break;
            case "magenta":
                visorElevator.materials[1].color = Color.magenta;
                visorElevatorF.materials[1].color = Color.magenta;
                visorRoom.materials[1].color = Color.magenta;
                visorRoomF.materials[1].color = Color.magenta;
                break;
            case "cyan":
                visorElevator.materials[1].color = Color.cyan;
                visorElevatorF.materials[1].color = Color.cyan;
                visorRoom.materials[1].color = Color.cyan;
                visorRoomF.materials[1].color = Color.cyan;
                break;
            case "yellow":
                visorElevator.materials[1].color = Color.yellow;
                visorElevatorF.materials[1].color = Color.yellow;
                visorRoom.materials[1].color = Color.yellow;
                visorRoomF.materials[1].color = Color.yellow;
                break;
        }
    }

    /// <summary>
    /// Works like the visor setter, but the colour also goes to the four suit head renderers, so
    /// body and head always match.
    /// </summary>
    public void SetSuitColor(string color)
    {
        suitColor = color;
        switch (color)
        {
            case "black":
                // Uses the single material property, which is the first material slot of each
                // skinned renderer, unlike the visor's second slot.
                suitElevator.material.color = Color.black;
                suitElevatorF.material.color = Color.black;
                suitRoom.material.color = Color.black;
                suitRoomF.material.color = Color.black;

                suitheadElevator.material.color = Color.black;
                suitheadElevatorF.material.color = Color.black;
                suitheadRoom.material.color = Color.black;
                suitheadRoomF.material.color = Color.black;
                break;
            case "gray":
                suitElevator.material.color = Color.gray;
                suitElevatorF.material.color = Color.gray;
                suitRoom.material.color = Color.gray;
                suitRoomF.material.color = Color.gray;

                suitheadElevator.material.color = Color.gray;
                suitheadElevatorF.material.color = Color.gray;
                suitheadRoom.material.color = Color.gray;
                suitheadRoomF.material.color = Color.gray;
                break;
            case "white":
                suitElevator.material.color = Color.white;
                suitElevatorF.material.color = Color.white;
                suitRoom.material.color = Color.white;
                suitRoomF.material.color = Color.white;

                suitheadElevator.material.color = Color.white;
                suitheadElevatorF.material.color = Color.white;
                suitheadRoom.material.color = Color.white;
                suitheadRoomF.material.color = Color.white;
                break;
            case "red":
                suitElevator.material.color = Color.red;
                suitElevatorF.material.color = Color.red;
                suitRoom.material.color = Color.red;
                suitRoomF.material.color = Color.red;

                suitheadElevator.material.color = Color.red;
                suitheadElevatorF.material.color = Color.red;
                suitheadRoom.material.color = Color.red;
                suitheadRoomF.material.color = Color.red;
                break;
            case "green":
                suitElevator.material.color = Color.green;
                suitElevatorF.material.color = Color.green;
                suitRoom.material.color = Color.green;
                suitRoomF.material.color = Color.green;

                suitheadElevator.material.color = Color.green;
                suitheadElevatorF.material.color = Color.green;
                suitheadRoom.material.color = Color.green;
                suitheadRoomF.material.color = Color.green;
                break;
            case "blue":
                suitElevator.material.color = Color.blue;
                suitElevatorF.material.color = Color.blue;
                suitRoom.material.color = Color.blue;
                suitRoomF.material.color = Color.blue;

                suitheadElevator.material.color = Color.blue;
                suitheadElevatorF.material.color = Color.blue;
                suitheadRoom.material.color = Color.blue;
                suitheadRoomF.material.color = Color.blue;
                break;
            case "magenta":
                suitElevator.material.color = Color.magenta;
                suitElevatorF.material.color = Color.magenta;
                suitRoom.material.color = Color.magenta;
                suitRoomF.material.color = Color.magenta;

                suitheadElevator.material.color = Color.magenta;
                suitheadElevatorF.material.color = Color.magenta;
                suitheadRoom.material.color = Color.magenta;
                suitheadRoomF.material.color = Color.magenta;
                break;
            case "cyan":
                suitElevator.material.color = Color.cyan;
                suitElevatorF.material.color = Color.cyan;
                suitRoom.material.color = Color.cyan;
                suitRoomF.material.color = Color.cyan;

                suitheadElevator.material.color = Color.cyan;
                suitheadElevatorF.material.color = Color.cyan;
                suitheadRoom.material.color = Color.cyan;
                suitheadRoomF.material.color = Color.cyan;
                break;
            case "yellow":
                suitElevator.material.color = Color.yellow;
                suitElevatorF.material.color = Color.yellow;
                suitRoom.material.color = Color.yellow;
                suitRoomF.material.color = Color.yellow;

                suitheadElevator.material.color = Color.yellow;
                suitheadElevatorF.material.color = Color.yellow;
                suitheadRoom.material.color = Color.yellow;
                suitheadRoomF.material.color = Color.yellow;
                break;
        }
    }

    /// <summary>
    /// Same store-then-tint pattern as the suit, without a head part; an unrecognised string is
    /// stored but leaves the gloves untouched.
    /// </summary>
    public void SetGlovesColor(string color)
    {
        glovesColor = color;
        switch (color)
        {
            case "black":
                glovesElevator.material.color = Color.black;
                glovesElevatorF.material.color = Color.black;
                glovesRoom.material.color = Color.black;
                glovesRoomF.material.color = Color.black;
                break;
            case "gray":
                glovesElevator.material.color = Color.gray;
                glovesElevatorF.material.color = Color.gray;
                glovesRoom.material.color = Color.gray;
                glovesRoomF.material.color = Color.gray;
                break;
            case "white":
                glovesElevator.material.color = Color.white;
                glovesElevatorF.material.color = Color.white;
                glovesRoom.material.color = Color.white;
                glovesRoomF.material.color = Color.white;
                break;
            case "red":
                glovesElevator.material.color = Color.red;
                glovesElevatorF.material.color = Color.red;
                glovesRoom.material.color = Color.red;
                glovesRoomF.material.color = Color.red;
                break;
            case "green":
                glovesElevator.material.color = Color.green;
                glovesElevatorF.material.color = Color.green;
                glovesRoom.material.color = Color.green;
                glovesRoomF.material.color = Color.green;
                break;
            case "blue":
                glovesElevator.material.color = Color.blue;
                glovesElevatorF.material.color = Color.blue;
                glovesRoom.material.color = Color.blue;
                glovesRoomF.material.color = Color.blue;
                break;
            case "magenta":
                glovesElevator.material.color = Color.magenta;
                glovesElevatorF.material.color = Color.magenta;
                glovesRoom.material.color = Color.magenta;
                glovesRoomF.material.color = Color.magenta;
                break;
            case "cyan":
                glovesElevator.material.color = Color.cyan;
                glovesElevatorF.material.color = Color.cyan;
                glovesRoom.material.color = Color.cyan;
                glovesRoomF.material.color = Color.cyan;
                break;
            case "yellow":
                glovesElevator.material.color = Color.yellow;
                glovesElevatorF.material.color = Color.yellow;
                glovesRoom.material.color = Color.yellow;
                glovesRoomF.material.color = Color.yellow;
                break;
        }
    }

    /// <summary>
    /// The belt works exactly like the gloves: store the string, then tint all four renderers only
    /// if it matches one of the nine cases.
    /// </summary>
    public void SetBeltColor(string color)
    {
        beltColor = color;
        switch (color)
        {
            case "black":
                beltElevator.material.color = Color.black;
                beltElevatorF.material.color = Color.black;
                beltRoom.material.color = Color.black;
                beltRoomF.material.color = Color.black;
                break;
            case "gray":
                beltElevator.material.color = Color.gray;
                beltElevatorF.material.color = Color.gray;
                beltRoom.material.color = Color.gray;
                beltRoomF.material.color = Color.gray;
                break;
            case "white":
                beltElevator.material.color = Color.white;
                beltElevatorF.material.color = Color.white;
                beltRoom.material.color = Color.white;
                beltRoomF.material.color = Color.white;
                break;
            case "red":
                beltElevator.material.color = Color.red;
                beltElevatorF.material.color = Color.red;
                beltRoom.material.color = Color.red;
                beltRoomF.material.color = Color.red;
                break;
            case "green":
                beltElevator.material.color = Color.green;
                beltElevatorF.material.color = Color.green;
                beltRoom.material.color = Color.green;
                beltRoomF.material.color = Color.green;
                break;
            case "blue":
                beltElevator.material.color = Color.blue;
                beltElevatorF.material.color = Color.blue;
                beltRoom.material.color = Color.blue;
                beltRoomF.material.color = Color.blue;
                break;
            case "magenta":
                beltElevator.material.color = Color.magenta;
                beltElevatorF.material.color = Color.magenta;
                beltRoom.material.color = Color.magenta;
                beltRoomF.material.color = Color.magenta;
                break;
            case "cyan":
                beltElevator.material.color = Color.cyan;
                beltElevatorF.material.color = Color.cyan;
                beltRoom.material.color = Color.cyan;
                beltRoomF.material.color = Color.cyan;
                break;
            case "yellow":
                beltElevator.material.color = Color.yellow;
                beltElevatorF.material.color = Color.yellow;
                beltRoom.material.color = Color.yellow;
                beltRoomF.material.color = Color.yellow;
                break;
        }
    }

    /// <summary>
    /// The shoes follow the same rule; the nine accepted names each map to the Unity Color constant
    /// of the same name.
    /// </summary>
    public void SetShoesColor(string color)
    {
        shoesColor = color;
        switch (color)
        {
            case "black":
                shoesElevator.material.color = Color.black;
                shoesElevatorF.material.color = Color.black;
                shoesRoom.material.color = Color.black;
                shoesRoomF.material.color = Color.black;
                break;
            case "gray":
                shoesElevator.material.color = Color.gray;
                shoesElevatorF.material.color = Color.gray;
                shoesRoom.material.color = Color.gray;
                shoesRoomF.material.color = Color.gray;
                break;
            case "white":
                shoesElevator.material.color = Color.white;
                shoesElevatorF.material.color = Color.white;
                shoesRoom.material.color = Color.white;
                shoesRoomF.material.color = Color.white;
                break;
            case "red":
                shoesElevator.material.color = Color.red;
                shoesElevatorF.material.color = Color.red;
                shoesRoom.material.color = Color.red;
                shoesRoomF.material.color = Color.red;
                break;
            case "green":
                shoesElevator.material.color = Color.green;
                shoesElevatorF.material.color = Color.green;
                shoesRoom.material.color = Color.green;
                shoesRoomF.material.color = Color.green;
                break;
            case "blue":
                shoesElevator.material.color = Color.blue;
                shoesElevatorF.material.color = Color.blue;
                shoesRoom.material.color = Color.blue;
                shoesRoomF.material.color = Color.blue;
                break;
            case "magenta":
                shoesElevator.material.color = Color.magenta;
                shoesElevatorF.material.color = Color.magenta;
                shoesRoom.material.color = Color.magenta;
                shoesRoomF.material.color = Color.magenta;
                break;
            case "cyan":
                shoesElevator.material.color = Color.cyan;
                shoesElevatorF.material.color = Color.cyan;
                shoesRoom.material.color = Color.cyan;
                shoesRoomF.material.color = Color.cyan;
                break;
            case "yellow":
                shoesElevator.material.color = Color.yellow;
                shoesElevatorF.material.color = Color.yellow;
                shoesRoom.material.color = Color.yellow;
                shoesRoomF.material.color = Color.yellow;
                break;
        }
    }

    /// <summary>
    /// Matching is exact and case-sensitive, so "rallaro" is stored as text but keeps the current
    /// decals; the default logo "Rallaro" is one of the accepted names.
    /// </summary>
    public void SetLogo(string what)
    {
        logo = what;
        switch (what)
        {
            // "None" assigns the none material rather than disabling the projectors, so the decals
            // stay active.
            case "None":
                logoElevator.material = none;
                logoElevatorF.material = none;
                logoRoom.material = none;
                logoRoomF.material = none;
                break;
            case "Rallaro":
                logoElevator.material = rallaro;
                logoElevatorF.material = rallaro;
                logoRoom.material = rallaro;
                logoRoomF.material = rallaro;
                break;
            case "Melvarel":
                logoElevator.material = melvarel;
                logoElevatorF.material = melvarel;
                logoRoom.material = melvarel;
                logoRoomF.material = melvarel;
                break;
            case "BackroomsTheLore":
                logoElevator.material = backroomsTheLore;
                logoElevatorF.material = backroomsTheLore;
                logoRoom.material = backroomsTheLore;
                logoRoomF.material = backroomsTheLore;
                break;
            case "AwesomeOS":
                logoElevator.material = awesomeOS;
                logoElevatorF.material = awesomeOS;
                logoRoom.material = awesomeOS;
                logoRoomF.material = awesomeOS;
                break;
            case "Jolt":
                logoElevator.material = jolt;
                logoElevatorF.material = jolt;
                logoRoom.material = jolt;
                logoRoomF.material = jolt;
                break;
            case "TaldatraMotors":
                logoElevator.material = taldatraMotors;
                logoElevatorF.material = taldatraMotors;
                logoRoom.material = taldatraMotors;
                logoRoomF.material = taldatraMotors;
                break;
            case "Backrooms":
                logoElevator.material = backrooms;
                logoElevatorF.material = backrooms;
                logoRoom.material = backrooms;
                logoRoomF.material = backrooms;
                break;
        }
    }

    /// <summary>
    /// Builds the record, posts it, and restarts itself on network failure. Each restart rebuilds
    /// the record and form from the current fields, so a setter called in between is picked up.
    /// </summary>
    IEnumerator UploadCharacterInformationToMelvarel()
    {
        // Each slot of equipped_skins is one comma-separated record. Slot 0 is this character:
        // body letter, then visor, suit, gloves, belt and shoes colour, then logo. With the
        // defaults and a male body it reads "M,blue,yellow,black,black,black,Rallaro". The fields
        // are joined in this fixed order, so any code that splits the record relies on it.
        AccountInfo.equipped_skins[0] = (isFemale ? "F" : "M") + "," + visorColor + "," + suitColor + "," + glovesColor + "," + beltColor + "," + shoesColor + "," + logo;
        // Sent below as the form's "buy" field; it has no other use here.
        string apikey = "avatar";
        if (Debug.isDebugBuild && Application.platform != RuntimePlatform.WindowsEditor)
        {
            Blowfish.Crypt(AccountInfo.username.ToUpper() + "USERNAME_PEPPER_PLACEHOLDER", "$2a$10$PLACEHOLDERSALT0000000");
        }
        else if (Application.platform != RuntimePlatform.Android)
        {
            Blowfish.Crypt(SystemInfo.deviceUniqueIdentifier + "DEVICE_PEPPER_PLACEHOLDER", "$2a$07$PLACEHOLDERSALT1111111");
        }
        else
        {
            Blowfish.Crypt(SystemInfo.deviceUniqueIdentifier + "DEVICE_PEPPER_PLACEHOLDER", "$2a$07$PLACEHOLDERSALT1111111");
        }

        // UnityWebRequest.Post sends these fields form-encoded; "skin" and "price" go out as empty
        // strings.
        WWWForm form = new WWWForm();
        form.AddField("id", AccountInfo.id);
        form.AddField("skin", "");
        // Every slot is followed by "&". With one slot holding the defaults and a male body the
        // field reads "M,blue,yellow,black,black,black,Rallaro&", and a second slot "x" would add
        // "x&".
        string equippedSkins = "";
        for (int i = 0; i < AccountInfo.equipped_skins.Length; i++)
        {
            equippedSkins += AccountInfo.equipped_skins[i] + "&";
        }
        form.AddField("equipped_skins", equippedSkins);
        form.AddField("price", "");
        form.AddField("buy", apikey);
        form.AddField("token", "API_TOKEN_PLACEHOLDER");

        using UnityWebRequest currentWebRequest = UnityWebRequest.Post("https://game-backend.example/lore/buy-or-apply-skin.php", form);
        // Request and wait for the desired page.
        yield return currentWebRequest.SendWebRequest();

        yield return new WaitUntil(() => currentWebRequest.isDone);

        // Connection failures and HTTP error statuses both take the retry path below; only a
        // completed request with a success status has its body read.
        if (currentWebRequest.result == UnityWebRequest.Result.Success)
        {
            // Resets the shared counter so a later upload gets the full number of retries again.
            retries = 0;
            // C# checks the three exact strings first whatever their written order; default,
            // though listed first, runs only when none of them match.
            switch (currentWebRequest.downloadHandler.text)
            {
                default:
                    // Any body containing "Success!" counts as success, even with other text
                    // around it.
                    if (currentWebRequest.downloadHandler.text.Contains("Success!"))
                    {
                        Debug.Log("First-time sync successful!");
                        StartCoroutine(ShowExperimentRoomAfterASecond());
                        // no need to store username / password / myid anywhere cause theyre stored globally in AccountInfo
                    }
                    else
                    {
                        // Any other body shows the generic error and logs the text; the flow stops
                        // here with no retry and the cursor stays locked.
                        UIStuff.ShowError(LangStrings.errorUnknownTitle, LangStrings.errorUnknownMessage);
                        Debug.LogError("Error: " + currentWebRequest.downloadHandler.text);
                    }
                    break;
                case "Error 404: Page Not Found!":
                    UIStuff.ShowError(LangStrings.errorUnknownTitle, LangStrings.errorUnknownMessage);
                    break;
                // An exact match here shows the same generic error as an unknown reply and also
                // logs it; nothing is retried.
                case "Username does not exist!":
                    UIStuff.ShowError(LangStrings.errorUnknownTitle, LangStrings.errorUnknownMessage);
                    Debug.LogError("Username doesn't exist? wtf");
                    break;
                case "Logged out!":
                    UIStuff.ShowError(LangStrings.errorLoggedOutTitle, LangStrings.errorLoggedOutMessage);
                    // Runs after the logged-out error is shown; the password auth parameter added
                    // to the shared AccountInfo.authValues is "wrong", and no retry follows.
                    AccountInfo.authValues.AddAuthParameter("password", "wrong");
                    break;
            }
        }
        else
        {
            // Starting from 0, failures one to eleven raise retries to 11 and restart; the twelfth
            // failure finds 11 > 10 and reports. The counter is not reset here, so a later failed
            // upload comes straight to this branch unless a success resets it first.
            if (retries > 10)
            {
                UIStuff.ShowNotification(LangStrings.errorFailedNetworkOperationAfterTenTries);
                UIStuff.ReportUWRError(currentWebRequest);
            }
            else
            {
                // The count goes up before the wait. The restart runs as a new coroutine while
                // this one ends and disposes its own request.
                retries++;
                yield return CommonVars.oneSec;
                StartCoroutine(UploadCharacterInformationToMelvarel());
            }
        }
    }
}
