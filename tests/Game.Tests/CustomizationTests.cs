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
            Host("press UIStuffSetter.InitializationRepeat", "wait 3");
            Assert.Contains("scene: Rallaro Headquarters", Host("press UIStuffSetter.ShowTheStartMenuOrLoadTheStartupCutscene", "show"));
            var menu = (GameObject)((System.Collections.Generic.List<GameObject>)Serialized.Get(Intro, "toEnableForCharacterCustomization"))[0];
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
            Assert.Equal("jolt", ((DecalProjector)Serialized.Get(Intro, "logoRoom")).material.name);

            Host("press IntroCharacterCustomization.ConfirmCustomization", "wait 0.5");
            Assert.Equal("F,red,gray,black,black,white,Jolt", GameServer.Server.Read(s => s.ByName("Drifter").EquippedSkins[0]));
            var room = (GameObject)Serialized.Get(Intro, "experimentRoom");
            Host("wait 3.5");
            Assert.True(room.activeSelf);
            Assert.False(((GameObject)Serialized.Get(Intro, "elevator")).activeSelf);
            Host("wait 95");
            Assert.Equal("Level 0", SceneManager.GetActiveScene().name);
        }
    }
}
