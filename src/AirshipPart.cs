/*
 * A part the player can pick up and set down: Collect records the PlayerInteract, parents the part
 * under the holder and moves it to Unity's Ignore Raycast layer, 2, saving its old layer. Place
 * casts from the holder's camera and drops it at the hit point under the world origin with that
 * layer restored.
 */
using UnityEngine;

public class AirshipPart : MonoBehaviour, ICollectable, IInteractInfo
{
    public Renderer[] renderers;

    public string titleText;
    public string textLeft;
    public string textRight;

    private const int ignoreRaycastLayer = 2;
    private PlayerInteract holder;
    private int placedLayer;

    public void Collect(Transform holderTransform, PlayerInteract playerInteract)
    {
        holder = playerInteract;
        placedLayer = gameObject.layer;
        gameObject.layer = ignoreRaycastLayer;
        transform.SetParent(holderTransform);
    }

    public bool Place()
    {
        // Needs Collect first, since holder is set only there; with no hit the part stays held and
        // false is returned.
        if (!holder.RaycastFromCamera(out RaycastHit hit))
        {
            return false;
        }

        transform.SetParent(FloatingWorldOrigin.origin);
        transform.position = hit.point;
        gameObject.layer = placedLayer;
        return true;
    }

    public string GetTitleText() => titleText;
    public string GetTextLeft() => textLeft;
    public string GetTextRight() => textRight;
    public int GetTextLines() => Mathf.Max(textLeft.Split('\n').Length, textRight.Split('\n').Length);
}
