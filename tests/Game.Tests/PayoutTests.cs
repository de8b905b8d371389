/*
 * Checks the payout that the win panel's AddGemsAndRank computes and uploads: chips scaled by
 * health, a cap on chips, rank points, special ranks, and retries when the server cannot be
 * reached. Tests either walk through the exit door or call UploadProgress directly. They then run
 * the engine so the upload reaches the test server, and read the stored account back through
 * Server.Read.
 */
using GameServer;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class PayoutTests : GameplayTest
    {
        static AddGemsAndRank Payout => UIStuff.winPanel.GetComponent<AddGemsAndRank>();
        static string PayoutText => ((RTLTMPro.RTLTextMeshPro)Serialized.Get(Payout, "payoutText")).text;

        [Fact]
        public void TheExitShowsThePayoutAndUploadsChipsAndRank()
        {
            EnterLevel();
            Me.score = 10;
            Face("Exit Door");
            host.Run("key use");
            Engine.Run(3f);

            Assert.True(Shown(UIStuff.winPanel));
            // Score 10 at full health pays three times, 10 × 3 = 30 chips, which is why the line
            // carries the ×3 text.
            Assert.StartsWith(LangStrings.payoutYouGot + "30" + LangStrings.payoutChips + LangStrings.payoutX3Chips + LangStrings.payoutRank + "6", PayoutText);
            Assert.Equal(LangStrings.notifProgressUploadedSuccessfully, Notification);
            // The stored chips are 2530 once the 30 chips land; the VIP test, which also pays 30,
            // expects the same total.
            Assert.Equal(2530, Server.Read(s => s.ById("7341001").Chips));
            Assert.Equal("6000", Server.Read(s => s.ById("7341001").Rank));
            Assert.Equal("Scenes/Levels/The Manila Room", Server.Read(s => s.ById("7341001").Level));
        }

        [Fact]
        public void AnUploadThatGaveUpLeavesTheNextOneItsRetries()
        {
            EnterLevel();
            // The panel is opened by hand because UploadProgress is called without going through
            // the exit.
            UIStuff.winPanel.SetActive(true);
            Me.score = 10;
            string server = System.Environment.GetEnvironmentVariable("GAME_SERVER_URL");
            // The loopback address on port 9 makes each try fail until the real address is put
            // back.
            System.Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:9");
            Payout.UploadProgress(false);
            // Eight seconds cover all ten tries, after which the give-up notification shows.
            Engine.Run(8f);
            Assert.Equal(LangStrings.errorFailedNetworkOperationAfterTenTries, Notification);

            Payout.UploadProgress(false);
            // One frame lets the second upload make its first try against the bad address, so
            // success afterwards needs a retry and shows that the count started fresh.
            Engine.Step();
            System.Environment.SetEnvironmentVariable("GAME_SERVER_URL", server);
            Engine.Run(2f);
            Assert.Equal(LangStrings.notifProgressUploadedSuccessfully, Notification);
        }

        [Fact]
        public void ThePayoutGrowsWithHealthAndStopsAt2000Chips()
        {
            EnterLevel();
            Me.score = 100;
            // Health picks the multiplier: 50 gives ×1, 80 gives ×2 and 100 gives ×3, so score 100
            // collects 100, 200 and 300.
            foreach (var (hp, times) in new[] { (50f, 1), (80f, 2), (100f, 3) })
            {
                int chips = AccountInfo.chips;
                Me.hp = hp;
                Payout.UploadProgress(false);
                Assert.Equal(100 * times, Payout.collectedGems);
                Assert.Equal(chips + 100 * times, AccountInfo.chips);
                Engine.Run(1f);
            }
            int before = AccountInfo.chips;
            Me.score = 1000;
            Payout.UploadProgress(false);
            // Score 1000 at full health collects 3000, but the account gains only 2000, because
            // the chips credited stop at 2000 per payout.
            Assert.Equal(3000, Payout.collectedGems);
            Assert.Equal(before + 2000, AccountInfo.chips);
        }

        [Fact]
        public void RankPointsGrowWithHealthAndChipsTreblingBelowRankThreeAndCapped()
        {
            EnterLevel();
            Me.hp = 100f;
            Me.score = 5;
            AccountInfo.rankRaw = 1500;
            Payout.UploadProgress(false);
            // Score 5 at full health gives 15 chips; 100 × 15 × 3 / 2 = 2250 points on top of 1500
            // makes 3750, which shows as rank 3.
            Assert.Equal(1500 + 100 * 15 * 3 / 2, AccountInfo.rankRaw);
            Assert.Equal("3", AccountInfo.rank);

            Engine.Run(1f);
            Me.score = 1000;
            int before = AccountInfo.rankRaw;
            Payout.UploadProgress(false);
            // With score 1000 the raw gain is far larger, and the points added stop at 100000.
            Assert.Equal(before + 100000, AccountInfo.rankRaw);
        }

        [Fact]
        public void SpecialRanksGetChipsButNoRankAndNoChipsPayNothing()
        {
            EnterLevel();
            UIStuff.winPanel.SetActive(true);
            // A non-numeric rank still earns chips but keeps its rank unchanged on the server.
            AccountInfo.rank = "VIP";
            Me.score = 10;
            Me.hp = 100f;
            Payout.UploadProgress(false);
            Engine.Run(2f);
            Assert.EndsWith(LangStrings.payoutDontNeedRank, PayoutText);
            Assert.Equal(2530, Server.Read(s => s.ById("7341001").Chips));
            Assert.Equal("VIP", Server.Read(s => s.ById("7341001").Rank));

            AccountInfo.rank = "4";
            // Score 0 earns nothing, and the payout line holds only the nothing text.
            Me.score = 0;
            Payout.UploadProgress(false);
            Engine.Run(2f);
            Assert.Equal(LangStrings.payoutDidntGetAnything, PayoutText);
            Assert.Equal("4500", Server.Read(s => s.ById("7341001").Rank));
        }
    }
}
