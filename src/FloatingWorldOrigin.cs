/*
 * On Awake stores its transform in a static field that dropped parts use as their parent; the last
 * instance to wake wins.
 */
using UnityEngine;

public class FloatingWorldOrigin : MonoBehaviour
{
    public static Transform origin;

    private void Awake()
    {
        origin = transform;
    }
}
