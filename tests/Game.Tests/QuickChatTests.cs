/*
 * Plays the quick chat from the Menu: saving a custom slot, sending presets and slots through the
 * chat, the ten-second lock, and the saved slot surviving a reload. ChatLog records what was sent
 * and is cleared first so earlier tests do not count.
 */
using FiveMinuteChat;
using RTLTMPro;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class QuickChatTests : MenuTest
    {
        [Fact]
        public void SendsPresetsAndSavedSlotsThroughTheChatWithATenSecondCooldown()
        {
            ChatLog.Clear();
            var quick = Object.FindObjectOfType<QuickChat>();
            var presets = quick.transform.GetChild(0).gameObject;
            var texts = Widget<RTLTextMeshPro[]>(quick, "quickChatTexts");
            var overlay = Widget<GameObject>(quick, "lockOverlay");

            // Saving slot 3 again with an empty field leaves the earlier text in place.
            Host("set QuickChat.quickChatFields.3.text Over here!", "press QuickChat.SaveCustomQuickChat 3",
                "set QuickChat.quickChatFields.3.text ", "press QuickChat.SaveCustomQuickChat 3");
            Assert.Equal("Over here!", texts[3].text);

            // The second send falls inside the cooldown and is dropped.
            Host("press QuickChat.SendQuickChat 3", "press QuickChat.SendQuickChat 0");
            Assert.Equal(new[] { "Over here!" }, ChatLog.Sent);
            Assert.Equal("", Widget<TMP_InputField>(quick, "chatField").text);
            Assert.True(overlay.activeSelf);
            Assert.False(presets.activeSelf);

            // At 9.9 seconds the lock still holds; 0.2 more seconds passes ten and lifts it, and
            // slot 0 then sends its preset.
            Host("wait 9.9");
            Assert.StartsWith("Cooldown\n0.0", Widget<Text>(quick, "cooldownText").text);
            Host("press QuickChat.SendQuickChat 0");
            Assert.Single(ChatLog.Sent);
            Host("wait 0.2");
            Assert.False(overlay.activeSelf);
            Host("press QuickChat.SendQuickChat 0");
            Assert.Equal(new[] { "Over here!", "Hello!" }, ChatLog.Sent);

            Host("scene Menu");
            Assert.Equal("Over here!", Widget<RTLTextMeshPro[]>(Object.FindObjectOfType<QuickChat>(), "quickChatTexts")[3].text);
        }
    }
}
