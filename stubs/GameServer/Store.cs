// Stand-in for the game's web backend (its account database): the accounts, reports, appeals, donors and
// discounts it keeps, held in memory and seeded from seed.json beside it. Not the real server.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace GameServer
{
    public class Account
    {
        public string Id { get; set; }
        public string Username { get; set; }
        public string PasswordHash { get; set; } = "";
        public string Email { get; set; } = "";
        public int ProfilePicture { get; set; }
        public string Banned { get; set; } = "";
        public string EditDate { get; set; } = "";
        public string CreationDate { get; set; } = "";
        // A number (the raw rank) or a special rank: A, VIP, PRO, ART, $.
        public string Rank { get; set; } = "0";
        public int Chips { get; set; }
        public List<string> BoughtSkins { get; set; } = new List<string>();
        // Slot 0 the avatar (a .glb link or the customization record), 1 knife, 2 flashlight, 3 car, 4 squirt gun, 5 wall mask.
        public List<string> EquippedSkins { get; set; } = new List<string>();
        public bool IsMod { get; set; }
        public string Inventory { get; set; } = "0&0&0&0&0";
        public string Emotes { get; set; } = "&";
        public string Level { get; set; } = "";
        // The ids of the avatars this account likes.
        public List<string> Likes { get; set; } = new List<string>();
        // An admin's comment on this account's avatar: "Written by <admin> on <date>&<text>".
        public string Commentary { get; set; } = "";
        public List<string> RememberedDevices { get; set; } = new List<string>();
        public string ResetCode { get; set; } = "";
        public string PendingEmail { get; set; } = "";
        public DateTime ResetCodeSent { get; set; }
    }

    public class Record
    {
        public string By { get; set; }
        public string About { get; set; }
        public string What { get; set; }
    }

    public class Discount
    {
        public string Skin { get; set; }
        public int Price { get; set; }
        public string Rank { get; set; } = "NO CHANGE";
    }

    public class Store
    {
        public string SignedIn { get; set; }
        public List<Account> Accounts { get; set; } = new List<Account>();
        public List<string> Donors { get; set; } = new List<string>();
        // The first part of the discounted-skins reply: the codes of the player's other games that are out of date.
        public string UnupdatedGames { get; set; } = "";
        public List<Discount> Discounts { get; set; } = new List<Discount>();
        public List<Record> Reports { get; set; } = new List<Record>();
        public List<Record> Appeals { get; set; } = new List<Record>();
        public List<string> PaidEmails { get; set; } = new List<string>();

        static readonly JsonSerializerOptions Options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

        public static Store Load(string path) => JsonSerializer.Deserialize<Store>(File.ReadAllText(path), Options);

        public Account ById(string id) => Accounts.FirstOrDefault(a => a.Id == id);

        public Account ByName(string name) =>
            Accounts.FirstOrDefault(a => string.Equals(a.Username, name, StringComparison.OrdinalIgnoreCase));
    }
}
