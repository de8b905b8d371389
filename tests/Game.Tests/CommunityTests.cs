/*
 * Reads UI values by path through the host's print command and compares them with the seeded
 * accounts on the test server. Failure cases repoint `GAME_SERVER_URL` at an address where nothing
 * answers, then restore it to `Server.Url`.
 */
using System.Linq;
using GameServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The avatar showcase, its likes, reports and admin commentary, and the donors ticker.</summary>
    public class CommunityTests : SessionTest
    {
        /// <summary>
        /// Splits at the first " = " only, so a value that itself holds " = " comes back whole.
        /// </summary>
        static string Print(string path) => Host("print " + path).Split(" = ", 2)[1].Trim();

        /// <summary>
        /// The username shown on button i of the current page.
        /// </summary>
        static string Button(int i) => Print("AvatarShowcase.avatarButtons." + i + ".usernameText.text");

        [Fact]
        public void ShowcasePagesListTheSeededAvatarsByLikesWithTheirPreviewsAndFilters()
        {
            Host("wait 1");
            // There are two pages. The first lists the most-liked avatar first (Overseer, with 2
            // likes and rank A), and the tenth button carries a 256-pixel-wide preview.
            Assert.Equal("1 / 2", Print("AvatarShowcase.pageNo.text"));
            Assert.Equal(new[] { "Overseer", "Warden", "Patron" }, Enumerable.Range(0, 3).Select(Button));
            Assert.Equal("2", Print("AvatarShowcase.avatarButtons.0.likesCountText.text"));
            Assert.Equal("A", Print("AvatarShowcase.avatarButtons.0.rankText.text"));
            Assert.Equal("256", Print("AvatarShowcase.avatarButtons.9.avatarPreview.texture.width"));

            Host("press AvatarShowcase.NextPage", "wait 1");
            Assert.Equal("2 / 2", Print("AvatarShowcase.pageNo.text"));
            Assert.Equal("Humming", Button(0));
            // The second page holds Humming alone, so its second button is hidden.
            Assert.Equal("False", Print("AvatarShowcase.avatarButtons.1.butt.gameObject.activeSelf"));

            // Page 3 is past the last of 2 pages and is refused.
            Host("set AvatarShowcase.jumpTo 3", "press AvatarShowcase.JumpToPage");
            Assert.Equal(LangStrings.pageNumberOutOfBounds, Notification);

            // With the commentary filter on, only commented avatars remain: one page, with
            // Overseer first.
            Host("set AvatarShowcase.melvarelCommentary true", "wait 1");
            Assert.Equal("1 / 1", Print("AvatarShowcase.pageNo.text"));
            Assert.Equal("Overseer", Button(0));
        }

        [Fact]
        public void AFirstPageOfFewerThanFiveAvatarsFinishesLoading()
        {
            // Only Warden, Overseer and Patron keep a showcased avatar.
            Server.Read(s => s.Accounts.RemoveAll(a => string.CompareOrdinal(a.Id, "7341006") > 0));
            // Ordinal comparison removed every id that sorts after 7341006, such as 7341007 or the
            // longer 73410060. The fewer than five avatars left still make one page and set
            // avatarsRefreshed.
            StartAs("Wanderer");
            Host("wait 1");
            Assert.Equal("1 / 1", Print("AvatarShowcase.pageNo.text"));
            Assert.Equal("True", Print("AvatarShowcase.avatarsRefreshed"));
        }

        [Fact]
        public void TheLastPageKeepsNextOffWhenReopenedAndAJumpToNoNumberIsRefused()
        {
            // Closing and reopening on the last page keeps Next disabled.
            Host("wait 1", "press AvatarShowcase.NextPage", "wait 1", "close Avatar Showcase", "open Avatar Showcase", "wait 1");
            Assert.Equal("2 / 2", Print("AvatarShowcase.pageNo.text"));
            Assert.Equal("False", Print("AvatarShowcase.nextPage.interactable"));

            // A non-number is refused with the same out-of-bounds notification.
            Host("set AvatarShowcase.jumpTo abc", "press AvatarShowcase.JumpToPage");
            Assert.Equal(LangStrings.pageNumberOutOfBounds, Notification);
        }

        [Fact]
        public void APageChangeDestroysThePreviousPagesPreviews()
        {
            Host("wait 1");
            var preview = GameObject.Find("Avatar 0").transform.Find("Preview").GetComponent<RawImage>().texture;
            Host("press AvatarShowcase.NextPage", "wait 1");
            // Compared with == rather than `Assert.Null`, because Unity objects report a destroyed
            // instance as equal to null.
            Assert.True(preview == null);
        }

        [Fact]
        public void ALikedIdHoldingAnotherAvatarsIdDoesNotMarkThatOneLiked()
        {
            // The liked id 73410030 contains another account's shorter id, and the showcased
            // Overseer must still read Like. So a like counts only on a whole-id match.
            Server.Read(s => s.ByName("Humming").Id = "73410030");
            Server.Read(s => s.ById("7341001").Likes = new System.Collections.Generic.List<string> { "73410030" });
            Host("close Avatar Showcase", "open Avatar Showcase", "wait 1", "press AvatarShowcase.ShowcaseMe 0");
            Assert.Equal("Overseer", Print("AvatarShowcase.usernameShowcase.text"));
            Assert.Equal("Like", Print("AvatarShowcase.likeOrDislikeTextShowcase.text"));
        }

        [Fact]
        public void ALikeOnAShowcasedAvatarTogglesOnTheServer()
        {
            Host("press AvatarShowcase.ShowcaseMe 1", "wait 1");
            Assert.Equal("Warden", Print("AvatarShowcase.usernameShowcase.text"));
            Assert.Equal("Like", Print("AvatarShowcase.likeOrDislikeTextShowcase.text"));

            Host("press AvatarShowcase.LikeOrDislike", "wait 1");
            Assert.Equal("1", Print("AvatarShowcase.likeCountShowcase.text"));
            Assert.Equal("Dislike", Print("AvatarShowcase.likeOrDislikeTextShowcase.text"));
            // The like is stored as Warden's id 7341002 in the list of the signed-in account
            // 7341001.
            Assert.Contains("7341002", Server.Read(s => s.ById("7341001").Likes));

            // The player opens the showcase again: the page comes back with the like.
            Object.FindObjectOfType<AvatarShowcase>(true).gameObject.SetActive(true);
            // Pressing again on the reloaded page removes the like.
            Host("wait 1", "press AvatarShowcase.ShowcaseMe 1", "press AvatarShowcase.LikeOrDislike", "wait 1");
            Assert.Equal("Like", Print("AvatarShowcase.likeOrDislikeTextShowcase.text"));
            Assert.DoesNotContain("7341002", Server.Read(s => s.ById("7341001").Likes));
        }

        [Fact]
        public void AShowcasedAvatarsAuthorCanBeReported()
        {
            // Patron is the third avatar. The report records the reporter's and the author's names
            // together with the chosen reason.
            Host("press AvatarShowcase.ShowcaseMe 2", "press ReportPlayer.ForWhat Offensive", "press ReportPlayer.SendPlayerReport", "wait 1");
            Assert.Equal(LangStrings.notifReportSent, Notification);
            var report = Assert.Single(Server.Read(s => s.Reports));
            Assert.Equal(("Wanderer", "Patron", "Offensive"), (report.By, report.About, report.What));
        }

        [Fact]
        public void AReportAfterOneThatGaveUpIsRetriedAgain()
        {
            System.Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:9");
            // With nothing answering, 14 seconds let all ten tries fail.
            Host("press AvatarShowcase.ShowcaseMe 2", "press ReportPlayer.ForWhat Offensive", "press ReportPlayer.SendPlayerReport", "wait 14");
            Assert.Equal(LangStrings.errorFailedNetworkOperationAfterTenTries, Notification);

            // The retry is sent while the URL is still dead, and the server is restored half a
            // second later. The report then arrives, and only one is stored.
            Host("close Error Panel", "open Report Panel", "press ReportPlayer.SendPlayerReport", "wait 0.5");
            System.Environment.SetEnvironmentVariable("GAME_SERVER_URL", Server.Url);
            Host("wait 2");
            Assert.Equal(LangStrings.notifReportSent, Notification);
            Assert.Single(Server.Read(s => s.Reports));
        }

        [Fact]
        public void OnlyAnAdminCommentsOnAShowcasedAvatar()
        {
            // Wanderer is not an admin, so sending is refused with Catastrophic Error.
            Host("press AvatarShowcase.ShowcaseMe 1", "set AdminCommentary.comment Looks sharp", "press AdminCommentary.SendComment");
            Assert.Equal("Catastrophic Error", Error);

            StartAs("Overseer");
            Host("wait 1", "press AvatarShowcase.ShowcaseMe 1", "set AdminCommentary.comment ab", "press AdminCommentary.SendComment");
            Assert.Contains("too short", Notification);

            // 600 characters are cut to the 500-character limit.
            Host("set AdminCommentary.comment " + new string('x', 600));
            Assert.Equal("500/500", Print("AdminCommentary.characterCount.text"));
            Host("set AdminCommentary.comment Looks sharp", "press AdminCommentary.SendComment", "wait 1");
            // The stored commentary is a Written by header and the comment, joined by &. The
            // showcase shows only the comment.
            Assert.Equal("Looks sharp", Server.Read(s => s.ByName("Warden").Commentary).Split('&')[1]);
            Assert.StartsWith("Written by Overseer on ", Server.Read(s => s.ByName("Warden").Commentary));
            Assert.Equal("Looks sharp", Print("AvatarShowcase.commentaryShowcase.text"));
        }

        [Fact]
        public void TheDonorsTickerListsTheSeededDonorsAndScrollsLeft()
        {
            Host("wait 0.5");
            var ticker = Object.FindObjectOfType<DonorsScroll>();
            Assert.Equal("Patron, Lantern, Moth", ticker.GetComponent<Text>().text);
            float x = ticker.transform.localPosition.x;
            Host("wait 0.5");
            // Half a second moves the ticker 50 units left, about 100 per second. The comparison
            // allows one decimal place.
            Assert.Equal(x - 50, ticker.transform.localPosition.x, 1);
        }
    }
}
