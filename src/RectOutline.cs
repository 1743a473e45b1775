/*
 * A component holding one float thickness, which the tests expect to be 0 on the interaction title
 * outline after spawning.
 */
using UnityEngine;

public class RectOutline : MonoBehaviour
{
    public float thickness;
}
