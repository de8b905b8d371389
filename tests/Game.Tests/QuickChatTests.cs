using FiveMinuteChat;
using FiveMinuteChat.UI;
using RTLTMPro;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class QuickChatTests : GameTest
    {
        [Fact]
        public void SendsPresetsAndSavedSlotsThroughTheChatWithATenSecondCooldown()
        {
            ChatLog.Clear();
            var chatField = Add<TMP_InputField>();
            chatField.gameObject.AddComponent<ChatInputFieldBehavior>();
            var presets = new GameObject("Presets");
            var quick = Add<QuickChat>("chatField=TMP_InputField quickChatTexts=2 quickChatFields=2");
            presets.transform.SetParent(quick.transform, false);
            presets.transform.SetAsFirstSibling();
            var texts = (RTLTextMeshPro[])Serialized.Get(quick, "quickChatTexts");
            var fields = (TMP_InputField[])Serialized.Get(quick, "quickChatFields");
            var overlay = (GameObject)Serialized.Get(quick, "lockOverlay");
            texts[0].text = "Hello!";

            fields[1].text = "Over here!";
            quick.SaveCustomQuickChat(1);
            fields[1].text = "";
            quick.SaveCustomQuickChat(1);
            Assert.Equal("Over here!", texts[1].text);

            quick.SendQuickChat(1);
            quick.SendQuickChat(0);
            Assert.Equal(new[] { "Over here!" }, ChatLog.Sent);
            Assert.Equal("", chatField.text);
            Assert.True(overlay.activeSelf);
            Assert.False(presets.activeSelf);

            Engine.Run(9.9f);
            Assert.Equal("Cooldown\n0.10", ((Text)Serialized.Get(quick, "cooldownText")).text);
            quick.SendQuickChat(0);
            Assert.Single(ChatLog.Sent);
            Engine.Run(0.2f);
            Assert.False(overlay.activeSelf);
            quick.SendQuickChat(0);
            Assert.Equal(new[] { "Over here!", "Hello!" }, ChatLog.Sent);

            var next = Add<QuickChat>("quickChatTexts=2");
            Assert.Equal("Over here!", ((RTLTextMeshPro[])Serialized.Get(next, "quickChatTexts"))[1].text);
        }
    }
}
