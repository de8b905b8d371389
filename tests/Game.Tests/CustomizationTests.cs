/*
 * Walks the character customization flows: the first-time intro after sign-in, the shop's
 * customization handler and the avatar-link check. Renderer colours and decal materials are read
 * through Serialized and compared with the comma-joined look the server stores as the first
 * equipped skin. The intro test runs past 100 seconds of game time, through the intro's timed
 * stages into Level 0.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class CustomizationTests : MenuTest
    {
        static IntroCharacterCustomization Intro => Object.FindObjectOfType<IntroCharacterCustomization>();

        [Fact]
        public void TheIntrosChoicesAreUploadedThenTheExperimentRoomOpensAndTheLevelLoads()
        {
            // A player whose character is still a linked avatar has not been through the intro yet.
            GameServer.Server.SignIn("Drifter");
            AccountInfo.id = "";
            // Rerunning initialization after the sign-in makes the start-menu choice load the
            // Rallaro Headquarters scene for this player.
            Host("press UIStuffSetter.InitializationRepeat", "wait 3");
            Assert.Contains("scene: Rallaro Headquarters", Host("press UIStuffSetter.ShowTheStartMenuOrLoadTheStartupCutscene", "show"));
            var menu = (GameObject)((System.Collections.Generic.List<GameObject>)Serialized.Get(Intro, "toEnableForCharacterCustomization"))[0];
            // ChooseGender true gives F in the upload. After 7.5 seconds the customization menu is
            // hidden with the cursor locked, and half a second later it returns with the cursor
            // free.
            Host("press IntroCharacterCustomization.ChooseGender true", "wait 7.5");
            Assert.False(menu.activeSelf);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
            Host("wait 0.5");
            Assert.True(menu.activeSelf);
            Assert.Equal(CursorLockMode.None, Cursor.lockState);

            Host("press IntroCharacterCustomization.SetVisorColor red", "press IntroCharacterCustomization.SetSuitColor gray",
                "press IntroCharacterCustomization.SetShoesColor white", "press IntroCharacterCustomization.SetLogo Jolt");
            Assert.Equal(Color.red, ((MeshRenderer)Serialized.Get(Intro, "visorRoomF")).materials[1].color);
            Assert.Equal(Color.gray, ((SkinnedMeshRenderer)Serialized.Get(Intro, "suitheadElevator")).material.color);
            // The decal material is named jolt in lower case, while the upload keeps Jolt.
            Assert.Equal("jolt", ((DecalProjector)Serialized.Get(Intro, "logoRoom")).material.name);

            Host("press IntroCharacterCustomization.ConfirmCustomization", "wait 0.5");
            // The look uploads as F, then visor red, suit gray, two untouched fields at black,
            // shoes white and the logo.
            Assert.Equal("F,red,gray,black,black,white,Jolt", GameServer.Server.Read(s => s.ByName("Drifter").EquippedSkins[0]));
            var room = (GameObject)Serialized.Get(Intro, "experimentRoom");
            // About four seconds after confirming, the experiment room is shown and the elevator
            // hidden. Another 95 seconds reach Level 0.
            Host("wait 3.5");
            Assert.True(room.activeSelf);
            Assert.False(((GameObject)Serialized.Get(Intro, "elevator")).activeSelf);
            Host("wait 95");
            Assert.Equal("Level 0", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void TheShopsCharacterShowsTheAccountsLookTakesNewColoursAndUploadsThem()
        {
            var handler = Object.FindObjectOfType<CharacterCustomizationHandler>();
            var visor = (MeshRenderer)Serialized.Get(handler, "visor");
            // The shop character starts with the account's blue visor.
            Assert.Equal(Color.blue, visor.materials[1].color);
            Host("press CharacterCustomizationHandler.SetVisorColor red", "press CharacterCustomizationHandler.SetSuitColor gray",
                "press CharacterCustomizationHandler.SetLogo Livethink", "press MenuSkin.ApplyCharacterCustomization", "wait 0.5");
            Assert.Equal(Color.red, visor.materials[1].color);
            Assert.Equal(Color.gray, ((SkinnedMeshRenderer)Serialized.Get(handler, "suitHeadF")).material.color);
            Assert.Equal("Livethink", ((DecalProjector)Serialized.Get(handler, "logo")).material.name);
            // The same comma layout is stored for account 7341001, starting with M and with the
            // shoes left black.
            Assert.Equal("M,red,gray,black,black,black,Livethink", GameServer.Server.Read(s => s.ById("7341001").EquippedSkins[0]));
        }

        [Fact]
        public void AnAvatarLinkMustBeAReadyPlayerMeModelWhichIsDownloadedCachedAndSaved()
        {
            const string link = "https://models.readyplayer.me/64b1f0c2e8a1d2a3c4b5a699.glb";
            // Downloads are cached by model id under Avatars in persistentDataPath. Deleting the
            // file first means the later existence check proves a fresh download.
            var cached = System.IO.Path.Combine(Application.persistentDataPath, "Avatars", "64b1f0c2e8a1d2a3c4b5a699.glb");
            if (System.IO.File.Exists(cached)) System.IO.File.Delete(cached);
            // Each bad link breaks one rule: plain http, another host, or a file that is not .glb.
            foreach (var bad in new[] { "http://models.readyplayer.me/a.glb", "https://example.org/a.glb", "https://models.readyplayer.me/a.fbx" })
                Assert.Contains("error: Invalid Link", Host("set MenuSkin.characterURL " + bad, "press MenuSkin.CheckCharacterURL x", "show", "close Error Panel"));

            Assert.Contains("notification: Character download started...", Host("set MenuSkin.characterURL " + link, "press MenuSkin.CheckCharacterURL x", "show"));
            Host("wait 0.5");
            Assert.True(System.IO.File.Exists(cached));
            Assert.Equal(link, GameServer.Server.Read(s => s.ById("7341001").EquippedSkins[0]));

            GameServer.Server.Missing.Add("/64b1f0c2e8a1d2a3c4b5a698.glb");
            // With the model missing on the test server, the download fails with the unknown error
            // and the equipped link stays the earlier one.
            Assert.Contains("error: " + LangStrings.errorUnknownTitle, Host("set MenuSkin.characterURL " + link.Replace("699", "698"), "press MenuSkin.CheckCharacterURL x", "show"));
            Assert.Equal(link, GameServer.Server.Read(s => s.ById("7341001").EquippedSkins[0]));
        }
    }
}
