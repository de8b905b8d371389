/*
 * Trigger volume that marks players as inside a dark region through their Inventory, and clears
 * that when they leave.
 */
using UnityEngine;

public class DarkArea : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        // Players are recognised by a Player component, and the same object is expected to carry
        // an Inventory.
        if (other.gameObject.GetComponent<Player>())
        {
            other.gameObject.GetComponent<Inventory>().InDarkArea();
        }
    }
    private void OnTriggerStay(Collider other)
    {
        // Repeating on stay re-applies the state every physics step while inside.
        if (other.gameObject.GetComponent<Player>())
        {
            other.gameObject.GetComponent<Inventory>().InDarkArea();
        }
    }
    private void OnTriggerExit(Collider other)
    {
        if (other.gameObject.GetComponent<Player>())
        {
            other.gameObject.GetComponent<Inventory>().OutOfDarkArea();
        }
    }
}
