/*
 * Each physics step finds the rigidbody under the player and stores that body's velocity at the
 * player's position in velocityFromConnectedRigidbody, zero when there is none.
 */
using UnityEngine;

public class PlayerMovement : MonoBehaviour
{
    public Rigidbody LastConnectedRigidbody { get; private set; }
    [HideInInspector] public Vector3 velocityFromConnectedRigidbody;
    [HideInInspector] public float targetRotation;

    private void FixedUpdate()
    {
        // The mask skips the player's own layer; a miss keeps the last body, while a hit on a
        // collider without a Rigidbody clears it.
        if (Physics.Raycast(new Ray(transform.position, Vector3.down), out RaycastHit hit, Mathf.Infinity, ~(1 << gameObject.layer)))
        {
            LastConnectedRigidbody = hit.rigidbody;
        }

        velocityFromConnectedRigidbody = LastConnectedRigidbody ? LastConnectedRigidbody.GetPointVelocity(transform.position) : Vector3.zero;
    }
}
