using Fusion.Photon.Realtime;
using UnityEngine;

/// <summary>
/// The signed-in account as user-info.php last sent it. Until then every field holds what a fresh
/// account has: no skins, no emotes, rank 0.
/// </summary>
public static class AccountInfo
{
    public static string id = "";
    public static string username = "";
    public static string email = "";
    public static string edit_date = "";
    public static string creation_date = "";
    public static string banned = "";
    // "<flashlight battery>&<squirt guns>&<almond water>&<marshmallows>&<health kits>[&<hp>]"
    public static string inventory = "0&0&0&0&0";
    public static string rank = "0";
    // "<unlocked>&<equipped>", each a comma list of emote names.
    public static string emotes = "&";
    public static string skin_unlocks = "";

    public static int profilePicture;
    public static int chips;
    public static int rankRaw;
    public static bool isMod;

    public static string[] bought_skins = new string[0];
    public static string[] equipped_skins = new string[0];

    public static AuthenticationValues authValues = new AuthenticationValues();

    /// <summary>
    /// Admin, VIP, pro, artist and donor ranks are names; every other rank is a number.
    /// </summary>
    public static bool IsSpecialRank(string rank)
    {
        return rank == "A" || rank == "VIP" || rank == "PRO" || rank == "ART" || rank == "$";
    }

    /// <summary>
    /// The badge colour of a rank; numeric ranks keep the plain white badge.
    /// </summary>
    public static Color RankColor(string rank)
    {
        switch (rank)
        {
            case "A":
                return Color.red;
            case "VIP":
                return Color.cyan;
            case "PRO":
                return Color.magenta;
            case "ART":
                return Color.yellow;
            case "$":
                return Color.green;
            default:
                return Color.white;
        }
    }
}
