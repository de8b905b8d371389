/*
 * Shows a localized notification when a Player-tagged collider enters the trigger, but only for
 * the player this client has input authority over.
 */
using UnityEngine;
using UnityEngine.Localization;

public class NotificationOnTrigger : MonoBehaviour
{
    [SerializeField] LocalizedString notification;
    
    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.tag == "Player" && other.gameObject.GetComponent<Player>().Object.HasInputAuthority)
        {
            UIStuff.ShowNotification(notification.GetLocalizedString());
        }
    }
}
