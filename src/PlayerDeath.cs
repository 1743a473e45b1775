/*
 * Shows the death screen and moves the player to its respawn station if one has been set;
 * otherwise the player stays where it is.
 */
using UnityEngine;

public class PlayerDeath : MonoBehaviour
{
    public GameObject deathScreen;

    public void InitiateDeath()
    {
        deathScreen.SetActive(true);

        RespawnStation respawnStation = GetComponent<PlayerInteract>().respawnStation;
        if (respawnStation)
        {
            transform.position = respawnStation.transform.position;
        }
    }
}
