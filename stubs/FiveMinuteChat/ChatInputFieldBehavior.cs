// Stand-in for FiveMinuteChat.UI.ChatInputFieldBehavior: submits its TMP_InputField's text to the in-process ChatLog and clears the field.
using TMPro;
using UnityEngine;

namespace FiveMinuteChat.UI
{
    public class ChatInputFieldBehavior : MonoBehaviour
    {
        [SerializeField] TMP_InputField inputField;

        TMP_InputField Field()
        {
            if (inputField == null) inputField = GetComponent<TMP_InputField>();
            return inputField;
        }

        void Awake()
        {
            // Pressing Enter in the field sends, as in the chat window.
            if (Field() != null) inputField.onSubmit.AddListener(_ => Submit());
        }

        public void Submit()
        {
            var field = Field();
            if (field == null) return;
            string message = field.text.Trim();
            if (message.Length == 0) return;
            ChatLog.Add(message);
            field.text = "";
        }
    }
}
