using GameServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The skins shop's requests: the discounted list, buying and applying, emotes, the sync from the server and the character (job 16).</summary>
    public class ShopTests : SessionTest
    {
        static Account Wanderer => Server.Read(s => s.ByName("Wanderer"));

        static Transform ShopButton(string skin) => GameObject.Find("Skins Shop").transform.Find(skin);

        [Fact]
        public void BuyingADiscountedSkinTakesItsDiscountedPriceAndTheServerRecordsIt()
        {
            Run("wait 1");
            Assert.True(ShopButton("Golden Knife").Find("Lock/Discounted Panel").gameObject.activeSelf);
            Assert.Equal("1,500", ShopButton("Golden Knife").Find("Lock/Discounted Panel/Discount Price Text").GetComponent<Text>().text);

            Run("press MenuSkin.PreviewSkin Golden Knife", "press MenuSkin.CheckSkin", "yes", "wait 2");
            Assert.Equal(1000, Wanderer.Chips);
            Assert.Contains("Golden Knife", Wanderer.BoughtSkins);
            Assert.Equal("Golden Knife", Wanderer.EquippedSkins[1]);
            Assert.Equal("1,000", Run("print DisplayAccountInfo.gems.text").Split(" = ")[1].Trim());
            // The sync from the server brings the bought skin back and unlocks its button.
            Assert.Contains("Golden Knife", AccountInfo.bought_skins);
            Assert.False(ShopButton("Golden Knife").Find("Lock").gameObject.activeSelf);
        }

        [Fact]
        public void BuyingAnEmoteUnlocksAndEquipsItOnTheServer()
        {
            Run("wait 1", "press MenuSkin.PreviewEmote 12", "press MenuSkin.CheckEmote", "yes", "wait 2");
            Assert.Equal("Wave,Salute&Wave,Salute", Wanderer.Emotes);
            Assert.Equal(Wanderer.Emotes, AccountInfo.emotes);
            Assert.Equal(2000, Wanderer.Chips);
        }

        [Fact]
        public void TheCustomizedCharacterAndAnAvatarLinkLoadedThroughSkinLoaderReachTheServer()
        {
            Run("wait 1", "press CharacterCustomizationHandler.SetSuitColor red", "press MenuSkin.ApplyCharacterCustomization", "wait 2");
            Assert.Equal("M,blue,red,black,black,black,Rallaro", Wanderer.EquippedSkins[0]);

            Run("set MenuSkin.characterURL https://example.com/avatar.png", "press MenuSkin.CheckCharacterURL x");
            Assert.Equal("Invalid Link", Error);

            const string link = "https://models.readyplayer.me/65aa0c2e8a1d2a3c4b5a6f01.glb";
            Run("set MenuSkin.characterURL " + link, "press MenuSkin.CheckCharacterURL x", "wait 2");
            Assert.True(Object.FindObjectOfType<SkinLoader>().doneDownloading);
            Assert.Equal(link, Wanderer.EquippedSkins[0]);
            Assert.Equal(link, AccountInfo.equipped_skins[0]);
        }
    }
}
