/*
 * Checks the rules at the edges of play: counters and angles kept within bounds, a camera kept out
 * of walls and turning with the body beneath it, input that the menu or a rebinding blocks and
 * then frees, and a player that stays still until it is local. Each test except the last builds
 * its own scene.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class RuleTests
{
    [Fact]
    public void LockRequestsNeverFallBelowZero()
    {
        Scene scene = Play.Spawn();

        // With nothing locked, the death screen leaves both lock counts at 0, and mouse 900 still
        // turns 45 degrees.
        scene.Run("click OpenDeathScreenTEMP");
        Assert.Equal(0, scene.thirdPerson.RotationLockRequests);
        Assert.Equal(0, scene.playerInteract.InteractionLockRequests);
        scene.Run("mouse 900 0");
        Assert.Equal(45, Play.Yaw(scene), 2);
    }

    [Fact]
    public void PitchAndDistanceStayWithinTheirLimits()
    {
        Scene scene = Play.Spawn();

        // Scrolling far stops the distance near 20 one way and between 1.74 and 1.8 the other.
        // Huge vertical moves stop the pitch at 80 looking down and at -40 looking up.
        scene.Run("scroll 100", "wait 200");
        Assert.InRange(scene.thirdPerson.distance, 19.9f, 20.01f);
        scene.Run("scroll -100", "wait 200");
        Assert.InRange(scene.thirdPerson.distance, 1.74f, 1.8f);

        scene.Run("mouse 0 -100000");
        Assert.Equal(80, Play.Pitch(scene), 2);
        scene.Run("mouse 0 100000");
        Assert.Equal(-40, Play.Pitch(scene), 2);
    }

    [Fact]
    public void AWallBetweenPlayerAndCameraPullsTheCameraIn()
    {
        Scene scene = Play.Spawn();

        // The wall's centre is 3 behind the player at its height of 21, and the wall is 0.5 thick.
        // Its near face at 2.75 is therefore where the camera stops.
        Scene.Box("Wall", FloatingWorldOrigin.origin, new Vector3(0, 21, -3), new Vector3(4, 4, 0.5f));
        scene.Run("wait 150");
        Assert.Equal(2.75, scene.thirdPerson.distance, 2);
    }

    [Fact]
    public void TurningFollowsTheRigidbodyUnderThePlayer()
    {
        Scene scene = Play.Spawn();

        // The deck turns at 1 radian per second. The range of 56 to 58 degrees brackets 57.3, one
        // radian of turn, so the view follows the deck.
        scene.deck.angularVelocity = new Vector3(0, 1, 0);
        scene.Run("wait 50");
        Assert.InRange(Play.Yaw(scene), 56, 58);
    }

    [Fact]
    public void EDoesNotEndAnInspectionWhileTheMenuIsOpen()
    {
        Scene scene = Play.Spawn();

        // E with the menu open keeps the inspection. The count of 2 is one lock from the
        // inspection and one from the menu.
        scene.Run("mouse -1800 0", "press /Keyboard/e", "release /Keyboard/e", "press /Keyboard/escape", "press /Keyboard/e");
        Assert.Same(scene.inspectable, scene.playerInteract.currentInspectable);
        Assert.Equal(2, scene.playerInteract.InteractionLockRequests);
    }

    [Fact]
    public void ACancelledRebindingKeepsTheOldKeyAndTurnsInputBackOn()
    {
        Scene scene = Play.Spawn();
        RebindButton jump = scene.rebindButtons[(int)RebindButton.InputBindings.Jump];

        // Escape cancels the rebinding, so Space and /Keyboard/space stay bound and the menu does
        // not open. Only a fresh press after a release opens it.
        scene.Run("rebind Jump", "press /Keyboard/escape");
        Assert.Equal("Space", jump.keybindText.text);
        Assert.Equal("/Keyboard/space", scene.player.GetComponent<InputManager>().controls.Player.Jump.controls[0].path);
        Assert.False(scene.menuController.menu.activeSelf);
        scene.Run("release /Keyboard/escape", "press /Keyboard/escape");
        Assert.True(scene.menuController.menu.activeSelf);
    }

    [Fact]
    public void TheRebindSampleHandlersPrintAndLeaveOneCallbackPerAction()
    {
        Scene scene = Play.Spawn();
        TextWriter error = Console.Error;
        StringWriter log = new StringWriter();
        // Console.Error is swapped so the handlers' output can be read, and it is restored in
        // finally so later tests write to the original stream.
        Console.SetError(log);
        try
        {
            scene.Run("click RebindTest");
            scene.Run("click RebindTest1");
        }
        finally
        {
            Console.SetError(error);
        }
        Assert.Contains("0\n", log.ToString());
        Assert.Contains("\ne\n", log.ToString());

        // After both sample handlers, one escape press still frees the cursor.
        scene.Run("press /Keyboard/escape");
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
    }

    [Fact]
    public void APlayerThatIsNotLocalDoesNotLookOrInteract()
    {
        Scene scene = Scene.Build();
        Vector3 camera = scene.camera.transform.position;

        // Only onPlayerAwake runs, with no local spawn. The mouse, click and wait must leave the
        // camera in place under the player, the cursor free and nothing collected.
        scene.player.GetComponent<Player>().onPlayerAwake.Invoke();
        scene.Run("mouse 900 0", "press /Mouse/leftButton", "wait 2");
        Assert.Equal(camera, scene.camera.transform.position);
        Assert.Same(scene.player.transform, scene.camera.transform.parent);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.Null(scene.playerInteract.currentCollectable);
    }

    [Fact]
    public void KeybindLabelsAreCapitalisedAndSpacedByWord()
    {
        // "e" becomes "E", and "leftButton" is split before its capital and capitalised as "Left
        // Button".
        Assert.Equal("E", InputManager.FormatKeybindString("e"));
        Assert.Equal("Left Button", InputManager.FormatKeybindString("leftButton"));
    }
}
