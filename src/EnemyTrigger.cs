/*
 * Deals fixed damage to any collider tagged Player that enters the trigger, through its RPC_Hit,
 * passing this object's position.
 */
using UnityEngine;

public class EnemyTrigger : MonoBehaviour
{
    [SerializeField] float damage;
    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.tag == "Player")
        {
            other.gameObject.GetComponent<Player>().RPC_Hit(damage, transform.position);
        }
    }
}
