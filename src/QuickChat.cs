/*
 * Handles up to a set of quick-chat phrases. They are loaded from PlayerPrefs at start, can be
 * overwritten from matching input fields, and are sent by putting the phrase into the main chat
 * field and submitting it. Each send starts a 10-second cooldown. During the cooldown an overlay
 * is shown and a countdown is written each frame until Update hides the overlay again.
 */
using UnityEngine;
using RTLTMPro;
using TMPro;
using FiveMinuteChat.UI;
using UnityEngine.UI;

public class QuickChat : MonoBehaviour
{
    [SerializeField] private RTLTextMeshPro[] quickChatTexts;
    [SerializeField] private TMP_InputField[] quickChatFields;
    [SerializeField] private TMP_InputField chatField;
    [SerializeField] private GameObject lockOverlay;
    [SerializeField] private Text cooldownText;
    private float cooldownTimer;

    private void Start()
    {
        for (int i = 0; i < quickChatTexts.Length; i++)
        {
            // Keys are "Quick Chat " plus the slot index, so slot 0 is stored under "Quick Chat
            // 0"; slots without a key keep their inspector text.
            if(PlayerPrefs.HasKey("Quick Chat " + i))
            {
                quickChatTexts[i].text = PlayerPrefs.GetString("Quick Chat " + i);
            }
        }
    }

    private void Update()
    {
        if(cooldownTimer > 0)
        {
            cooldownTimer -= Time.deltaTime;
            cooldownText.text = "Cooldown\n" + cooldownTimer.ToString("N2");
        }
        else
        {
            if(lockOverlay.activeInHierarchy)
            {
                lockOverlay.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Sends nothing while a cooldown is running; which must be a valid index into quickChatTexts.
    /// </summary>
    public void SendQuickChat(int which)
    {
        if (cooldownTimer <= 0)
        {
            chatField.text = quickChatTexts[which].text;
            FindObjectOfType<ChatInputFieldBehavior>().Submit();

            cooldownTimer = 10;
            lockOverlay.SetActive(true);
            // Hides the first child of this object after a send.
            transform.GetChild(0).gameObject.SetActive(false);
        }
    }

    public void SaveCustomQuickChat(int which)
    {
        // Empty input leaves both the label and the saved value unchanged.
        if (!string.IsNullOrEmpty(quickChatFields[which].text))
        {
            quickChatTexts[which].text = quickChatFields[which].text;
            PlayerPrefs.SetString("Quick Chat " + which, quickChatFields[which].text);
        }
    }
}
