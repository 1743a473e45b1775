/*
 * Builds the scene, starts its player as the local player, runs one frame, then runs console
 * commands until quit, printing the scene state or the usage after each.
 */
using System;
using Mirror;
using UnityEngine;

Scene scene = Scene.Build();
NetworkServer.AddPlayerForConnection(scene.player);
Engine.Frame();
Console.WriteLine(Scene.Usage);
Console.WriteLine(scene.Describe());

string line;
while (!Application.hasQuit && (line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    // Starts true, so a command that throws is followed by the scene state rather than the usage.
    bool known = true;
    try
    {
        known = scene.Run(line);
    }
    catch (Exception e)
    {
        Console.WriteLine("error: " + e.GetBaseException().Message);
    }
    Console.WriteLine(known ? scene.Describe() : Scene.Usage);
}
