/*
 * Copies the system clipboard text into the TMP input field on this object.
 */
using TMPro;
using UnityEngine;

public class PasteIntoMe : MonoBehaviour {
    private TMP_InputField myInputField;
    void Start() {
        myInputField = GetComponent<TMP_InputField>();
    }
    public void Paste() {
        myInputField.text = GUIUtility.systemCopyBuffer;
    }
}
