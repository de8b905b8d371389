/*
 * Runs the startup, session and network error flows through host commands against a local game
 * server and cloud. SessionTest supplies the shared pieces. StartAs restarts signed in as another
 * seeded account and waits for the Menu or an error panel, and Error, Notification and Rows read
 * the panels, with the first two null while their panel is hidden. Tests open sessions with
 * LocalCloud before pressing a start, so the choice between joining and creating can be checked.
 * Some change environment variables or the download rate along the way.
 */
using System;
using System.Linq;
using Fusion;
using Fusion.Sockets;
using Host;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>What the session, level and moderation tests share: host commands, a start as another account, the panels.</summary>
    public abstract class SessionTest : GameTest
    {
        /// <summary>
        /// The flag chooses whether the game server answers; UnreachableServerTests passes false.
        /// </summary>
        protected SessionTest(bool server = true) : base(server) { }

        /// <summary>Starts the game again with another seeded account signed in on the game server.</summary>
        protected static void StartAs(string account)
        {
            GameServer.Server.SignIn(account);
            // Clearing the id and ban state keeps the restart from carrying over the previous
            // account's values; the chained assignment sets both to the empty string.
            AccountInfo.id = AccountInfo.banned = "";
            Scenes.Start();
            // Steps at most 600 frames and stops early at the Menu or at an error; if neither
            // comes it continues anyway and the test's assertions report it.
            for (int frame = 0; frame < 600 && SceneManager.GetActiveScene().name != "Menu" && !UIStuff.errorPanel.activeInHierarchy; frame++) Engine.Step();
            Engine.Run(0.5f);
        }

        /// <summary>
        /// Null while the error panel is hidden, so tests can assert that no error shows with
        /// Assert.Null.
        /// </summary>
        protected static string Error => UIStuff.errorPanel.activeInHierarchy ? UIStuff.errorTitle.text : null;

        protected static string Notification => UIStuff.notification.gameObject.activeInHierarchy ? UIStuff.notificationText.text : null;

        /// <summary>
        /// Reads the Username text of each leaderboard row in child order; a row without that child
        /// makes Find return null, and the property then throws.
        /// </summary>
        protected static string[] Rows => UIStuff.leaderboard.Cast<Transform>().Select(row => row.Find("Username").GetComponent<Text>().text).ToArray();
    }

    /// <summary>The start and the session starts from the Menu.</summary>
    public class SessionTests : SessionTest
    {
        [Fact]
        public void TheStartSyncsTheAccountAndOpensTheMenuSession()
        {
            Host("wait 0.5");
            Assert.Equal("Menu", SceneManager.GetActiveScene().name);
            Assert.Equal("Wanderer", AccountInfo.username);
            Assert.Equal("4", AccountInfo.rank);
            // The inventory is an '&'-separated string, and this account holds six entries.
            Assert.Equal(new[] { "80", "1", "2", "0", "1", "100" }, AccountInfo.inventory.Split('&'));
            // The Menu's UICaller ends the menu session the runner opened, so no runner keeps playing in the Menu.
            Assert.False(CommonVars.netRunner.IsRunning);
            Assert.False(UIStuff.loadingPanel.activeInHierarchy);
        }

        [Theory]
        [InlineData("Griefer", "Cheating")]
        [InlineData("Hatesp33ch", "Bad Username")]
        public void ABannedAccountGetsTheBanErrorAndNoMenu(string account, string reason)
        {
            StartAs(account);

            // A ban stops the start in the Startup scene, with the ban title and the reason in the
            // body.
            Assert.Equal("Startup", SceneManager.GetActiveScene().name);
            Assert.Equal(LangStrings.errorBanTitle, Error);
            Assert.Contains(reason, UIStuff.errorText.text);
        }

        [Fact]
        public void AMissingPageAndAnUnknownReplyShowTheirErrors()
        {
            // Marking the user-info page missing makes the server answer 404 for it.
            GameServer.Server.Missing.Add("/id/user-info.php");
            StartAs("Wanderer");
            Assert.Equal(LangStrings.error404Title, Error);

            GameServer.Server.Missing.Clear();
            // An account the server does not know gets the unknown-error title, and the start
            // stays in Startup.
            StartAs("no such account");
            Assert.Equal(LangStrings.errorUnknownTitle, Error);
            Assert.Equal("Startup", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void PublicGameStartsTheNextLevelsSessionOrJoinsItsMostPopulatedOpenOne()
        {
            Host("press UICaller.PlayPublicGame", "wait 15");
            Assert.Equal("Level 0", SceneManager.GetActiveScene().name);
            // With no session open, the public start creates the level's first session, suffixed
            // #0.
            Assert.Equal(CommonVars.nextLevel + "#0", CommonVars.netRunner.SessionInfo.Name);

            StartAs("Wanderer");
            LocalCloud.Open(CommonVars.nextLevel + "#1", "TheLobby", "eu", 2);
            LocalCloud.Open(CommonVars.nextLevel + "#2", "TheLobby", "eu", 5);
            // #3, opened with 10 and 10, counts as full and is skipped even though it has the most
            // players, and Level 2#1 belongs to another level. Of the rest, #2 has the most at 5,
            // and joining it makes 6.
            LocalCloud.Open(CommonVars.nextLevel + "#3", "TheLobby", "eu", 10, 10);
            LocalCloud.Open("Scenes/Levels/Level 2#1", "TheLobby", "eu", 8);
            Host("press UICaller.PlayPublicGame", "wait 15");
            Assert.Equal(CommonVars.nextLevel + "#2", CommonVars.netRunner.SessionInfo.Name);
            Assert.Equal(6, CommonVars.netRunner.SessionInfo.PlayerCount);
        }

        [Fact]
        public void ModeratorsGetTheSessionListInTheMenuInsteadOfAGame()
        {
            StartAs("Warden");
            LocalCloud.Open(CommonVars.nextLevel + "#1", "TheLobby", "eu", 2);
            LocalCloud.Open("Scenes/Levels/Level 2#1", "TheLobby", "eu", 8);

            // A moderator's public start lists the sessions in the Menu instead of joining one,
            // and the loading panel is closed again.
            Host("press UICaller.PlayPublicGame", "wait 5");

            Assert.Equal("Menu", SceneManager.GetActiveScene().name);
            Assert.True(UIStuff.sessionsListForModerators.gameObject.activeInHierarchy);
            var buttons = UIStuff.sessionsListForModerators.Cast<Transform>().Select(b => b.GetChild(0).GetComponent<Text>().text).ToList();
            Assert.Equal(2, buttons.Count);
            Assert.Contains("Session Name: Scenes/Levels/Level 2#1 | Player Count: 8", buttons[1]);
            Assert.False(UIStuff.loadingPanel.activeInHierarchy);
        }

        [Fact]
        public void ModeratorsSeeEveryOpenSessionThoughAFullerOneCameFirst()
        {
            StartAs("Warden");
            LocalCloud.Open(CommonVars.nextLevel + "#1", "TheLobby", "eu", 5);
            LocalCloud.Open(CommonVars.nextLevel + "#2", "TheLobby", "eu", 3);
            LocalCloud.Open("Scenes/Levels/Level 2#1", "TheLobby", "eu", 2);

            Host("press UICaller.PlayPublicGame", "wait 5");

            // Every open session is listed, from both levels.
            Assert.Equal(new[] { CommonVars.nextLevel + "#1", CommonVars.nextLevel + "#2", "Scenes/Levels/Level 2#1" },
                UIStuff.sessionsListForModerators.Cast<Transform>().Select(b => b.name).ToArray());
        }

        [Fact]
        public void ANewPublicSessionTakesNoNameAFullSessionHas()
        {
            // The full #1 is not joined, and the new session passes over its name and takes #2.
            LocalCloud.Open(CommonVars.nextLevel + "#1", "TheLobby", "eu", 10, 10);
            Host("press UICaller.PlayPublicGame", "wait 15");
            Assert.Equal("Level 0", SceneManager.GetActiveScene().name);
            Assert.Equal(CommonVars.nextLevel + "#2", CommonVars.netRunner.SessionInfo.Name);
        }

        [Fact]
        public void APrivateGameNeedsANameWithoutHashAndStartsThatSession()
        {
            // An empty name and a name containing '#' are refused with notifications and the Menu
            // stays; public session names here carry '#' and a number.
            Host("set PrivateGame.roomName", "press PrivateGame.JoinOrCreatePrivateGame");
            Assert.Equal(LangStrings.errorEnterARoomName, Notification);
            Host("set PrivateGame.roomName a#b", "press PrivateGame.JoinOrCreatePrivateGame");
            Assert.Equal(LangStrings.privateRoomIllegalCharacter, Notification);
            Assert.Equal("Menu", SceneManager.GetActiveScene().name);

            Host("set PrivateGame.roomName friends", "press PrivateGame.JoinOrCreatePrivateGame", "wait 10");

            Assert.Equal("Level 0", SceneManager.GetActiveScene().name);
            Assert.Equal("friends", CommonVars.netRunner.SessionInfo.Name);
            // A private room runs in Shared mode.
            Assert.Equal(GameMode.Shared, CommonVars.netRunner.GameMode);
        }

        [Theory]
        [InlineData("press UICaller.PlaySinglePlayerGame", "Level 0", GameMode.Single, "Singleplayer")]
        [InlineData("press UICaller.LoadANewSession 3", "The Manila Room", GameMode.Host, "New Session#3")]
        public void TheOtherStartsOpenTheirSessions(string press, string scene, GameMode mode, string session)
        {
            Host(press, "wait 10");

            Assert.Equal(scene, SceneManager.GetActiveScene().name);
            Assert.Equal(mode, CommonVars.netRunner.GameMode);
            Assert.Equal(session, CommonVars.netRunner.SessionInfo.Name);
        }

        [Fact]
        public void TheStoreBuildRefusesDownloadableLevelsUntilTheDownloadIsReady()
        {
            StartTheStoreBuild();
            Assert.Equal(PadBackgroundDownloader.DownloadState.Downloading, PadBackgroundDownloader.Instance.State);

            // While the download is running, a downloadable level is refused with an error and the
            // Menu stays.
            Host("press UICaller.LoadANewSession 4", "wait 1");
            Assert.Equal("DLC Not Loaded Yet!", Error);
            Assert.Equal("Menu", SceneManager.GetActiveScene().name);

            // Eight more seconds let the download finish, after which the same press loads the
            // level.
            Host("wait 8", "press UICaller.LoadANewSession 4", "wait 10");
            Assert.Equal("Level -0", SceneManager.GetActiveScene().name);
        }

        static void StartTheStoreBuild()
        {
            // Clearing the downloaded keys makes the downloader start from nothing.
            Addressables.StandInDownloadedKeys.Clear();
            // STORE_BUILD is set only while StartAs runs; the finally clears it even if the start
            // throws, so later tests start as the normal build.
            Environment.SetEnvironmentVariable("STORE_BUILD", "1");
            try { StartAs("Wanderer"); }
            finally { Environment.SetEnvironmentVariable("STORE_BUILD", null); }
        }

        [Fact]
        public void TheDownloaderShowsItsProgressFailsWhenItStallsAndRetries()
        {
            // The download rate is saved so the finally can put it back for later tests.
            var rate = Addressables.StandInBytesPerSecond;
            StartTheStoreBuild();
            var pad = PadBackgroundDownloader.Instance;
            var status = (Text)Serialized.Get(pad, "statusText");
            // Right after the start the bar is partway, between 5% and 50%, and the status shows
            // megabytes out of 48.
            Assert.InRange(((Slider)Serialized.Get(pad, "loadingBar")).value, 0.05f, 0.5f);
            Assert.Contains("MB / 48", status.text);

            try
            {
                // With no bytes arriving, 121 seconds is long enough for the downloader to treat
                // the download as stalled and fail.
                Addressables.StandInBytesPerSecond = 0;
                Host("wait 121");
                Assert.Equal(PadBackgroundDownloader.DownloadState.Failed, pad.State);
                Assert.Equal("DLC download stopped making progress! Please check your connection and try again.", status.text);
            }
            finally { Addressables.StandInBytesPerSecond = rate; }

            // Retry restarts the download at the restored rate, and it completes within seven
            // seconds.
            Host("press PadBackgroundDownloader.Retry", "wait 7");
            Assert.Equal(PadBackgroundDownloader.DownloadState.Ready, pad.State);
            Assert.Equal("DLC levels loaded.", status.text);
        }

        [Fact]
        public void TheChosenRegionIsSavedAndTheNextSessionRunsThere()
        {
            // Region entry 1 is "us"; confirming the prompt saves it and fixes the app settings'
            // region.
            Host("set Settings.region 1", "press Settings.SetRegionPrompt", "yes");
            Assert.Equal("us", PlayerPrefs.GetString("PreferedRegion"));
            Assert.Equal("us", CommonVars.appSettings.FixedRegion);

            Host("set PrivateGame.roomName friends", "press PrivateGame.JoinOrCreatePrivateGame", "wait 10");
            Assert.Equal("us", CommonVars.netRunner.SessionInfo.Region);

            // The saved region comes back in the Menu's settings on the next start.
            StartAs("Wanderer");
            Assert.Equal(1, ((TMPro.TMP_Dropdown)Serialized.Get(UnityEngine.Object.FindObjectOfType<Settings>(), "region")).value);
        }

        [Fact]
        public void ModeratorsAndAdminsSeeTheRegionPingAndSessionLine()
        {
            Host("set PrivateGame.roomName friends", "press PrivateGame.JoinOrCreatePrivateGame", "wait 10");
            // An ordinary account gets an empty ping line.
            Assert.Equal("", UIStuff.pingText.text);

            StartAs("Overseer");
            Host("set PrivateGame.roomName friends", "press PrivateGame.JoinOrCreatePrivateGame", "wait 10");
            // Overseer's line shows the region, a ping of 50.00 and the session name.
            Assert.Contains("<b>Region:</b> eu", UIStuff.pingText.text);
            Assert.Contains("50.00", UIStuff.pingText.text);
            Assert.Contains("<b>Session Name:</b> friends", UIStuff.pingText.text);
        }

        [Theory]
        [InlineData("GameIsFull", "errorGameFullTitle")]
        [InlineData("MaxCcuReached", "errorCCUTitle")]
        [InlineData("CustomAuthenticationFailed", "errorAuthTitle")]
        [InlineData("ServerInRoom", "errorServerNameTakenTitle")]
        [InlineData("InvalidRegion", "errorConnectionTitle")]
        public void AFailedStartShowsTheNetworkErrorForItsReason(string reason, string title)
        {
            // The fail command makes the next start fail for the given reason. The matching title
            // is read from LangStrings by field name, and a misspelled name would make GetField
            // return null and the test throw.
            Host("fail " + reason, "press UICaller.LoadANewSession 3", "wait 3");

            Assert.Equal(typeof(LangStrings).GetField(title).GetValue(null), Error);
            Assert.Equal("Menu", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void AFailedConnectionAndAShutdownShowTheirErrors()
        {
            LocalCloud.Open("friends", "TheLobby", "eu", 3);
            // The cloud fails the next connect as server full even though the session has room.
            LocalCloud.FailNextConnect = NetConnectFailedReason.ServerFull;
            Host("set PrivateGame.roomName friends", "press PrivateGame.JoinOrCreatePrivateGame", "wait 3");
            Assert.Equal(LangStrings.errorGameFullTitle, Error);

            // Hiding the error panel lets Error read the next failure rather than the old one.
            UIStuff.errorPanel.SetActive(false);
            Host("set PrivateGame.roomName other", "press PrivateGame.JoinOrCreatePrivateGame", "wait 10");
            Assert.Equal("Level 0", SceneManager.GetActiveScene().name);
            // A shutdown for a cloud timeout after the level has loaded shows the connection
            // error.
            CommonVars.netRunner.Shutdown(true, ShutdownReason.PhotonCloudTimeout);
            Assert.Equal(LangStrings.errorConnectionTitle, Error);
        }
    }

    /// <summary>With no server answering, the start retries and then reports the network error.</summary>
    public class UnreachableServerTests : SessionTest
    {
        /// <summary>
        /// No game server is started, so the start's requests fail.
        /// </summary>
        public UnreachableServerTests() : base(server: false) { }

        [Fact]
        public void TheStartRetriesTenTimesThenReportsTheNetworkError()
        {
            // Loopback port 9 makes each request fail.
            Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:9");
            Host("wait 5");
            // After five seconds the start is still retrying and shows no error; ten more seconds
            // use up the ten tries.
            Assert.Equal("Failed to connect. Retrying...", UIStuff.loadingState.text);
            Assert.Null(Error);

            Host("wait 10");
            Assert.Equal(LangStrings.errorNetworkTitle, Error);
            Assert.Contains("after 10 tries", Notification);
            Assert.Equal("Startup", SceneManager.GetActiveScene().name);
        }
    }
}
