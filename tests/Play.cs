/*
 * Shared helpers. Spawn builds a scene, makes its player local and runs one wait; Run passes
 * commands in order; Yaw and Pitch read the camera's forward vector in degrees. Tests run one at a
 * time because the input state is static.
 */
using System;
using Mirror;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Play
{
    public static Scene Spawn()
    {
        Scene scene = Scene.Build();
        NetworkServer.AddPlayerForConnection(scene.player);
        scene.Run("wait 1");
        return scene;
    }

    public static void Run(this Scene scene, params string[] commands)
    {
        foreach (string command in commands)
        {
            scene.Run(command);
        }
    }

    public static float Yaw(Scene scene)
    {
        Vector3 forward = scene.camera.transform.forward;
        return MathF.Atan2(forward.x, forward.z) * Mathf.Rad2Deg;
    }

    /// <summary>
    /// Negated, so a camera looking down gives a positive pitch.
    /// </summary>
    public static float Pitch(Scene scene) => -MathF.Asin(scene.camera.transform.forward.y) * Mathf.Rad2Deg;
}
