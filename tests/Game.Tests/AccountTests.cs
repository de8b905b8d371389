/*
 * Drives a signed-in session through Host command strings (set, press, wait, print, close). It
 * checks the outcome on both sides: the game's static `AccountInfo` and panels, and the test
 * server read through `Server.Read`. Failure paths repoint the `GAME_SERVER_URL` environment
 * variable at an address where nothing answers, or at a local listener that always returns 500.
 * The game reads the variable again on later requests, as the tests that restore it show.
 */
using Environment = System.Environment;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using GameServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The Menu's account screens and the Startup scene's account page against the game-server stand-in.</summary>
    public class AccountTests : SessionTest
    {
        /// <summary>
        /// Looks an account up by name on the test server. Tests read it after a wait, since the
        /// game's requests complete over later frames.
        /// </summary>
        static Account OnServer(string name) => Server.Read(s => s.ByName(name));

        [Fact]
        public void EditingTheNameChecksItsLengthAndTheServerTakesAFreeNameButNotATakenOne()
        {
            // Two characters fail the length check before any request is made, so the notification
            // is read without a wait.
            Host("set MelvarelAccountSettings.newUsername ab", "press MelvarelAccountSettings.Edit");
            Assert.Equal(LangStrings.errorUsernameTooShort, Notification);

            Host("set MelvarelAccountSettings.newUsername Nightshift", "press MelvarelAccountSettings.Edit", "wait 2");
            // The signed-in account keeps its id 7341001 under the new name.
            Assert.Equal("7341001", OnServer("Nightshift").Id);
            // print answers in the form path = value, so the value is the part after the " = ".
            Assert.Equal("Nightshift", Host("print DisplayAccountInfo.username.text").Split(" = ")[1].Trim());

            // Overseer is already taken, so the server refuses it and the local username stays
            // Nightshift.
            Host("set MelvarelAccountSettings.newUsername Overseer", "press MelvarelAccountSettings.Edit", "wait 2");
            Assert.Equal(LangStrings.errorUsernameTaken, Notification);
            Assert.Equal("Nightshift", AccountInfo.username);
        }

        [Fact]
        public void ANewEmailTakesEffectOnlyWithTheCodeTheServerSent()
        {
            // An email change only starts the check. The reset code panel opens, and the server
            // still holds the old address.
            Host("set MelvarelAccountSettings.newEmail night@example.com", "press MelvarelAccountSettings.Edit", "wait 2");
            var resetPanel = (GameObject)Serialized.Get(Object.FindObjectOfType<MelvarelAccountSettings>(), "resetCodePanel");
            Assert.True(resetPanel.activeSelf);
            Assert.Equal("wanderer@example.com", OnServer("Wanderer").Email);

            // abc fails the seven-character rule locally. AAAA AAA is seven characters counting
            // its space, so it passes that rule and the server refuses it as the wrong code.
            Host("set MelvarelAccountSettings.resetCode abc", "press MelvarelAccountSettings.ResetCodeCheck");
            Assert.Equal(LangStrings.errorCodeMustBeSevenCharacters, Notification);
            Host("set MelvarelAccountSettings.resetCode AAAA AAA", "press MelvarelAccountSettings.ResetCodeCheck", "wait 2");
            Assert.Equal(LangStrings.errorWrongCode, Notification);

            // The server's code is entered in lower case and `MakeResetCodeAllCaps` upper-cases it
            // before the check. Success applies the email on both sides and hides the panel.
            Host("set MelvarelAccountSettings.resetCode " + OnServer("Wanderer").ResetCode.ToLower(), "press MelvarelAccountSettings.MakeResetCodeAllCaps",
                "press MelvarelAccountSettings.ResetCodeCheck", "wait 2");
            Assert.Equal("night@example.com", OnServer("Wanderer").Email);
            Assert.Equal("night@example.com", AccountInfo.email);
            Assert.False(resetPanel.activeSelf);
        }

        [Fact]
        public void PictureAutoLoginAndTheProRankReachTheServer()
        {
            Host("press MelvarelAccountSettings.SetPFPIndexTo 3", "wait 2");
            Assert.Equal(3, OnServer("Wanderer").ProfilePicture);

            // Auto-login stores the string True in PlayerPrefs, and the server remembers exactly
            // one device: the stored LoginDeviceID.
            Host("set MelvarelAccountSettings.autoLogin true", "press MelvarelAccountSettings.AutoLoginChanged", "wait 2");
            Assert.Equal("True", PlayerPrefs.GetString("AutoLogin"));
            Assert.Equal(PlayerPrefs.GetString("LoginDeviceID"), Assert.Single(OnServer("Wanderer").RememberedDevices));

            // Signing in as Warden with the numeric rank 10000000 ends with PRO, both on the
            // server and in `AccountInfo`.
            OnServer("Warden").Rank = "10000000";
            StartAs("Warden");
            Host("wait 1");
            Assert.Equal("PRO", OnServer("Warden").Rank);
            Assert.Equal("PRO", AccountInfo.rank);
        }

        [Fact]
        public void TooManyEditsInAMinuteAreRefusedUntilTheMinuteIsOver()
        {
            Host("set MelvarelAccountSettings.newUsername ab");
            // Each of these edits is refused locally for length, yet 22 presses within one minute
            // still trip the request limit and show the too-many-requests error.
            for (int i = 0; i < 22; i++) Host("press MelvarelAccountSettings.Edit");
            Assert.Equal(LangStrings.errorTooManyRequestsTitle, Error);

            // The panel is hidden before each later check that expects no error.
            UIStuff.errorPanel.SetActive(false);
            // After 60 seconds the minute is over, and the next press gets through.
            Host("wait 60", "press MelvarelAccountSettings.Edit");
            Assert.Null(Error);
        }

        [Fact]
        public void WithoutADonationTheDonorIsDowngradedAndAPaymentMakesTheRankADonors()
        {
            // Patron holds a donor rank with no payment on record. Signing in therefore shows No
            // Donation Found and drops the rank to 0.
            StartAs("Patron");
            Host("wait 2");
            Assert.Equal("No Donation Found", Error);
            Assert.Equal("0", OnServer("Patron").Rank);

            UIStuff.errorPanel.SetActive(false);
            StartAs("Wanderer");
            // Marking the email as paid lets `CheckForVIPValidity` raise the rank to $ on both
            // sides, announced with the donor account title.
            Server.MarkPaid("wanderer@example.com");
            Host("press MelvarelAccountSettings.CheckForVIPValidity", "wait 2");
            Assert.Equal(LangStrings.donorAccountTitle, Error);
            Assert.Equal("$", OnServer("Wanderer").Rank);
            Assert.Equal("$", AccountInfo.rank);
        }

        [Fact]
        public void TheAccountPanelShowsTheSyncedAccount()
        {
            // Overseer's panel shows 99,000 gems with a thousands separator, the Admin Account
            // text and a red badge behind the rank. Admin accounts cannot edit their settings.
            StartAs("Overseer");
            var panel = Object.FindObjectOfType<DisplayAccountInfo>();
            Assert.Equal("Overseer", ((Text)Serialized.Get(panel, "username")).text);
            Assert.Equal("99,000", ((Text)Serialized.Get(panel, "gems")).text);
            Assert.Contains("Admin Account", ((Text)Serialized.Get(panel, "specialAccess")).text);
            Assert.Equal(Color.red, ((Text)Serialized.Get(panel, "rank")).transform.parent.GetComponent<Image>().color);

            Host("press MelvarelAccountSettings.Edit");
            Assert.Equal("Admin or Moderator Restriction", Error);
        }

        [Fact]
        public void TheStartupPageSetsOnlyThePasswordThenItsAnimatorMovesOnOnEmailMatch()
        {
            Server.Missing.Add("/id/user-info.php");
            StartAs("Wanderer");
            // short has five characters and fails the password length rule before any request.
            Host("set MelvarelAccountSettings.newPassword short", "press MelvarelAccountSettings.Edit");
            Assert.Equal(LangStrings.errorPasswordTooShort, Notification);

            Host("set MelvarelAccountSettings.newPassword CorrectHorse42", "press MelvarelAccountSettings.Edit", "wait 2");
            // The server keeps a bcrypt hash ($2a$, cost 10) of the new password under a fixed
            // salt, so the test recomputes the same hash with CryptSharp.
            Assert.Equal(CryptSharp.Crypter.Blowfish.Crypt("CorrectHorse42", "$2a$10$REPLACEWITHACCOUNTSALT"), OnServer("Wanderer").PasswordHash);
            // Success moves the settings animator to its Next Page state.
            Assert.True(Object.FindObjectOfType<MelvarelAccountSettings>().GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Next Page"));
        }

        [Fact]
        public void AnEightCharacterPasswordIsTakenAndACheckedCodeSetsTheEmailWithTheAccountPanelClosed()
        {
            // Eight characters are accepted, while five (short) were refused.
            Host("set MelvarelAccountSettings.newPassword Abcdefg8", "press MelvarelAccountSettings.Edit", "wait 2");
            Assert.Equal(CryptSharp.Crypter.Blowfish.Crypt("Abcdefg8", "$2a$10$REPLACEWITHACCOUNTSALT"), OnServer("Wanderer").PasswordHash);

            // A set with no value clears the new password, so this Edit changes only the email.
            Host("set MelvarelAccountSettings.newPassword", "set MelvarelAccountSettings.newEmail night@example.com", "press MelvarelAccountSettings.Edit", "wait 2");
            // The account panel is closed before the code is checked. The email still updates, and
            // the displayed email follows it.
            Host("close Account Panel", "set MelvarelAccountSettings.resetCode " + OnServer("Wanderer").ResetCode, "press MelvarelAccountSettings.ResetCodeCheck", "wait 2");
            Assert.Equal("night@example.com", AccountInfo.email);
            Assert.Equal("night@example.com", Host("print MelvarelAccountSettings.displayEmail.text").Split(" = ")[1].Trim());
        }

        [Fact]
        public void TheDonorCheckWaitsBetweenTriesAndItsSuccessGivesTheNextRequestAllItsTries()
        {
            // Requests now go to a loopback port where no game server answers. Three seconds in,
            // the ten-tries failure has not appeared, so the tries are spaced apart.
            Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:9");
            Host("press MelvarelAccountSettings.CheckForVIPValidity", "wait 3");
            Assert.NotEqual(LangStrings.errorFailedNetworkOperationAfterTenTries, Notification);
            // Restoring the URL lets a pending retry reach the server, which answers No Donation
            // Found.
            Environment.SetEnvironmentVariable("GAME_SERVER_URL", Server.Url);
            Host("wait 2");
            Assert.Equal("No Donation Found", Error);

            UIStuff.errorPanel.SetActive(false);
            // After that success, a new failing request gets its full set of tries: nine seconds
            // later no error is showing.
            Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:9");
            Host("press MelvarelAccountSettings.SetPFPIndexTo 3", "wait 9");
            Assert.Null(Error);
        }

        [Fact]
        public void AServerErrorShowsItsMessageAndTheNextRequestRetriesAgain()
        {
            // Binding port 0 lets the system pick a free port. The port is released at once and
            // reused for the HTTP listener.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            using var failing = new HttpListener { Prefixes = { url } };
            failing.Start();
            // Answers every request with status 500 in the background.
            Task.Run(async () => { while (true) { var c = await failing.GetContextAsync(); c.Response.StatusCode = 500; c.Response.Close(); } });
            Environment.SetEnvironmentVariable("GAME_SERVER_URL", url);
            // After 13 seconds the retries are spent and the 500 error title shows.
            Host("press MelvarelAccountSettings.SetPFPIndexTo 3", "wait 13");
            Assert.Equal(LangStrings.error500Title, Error);

            UIStuff.errorPanel.SetActive(false);
            // The listener still fails, yet two seconds later no error shows. So the new request
            // starts its retries afresh instead of failing at once.
            Host("press MelvarelAccountSettings.SetPFPIndexTo 2", "wait 2");
            Assert.Null(Error);
        }

        [Fact]
        public void AnAppealAfterOneThatFailedRetriesBeforeShowingTheError()
        {
            // A Bad Username ban opens the Appeal panel when a public game is requested.
            OnServer("Wanderer").Banned = "Bad Username";
            Host("press UICaller.PlayPublicGame", "wait 2");
            Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:9");
            // yes confirms the appeal. With nothing answering, 13 seconds end with the network
            // error.
            Host("set Appeal.appeal Wanderling", "press Appeal.DoAppeal", "yes", "wait 13");
            Assert.Equal(LangStrings.errorNetworkTitle, Error);

            UIStuff.errorPanel.SetActive(false);
            // The URL is still dead, but two seconds later the next appeal shows no error and is
            // still sending, so it retries again.
            Host("press Appeal.DoAppeal", "yes", "wait 2");
            Assert.Null(Error);
            Assert.Equal("Sending Appeal...", UIStuff.loadingState.text);
        }

        [Fact]
        public void ABadUsernameBanOpensTheAppealWhoseNewNameReachesTheServer()
        {
            OnServer("Wanderer").Banned = "Bad Username";
            Host("press UICaller.PlayPublicGame", "wait 2");
            var appeal = Object.FindObjectOfType<Appeal>(true);
            Assert.True(appeal.gameObject.activeInHierarchy);

            // A taken name is refused.
            Host("set Appeal.appeal Overseer", "press Appeal.DoAppeal", "yes", "wait 2");
            Assert.Equal(LangStrings.errorUsernameTaken, Notification);

            Host("set Appeal.appeal Wanderling", "press Appeal.DoAppeal", "yes", "wait 2");
            // The accepted name moves to account 7341001. The server records an appeal from that
            // id, about the old name, with the new one, and the game announces it will exit.
            Assert.Equal("7341001", OnServer("Wanderling").Id);
            Assert.Contains(Server.Read(s => s.Appeals), a => a.By == "7341001" && a.About == "Wanderer" && a.What == "Wanderling");
            Assert.Equal(LangStrings.notifAutoExiting, Notification);
        }
    }
}
