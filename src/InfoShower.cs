/*
 * Shows a hint about what the local player is looking at. Each frame it casts a ray forward from
 * this transform and checks line of sight to the hit object, then writes a player, safe-NPC or
 * hostile-NPC hint into the shared action text, or clears bracketed interaction hints when the
 * check fails.
 */
using UnityEngine;
using Fusion;
using TMPro;

public class InfoShower : MonoBehaviour
{
    const int safeNpcLayer = 12;
    const int hostileNpcLayer = 14;

    [SerializeField]
    Player myPlayer;
    [SerializeField]
    LayerMask interactables;
    [SerializeField]
    LayerMask blockables;

    RaycastHit hitInfo;

    private void Update() {
        // Runs only for the player this client has input authority over, so other clients' players
        // never change the local UI.
        if (myPlayer != null && myPlayer.spawned && myPlayer.Object.HasInputAuthority) {
            //use Linecast because of possible performance demands
            if (Physics.Raycast(transform.position, transform.forward, out hitInfo, 100f, interactables) && !Physics.Linecast(transform.position, hitInfo.collider.transform.position + Vector3.up, blockables)) {
                // The Contains checks skip rewriting text that is already shown each frame, and a
                // hit on the local player's own collider is ignored.
                if (hitInfo.collider.gameObject.tag == "Player" && !UIStuff.actionText.text.Contains(LangStrings.hintPlayer) && hitInfo.collider.gameObject != myPlayer.gameObject) {
                    UIStuff.actionText.text = LangStrings.hintPlayer + '\n' + hitInfo.collider.gameObject.GetComponent<Player>().username;
                }
                if (hitInfo.collider.gameObject.layer == safeNpcLayer && !UIStuff.actionText.text.Contains(hitInfo.collider.gameObject.name)) {
                    UIStuff.actionText.text = LangStrings.hintSafeEntity + '\n' + hitInfo.collider.gameObject.name;
                }
                // Hostile objects must carry an Entity component, and the hint shows its localized
                // display name.
                if (hitInfo.collider.gameObject.layer == hostileNpcLayer && !UIStuff.actionText.text.Contains(LangStrings.hintHostileEntity + '\n' + hitInfo.collider.gameObject.GetComponent<Entity>().displayName.GetLocalizedString())) {
                    UIStuff.actionText.text = LangStrings.hintHostileEntity + '\n' + hitInfo.collider.gameObject.GetComponent<Entity>().displayName.GetLocalizedString();
                }
            }
            else if (UIStuff.actionText.text.Contains('[')) {     //Cant compare to hint Strings, because interactions prob. wont use the same UI thing. Will print interaction hint with keybind ([...])
                // Also reached when the ray hits something but line of sight to it is blocked.
                UIStuff.actionText.text = "";
            }
        }
    }
}
