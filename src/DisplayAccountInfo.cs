/*
 * Fills the account panel from the static AccountInfo on Start and whenever UpdateInfo is called
 * again.
 */
using UnityEngine;
using UnityEngine.UI;

public class DisplayAccountInfo : MonoBehaviour
{
    [SerializeField] Text username, rank, gems, specialAccess;
    [SerializeField] Image profilePictureImage;

    [SerializeField] Sprite[] profilePics;

    private void Start()
    {
        UpdateInfo();
    }
    public void UpdateInfo()
    {
        username.text = AccountInfo.username;
        rank.text = AccountInfo.rank;
        // Tints the rank label's parent background with the rank's colour.
        rank.transform.parent.GetComponent<Image>().color = AccountInfo.RankColor(AccountInfo.rank);

        // Admin is checked before the mod flag, so an "A" account shows as admin. Ranks matching
        // no branch leave the special-access text as it was.
        if (AccountInfo.rank == "A")
        {
            specialAccess.text = "<color=red>Admin Account</color>\n(Access Everything)";
        }
        else if (AccountInfo.isMod)
        {
            specialAccess.text = "<color=yellow>Moderator Account</color>\n(Mod Menus + Ban Players)";
        }
        else if(AccountInfo.rank == "VIP")
        {
            specialAccess.text = "<color=cyan>VIP Account</color>\n(No Rank Limit)";
        }
        else if (AccountInfo.rank == "ART")
        {
            specialAccess.text = "<color=yellow>Artist Account</color>\n(No Rank Limit)";
        }
        else if (AccountInfo.rank == "PRO")
        {
            specialAccess.text = "<color=magenta>Pro Player Account</color>\n(No Rank Limit)";
        }
        else if (AccountInfo.rank == "$")
        {
            specialAccess.text = "<color=green>Donor Account</color>\n(No Rank Limit)";
        }

        // profilePicture indexes the sprite array directly, so it must be within range.
        profilePictureImage.sprite = profilePics[AccountInfo.profilePicture];

        // The "N0" format shows chips with group separators and no decimals.
        gems.text = AccountInfo.chips.ToString("N0");
    }
}
