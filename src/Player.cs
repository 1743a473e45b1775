/*
 * On starting as the local player, fires onPlayerAwake for wired behaviours, logs progress, then
 * raises the transform 20 units.
 */
using UnityEngine;
using Mirror;
using UnityEngine.Events;

public class Player : NetworkBehaviour
{
    public UnityEvent onPlayerAwake;


    public override void OnStartLocalPlayer()
    {
        print("CONNECTED: WAKING BEHAVIOURS");
        onPlayerAwake.Invoke();
        print("FINISHED WAKING BEHAVIOURS");
        print("PLAYER SPAWNED");
        transform.position += Vector3.up * 20;
    }
}
