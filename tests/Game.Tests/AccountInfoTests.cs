/*
 * Checks how account ranks map to special status and badge colour, through the static
 * `AccountInfo` helpers and through the `DisplayAccountInfo` panel. The panel's `UpdateInfo`
 * re-reads the static `AccountInfo.rank` on each call.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class AccountInfoTests : GameTest
    {
        [Fact]
        public void TheAccountPanelColoursSpecialRanksAndKeepsNumericRanksPlain()
        {
            var panel = Add<DisplayAccountInfo>("profilePics=2");
            var badge = panel.gameObject.AddComponent<Image>();
            var access = (Text)Serialized.Get(panel, "specialAccess");

            AccountInfo.rank = "VIP";
            panel.UpdateInfo();
            Assert.Equal(Color.cyan, badge.color);
            Assert.Contains("VIP Account", access.text);

            AccountInfo.rank = "$";
            panel.UpdateInfo();
            Assert.Equal(Color.green, badge.color);
            Assert.Contains("Donor Account", access.text);

            // A numeric rank leaves the badge white, while the access text still contains Donor
            // Account.
            AccountInfo.rank = "12";
            panel.UpdateInfo();
            Assert.Equal(Color.white, badge.color);
            Assert.Contains("Donor Account", access.text);
        }

        [Theory]
        [InlineData("A", true)]
        [InlineData("PRO", true)]
        [InlineData("ART", true)]
        [InlineData("12000", false)]
        [InlineData("vip", false)]
        public void OnlyTheNamedRanksAreSpecial(string rank, bool special)
        {
            // The lower-case vip case means special ranks must match case-sensitively.
            Assert.Equal(special, AccountInfo.IsSpecialRank(rank));
            Assert.Equal(special, AccountInfo.RankColor(rank) != Color.white);
        }
    }
}
