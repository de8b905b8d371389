/*
 * Drives the skin shop menu by host commands to preview skins and emotes, buy them through a
 * prompt, and re-apply items already owned. After each step the tests check both the server
 * record, read fresh through `GameServer`, and the client's `AccountInfo`, so a purchase must
 * reach both sides. Buying is the only step expected to move chips. Re-applying an owned skin or
 * emote must neither prompt nor charge.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ShopTests : MenuTest
    {
        static MenuSkin Shop => Object.FindObjectOfType<MenuSkin>();
        /// <summary>
        /// Read from the server on every access, so each assert sees the state left after the
        /// preceding waits.
        /// </summary>
        static GameServer.Account Account => GameServer.Server.Read(s => s.ById(AccountInfo.id));
        /// <summary>
        /// `First` throws when no skin has this name, so a renamed skin fails the test here rather
        /// than at an assert.
        /// </summary>
        static Skin SkinNamed(string name) => Widget<Skin[]>(Shop, "skins").First(s => s.name == name);

        [Fact]
        public void PreviewsShowOnTheAvatarAndABoughtSkinIsAppliedWithoutPayingAgain()
        {
            Host("press MenuSkin.PreviewSkin Golden Knife");
            // The " (Instance)" suffix is stripped so the name matches whether or not the renderer
            // holds an instantiated copy of the material.
            Assert.Equal("Golden Knife", Widget<MeshRenderer[]>(Shop, "knives")[0].sharedMaterial.name.Replace(" (Instance)", ""));
            Host("press MenuSkin.PreviewSkin Jolt Runner");
            Assert.True(SkinNamed("Jolt Runner").previewCar.activeSelf);
            // Previewing a car skin shows its own car and hides the default no-car preview.
            Assert.False(SkinNamed("No Car Default").previewCar.activeSelf);
            Host("press MenuSkin.PreviewEmote 12");
            Assert.Equal(12, Object.FindObjectOfType<CharacterCustomizationHandler>().myAnimator.GetInteger("Emote"));

            // Golden Knife is not owned yet, so checking it opens a buy prompt that names it.
            Assert.Contains("prompt: Buy \"Golden Knife\"", Host("press MenuSkin.PreviewSkin Golden Knife", "press MenuSkin.CheckSkin", "show"));
            Assert.Contains("notification: Applied!", Host("yes", "wait 0.5", "show"));
            // Server and client both show 1000 chips, so the client copy follows the purchase.
            Assert.Equal(1000, Account.Chips);
            Assert.Equal(1000, AccountInfo.chips);
            // Knife skins live in slot 1 of the equipped skins.
            Assert.Equal("Golden Knife", Account.EquippedSkins[1]);
            Assert.Contains("Golden Knife", AccountInfo.bought_skins);
            Assert.True(SkinNamed("Golden Knife").rootButtonObject.transform.Find("Applied").gameObject.activeSelf);

            // Switching back to the default knife re-equips slot 1, which the next assert
            // confirms.
            Host("press MenuSkin.PreviewSkin Default Knife", "press MenuSkin.CheckSkin", "wait 0.5");
            Assert.Equal("Default Knife", Account.EquippedSkins[1]);
            // Golden Knife is owned now, so no prompt appears, and the chips stay at 1000.
            Assert.DoesNotContain("prompt:", Host("press MenuSkin.PreviewSkin Golden Knife", "press MenuSkin.CheckSkin", "show"));
            Host("wait 0.5");
            Assert.Equal("Golden Knife", Account.EquippedSkins[1]);
            Assert.Equal(1000, Account.Chips);
        }

        [Fact]
        public void CheckSkinRefusesTooHighARankOrTooFewChipsAndSaysWhatIsAlreadyEquipped()
        {
            // The prompt is never reached: the rank check fails first.
            Assert.Contains("error: Rank Too Low", Host("press MenuSkin.PreviewSkin Ember Flashlight", "press MenuSkin.CheckSkin", "show"));
            Assert.Contains("notification: This is already equipped", Host("press MenuSkin.PreviewSkin Default Flashlight", "press MenuSkin.CheckSkin", "show"));

            // Back to the knife the knife menu last showed, not the flashlight previewed since.
            Host("press MenuSkin.PreviewSkin Golden Knife", "press MenuSkin.PreviewSkin Ember Flashlight", "press MenuSkin.OpenedDifferentItemMenu knife");
            Assert.Contains("prompt: Buy \"Golden Knife\"", Host("press MenuSkin.CheckSkin", "show"));

            // A moderator skips the rank check, not the price.
            GameServer.Server.SignIn("Warden");
            // The cleared id, the repeated initialization and the 3-second wait leave the client
            // on Warden's account, which the `isMod` check confirms.
            AccountInfo.id = "";
            Host("press UIStuffSetter.InitializationRepeat", "wait 3");
            Assert.True(AccountInfo.isMod);
            var shown = Host("press MenuSkin.PreviewSkin Golden Knife", "press MenuSkin.CheckSkin", "show");
            Assert.Contains("error: Not Enough Chips", shown);
            // The failed price check ends the flow, so no buy prompt follows the error.
            Assert.DoesNotContain("prompt:", shown);
        }

        [Fact]
        public void ApplyingASkinKeepsTheEmptySlotsInPlace()
        {
            GameServer.Server.SignIn("Warden");
            AccountInfo.id = "";
            Host("press UIStuffSetter.InitializationRepeat", "wait 3", "press MenuSkin.PreviewSkin Default Flashlight", "press MenuSkin.CheckSkin", "wait 1");
            // Slot 1 stays an empty string after the flashlight is applied in slot 2, and Jolt
            // Runner stays in slot 3 instead of moving up.
            Assert.Equal(new[] { "", "Default Flashlight", "Jolt Runner" }, AccountInfo.equipped_skins.Skip(1));
            // Because Jolt Runner kept slot 3, the shop still finds it equipped.
            Assert.Contains("notification: This is already equipped", Host("press MenuSkin.PreviewSkin Jolt Runner", "press MenuSkin.CheckSkin", "show"));
        }

        [Fact]
        public void AnEmoteIsBoughtOnceThenOnlyApplied()
        {
            Host("press MenuSkin.PreviewEmote 12");
            // Emote 12 is offered as "Salute".
            Assert.Contains("prompt: Buy \"Salute\"", Host("press MenuSkin.CheckEmote", "show"));
            Host("yes", "wait 0.5");
            // Salute is added to both comma lists on either side of the "&".
            Assert.Equal("Wave,Salute&Wave,Salute", AccountInfo.emotes);
            Assert.Equal(2000, Account.Chips);

            // Emote 1 is already owned: it is applied with no charge and no prompt.
            Host("press MenuSkin.PreviewEmote 1", "press MenuSkin.CheckEmote", "wait 0.5");
            Assert.Equal(2000, Account.Chips);
            Assert.DoesNotContain("prompt:", Host("show"));
        }
    }
}
