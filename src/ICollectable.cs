/*
 * Holdable objects: Collect takes one into a holder for a PlayerInteract, and Place tries to put
 * it down, reporting success.
 */
using UnityEngine;

public interface ICollectable
{
    void Collect(Transform holder, PlayerInteract playerInteract);
    bool Place();
}
