/*
 * Exercises reports and moderation actions from the leaderboard rows of a hosted session. Each
 * test checks both the in-game notification and what the GameServer store recorded. After a
 * "join", row 1 is the other player and row 0 is our own. StartAs chooses the signed-in account
 * for the moderator tests. The kick tests send RPC_Kick from the joined peer and then look at the
 * scene, the error and the KickedByAdmin pref.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>Reports and moderation from another player's leaderboard row.</summary>
    public class ModerationTests : SessionTest
    {
        /// <summary>
        /// Reads the stored account through the server's Read callback, so assertions see exactly
        /// what the server saved.
        /// </summary>
        static GameServer.Account Account(string name) => GameServer.Server.Read(store => store.ByName(name));

        [Fact]
        public void AReportFromAnotherPlayersRowReachesTheServerAndASelfReportIsRefused()
        {
            Host("press UICaller.PlayPublicGame", "wait 10", "join Patron");

            // Reporting row 1 reports Patron. After sending, the row's report panel closes and the
            // store holds one report with the reporter, the target and the reason.
            Host("open Report Panel 1", "press ReportPlayer.ForWhat Cheating", "press ReportPlayer.SendPlayerReport", "wait 1");
            var report = GameServer.Server.Read(store => store.Reports.Single());
            Assert.Equal(("Wanderer", "Patron", "Cheating"), (report.By, report.About, report.What));
            Assert.Equal(LangStrings.notifReportSent, Notification);
            Assert.False(UIStuff.leaderboard.GetChild(1).Find("Report Panel").gameObject.activeSelf);

            // Row 0 is our own row, so this report is refused. The row's button at child 6 ends up
            // non-interactive, and the store still holds only the first report.
            Host("open Report Panel 0", "press ReportPlayer.ForWhat Cheating", "press ReportPlayer.SendPlayerReport", "wait 1");
            Assert.Equal(LangStrings.errorSelfReport, Notification);
            Assert.False(UIStuff.leaderboard.GetChild(0).GetChild(6).GetComponent<Button>().interactable);
            Assert.Single(GameServer.Server.Read(store => store.Reports.ToList()));
        }

        [Fact]
        public void AModeratorBansAnotherPlayerFromItsRow()
        {
            StartAs("Warden");
            Host("press UICaller.LoadANewSession 3", "wait 10", "join Patron");

            // A ban sent without a reason is rejected with a notification that asks for one.
            Host("open Moderation 1", "press Moderation.BanForWhat", "press Moderation.SendPlayerBan");
            Assert.Contains("enter a reason", Notification);

            // Once banReason is set, the account's Banned field holds the reason text itself.
            Host("set Moderation.banReason spamming", "press Moderation.BanForWhat", "press Moderation.SendPlayerBan", "wait 1");
            Assert.Equal("spamming", Account("Patron").Banned);
            Assert.Equal("<b>Patron</b> is banned successfully!", Notification);
        }

        [Fact]
        public void AnAdminPromotesTeleportsToAndKicksAnotherPlayer()
        {
            StartAs("Overseer");
            Host("press UICaller.LoadANewSession 3", "wait 10", "join Wanderer");
            var other = Object.FindObjectsOfType<Player>().Single(p => p.username == "Wanderer");

            Host("open Moderation 1", "press Moderation.PromotePlayerTo VIP", "wait 1");
            Assert.Equal("VIP", Account("Wanderer").Rank);
            Assert.Contains("promoted <color=yellow>Wanderer</color>", Notification);

            Host("open Moderation 1", "press Moderation.TeleportToPlayer", "wait 0.1");
            // The teleport puts us one unit in front of the target, and here its forward is world
            // +z.
            Assert.Equal(other.transform.position + Vector3.forward, CommonVars.ourPlayer.transform.position);
            Assert.Contains("teleported to <color=yellow>Wanderer</color>", Notification);

            Host("press Moderation.KickPlayer");
            Assert.Equal("Admin <color=red>Overseer</color> kicked <color=yellow>Wanderer</color> out.", Notification);
        }

        [Fact]
        public void AFailedPromotionIsRetriedAndSaysItsRankAndTheTeleportFollowsThePlayersFacing()
        {
            StartAs("Overseer");
            Host("press UICaller.LoadANewSession 3", "wait 10", "join Wanderer");
            var other = Object.FindObjectsOfType<Player>().Single(p => p.username == "Wanderer");

            // Pointing GAME_SERVER_URL at another local address makes the first promotion request
            // fail. The old value is restored after 1.5 s, and the retry within the next 2 s
            // stores PRO.
            var server = System.Environment.GetEnvironmentVariable("GAME_SERVER_URL");
            System.Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:9");
            Host("open Moderation 1", "press Moderation.PromotePlayerTo PRO", "wait 1.5");
            System.Environment.SetEnvironmentVariable("GAME_SERVER_URL", server);
            Host("wait 2");
            Assert.Equal("PRO", Account("Wanderer").Rank);
            Assert.Contains("to a <color=orange>PRO</color> member!", Notification);

            // After a 90 degree turn about y the target faces +x, so the teleport now lands one
            // unit along Vector3.right.
            other.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
            Host("open Moderation 1", "press Moderation.TeleportToPlayer", "wait 0.1");
            Assert.Equal(other.transform.position + Vector3.right, CommonVars.ourPlayer.transform.position, new VectorClose(0.01f));
        }

        [Fact]
        public void AKickFromAPlayerWhoIsNoAdminIsIgnored()
        {
            // Patron is not an admin, so its RPC_Kick leaves us in Level 0 with no error and
            // leaves KickedByAdmin at 0.
            Host("press UICaller.PlayPublicGame", "wait 10", "join Patron", "rpc Patron Player.RPC_Kick", "wait 10");
            Assert.Equal("Level 0", SceneManager.GetActiveScene().name);
            Assert.Null(Error);
            Assert.Equal(0, PlayerPrefs.GetInt("KickedByAdmin"));
        }

        [Fact]
        public void AKickFromAnAdminsGameEndsInTheMenuWithTheKickedError()
        {
            // The same RPC sent from Overseer's game returns us to the menu with the kicked title,
            // and the KickedByAdmin pref still reads 0 after the menu has loaded.
            Host("press UICaller.PlayPublicGame", "wait 10", "join Overseer", "rpc Overseer Player.RPC_Kick", "wait 10");
            Assert.Equal("Menu", SceneManager.GetActiveScene().name);
            Assert.Equal(LangStrings.kickedByAdminTitle, Error);
            Assert.Equal(0, PlayerPrefs.GetInt("KickedByAdmin"));
        }
    }
}
