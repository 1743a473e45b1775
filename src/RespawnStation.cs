/*
 * Interacting makes this the player's respawn station, the place PlayerDeath moves the player to.
 */
using UnityEngine;

public class RespawnStation : MonoBehaviour, IInteractable
{
    public void Interact(PlayerInteract playerInteract)
    {
        playerInteract.respawnStation = this;
    }
}
