/*
 * Inspecting adds one to the player's interaction lock count and focuses its look on focusPoint;
 * ending takes that one back and ends the focus, so the two calls must come in pairs.
 */
using UnityEngine;

public class Inspectable : MonoBehaviour, IInspectable
{
    public Transform focusPoint;

    public void BeginInteract(PlayerInteract playerInteract)
    {
        playerInteract.InteractionLockRequests += 1;
        playerInteract.playerLook.FocusOnObject(focusPoint);
    }

    public void EndInteract(PlayerInteract playerInteract)
    {
        playerInteract.InteractionLockRequests -= 1;
        playerInteract.playerLook.EndFocusOnObject();
    }
}
