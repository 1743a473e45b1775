/*
 * Quintic ease-out, 1 - (1 - t)^5: t = 0.5 gives 0.96875, rising fast and flattening to 1 at t =
 * 1.
 */
using UnityEngine;

public static class EaseFunctions
{
    public static float EaseOutQuintic(float t)
    {
        return 1 - Mathf.Pow(1 - t, 5);
    }
}
