/*
 * Drives a built scene through command strings (key and button presses, mouse moves, scrolls, menu
 * clicks and waits) and then checks the camera, menu, cursor, rebinding and interaction state
 * through public fields. Most tests start from Play.Spawn, which makes the player local and runs
 * one wait first. Presses stay held until released, and the input stub raises started only on the
 * first press of a held control. A second press with no release in between therefore raises
 * performed alone, which is why a repeated key is released before it is pressed again.
 */
using Mirror;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

public class JobTests
{
    [Fact]
    public void SpawningTheLocalPlayerWakesItsScriptsLiftsItAndLocksTheCursor()
    {
        Scene scene = Scene.Build();
        NetworkServer.AddPlayerForConnection(scene.player);

        Assert.Equal(21, scene.player.transform.position.y, 3);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.False(Cursor.visible);
        Assert.Equal(60, scene.thirdPerson.fov);
        Assert.Equal(60, scene.firstPerson.fov);
        Assert.Equal(0, scene.playerInteract.interactionInfoTitleOutline.thickness);
        scene.Run("press /Keyboard/escape");
        Assert.True(scene.menuController.menu.activeSelf);
    }

    [Fact]
    public void EscapeOpensThePausedMenuAndEscapeAgainClosesIt()
    {
        Scene scene = Play.Spawn();
        MenuController menu = scene.menuController;

        // After 60 waits the menu has slid to x -600 and the title to 0, and the cursor is free.
        scene.Run("press /Keyboard/escape", "wait 60");
        Assert.True(menu.menu.activeSelf);
        Assert.True(menu.title.gameObject.activeSelf);
        Assert.Equal(-600, menu.menuMove.localPosition.x, 0);
        Assert.Equal(0, menu.title.localPosition.x, 0);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.True(Cursor.visible);
        // While the menu is open, mouse 900 turns nothing and a left click collects nothing. Once
        // the menu is closed, the same move turns 45 degrees, which is 0.05 degrees per unit.
        scene.Run("mouse 900 0");
        Assert.Equal(0, Play.Yaw(scene), 2);
        scene.Run("press /Mouse/leftButton", "wait 2");
        Assert.Null(scene.playerInteract.currentCollectable);

        scene.Run("release /Keyboard/escape", "press /Keyboard/escape", "wait 80");
        Assert.False(menu.menu.activeSelf);
        Assert.False(menu.title.gameObject.activeSelf);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        scene.Run("mouse 900 0");
        Assert.Equal(45, Play.Yaw(scene), 2);
    }

    [Fact]
    public void MenuButtonsSlideTheMenuALevelAndTheOptionsToATab()
    {
        Scene scene = Play.Spawn();
        MenuController menu = scene.menuController;

        // One IncreaseSubMenu step moves menuMove from -600 to -1200, and options tab 2 puts
        // optionsSubMenus at y 800, once 80 waits have let both slide.
        scene.Run("press /Keyboard/escape", "click IncreaseSubMenu", "click SetOptionsSubMenu 2", "wait 80");
        Assert.Equal(-1200, menu.menuMove.localPosition.x, 0);
        Assert.Equal(800, menu.optionsSubMenus.localPosition.y, 0);

        // Escape on a deeper level steps back one level, from -1200 to -600, and leaves the menu
        // open instead of closing it.
        scene.Run("release /Keyboard/escape", "press /Keyboard/escape", "wait 80");
        Assert.Equal(-600, menu.menuMove.localPosition.x, 0);
        Assert.True(menu.menu.activeSelf);

        // DecreaseSubMenu from the first level closes the menu and locks the cursor again.
        scene.Run("click DecreaseSubMenu", "wait 80");
        Assert.False(menu.menu.activeSelf);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
    }

    [Fact]
    public void SlidersSetHowFarTheMouseTurnsAndTheWheelZooms()
    {
        Scene scene = Play.Spawn();

        // At look sensitivity 20, mouse 300 gives 30 degrees, which is 0.1 degrees per unit, twice
        // the default 0.05 (45 degrees for 900).
        scene.Run("click SetLookSensitivity 20", "mouse 300 0");
        Assert.Equal(30, Play.Yaw(scene), 2);

        // At zoom sensitivity 3, one scroll step takes the distance from 6 to 9. At the default,
        // two steps take it to 10, so each step adds the sensitivity or 2.
        scene.Run("click SetZoomSensitivity 3", "scroll 1", "wait 150");
        Assert.Equal(9, scene.thirdPerson.distance, 2);
    }

    [Fact]
    public void SwitchingViewsLetsOnlyTheEnabledLookMoveTheCamera()
    {
        Scene scene = Play.Spawn();

        // In first person the third-person look is disabled and the camera sits within 0.05 of the
        // player.
        scene.Run("click SwitchToFirstPerson", "wait 150");
        Assert.False(scene.thirdPerson.enabled);
        Assert.True(scene.firstPerson.enabled);
        Vector3 player = scene.player.transform.position;
        Assert.True(Vector3.Distance(scene.camera.transform.position, player) < 0.05f);

        scene.Run("click SwitchToThirdPerson", "wait 150");
        // Back in third person, the camera is 6 from a point 0.5 above the player, the same
        // distance the middle button resets to.
        Assert.Equal(6, Vector3.Distance(scene.camera.transform.position, player + new Vector3(0, 0.5f, 0)), 1);
    }

    [Fact]
    public void ARebindButtonTakesTheNextKeyWithInputOffWhileWaiting()
    {
        Scene scene = Play.Spawn();
        InputManager input = scene.player.GetComponent<InputManager>();
        RebindButton jump = scene.rebindButtons[(int)RebindButton.InputBindings.Jump];
        // The menu is opened first, and the jump button starts out labelled Space.
        scene.Run("press /Keyboard/escape");
        Assert.Equal("Space", jump.keybindText.text);

        scene.Run("rebind Jump");
        // While the rebinding waits, the mouse move reaches no action and MouseDelta stays 0.
        // Pressing j ends the wait, and the control name "j" becomes the label "J" on both the
        // button and the menu. The same mouse move then reads 5 again.
        InputSystem.Move("/Mouse/delta", new Vector2(5, 0));
        Assert.Equal(0, input.MouseDelta.x);
        scene.Run("press /Keyboard/j");
        Assert.Equal("J", jump.keybindText.text);
        Assert.Equal("J", scene.menuController.GetInputKeybind(RebindButton.InputBindings.Jump));
        InputSystem.Move("/Mouse/delta", new Vector2(5, 0));
        Assert.Equal(5, input.MouseDelta.x);
    }

    [Fact]
    public void TheDeathScreenClosesTheMenuAndPutsThePlayerAtItsStation()
    {
        Scene scene = Play.Spawn();
        // Mouse 1800 faces the player 90 degrees to the station, and E uses it before the menu
        // opens.
        scene.Run("mouse 1800 0", "press /Keyboard/e", "press /Keyboard/escape");

        // The death screen closes the menu, locks the cursor and moves the player to the station's
        // position.
        scene.Run("click OpenDeathScreenTEMP");
        Assert.False(scene.menuController.menu.activeSelf);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.True(scene.deathScreen.activeSelf);
        Assert.Equal(scene.station.transform.position, scene.player.transform.position);
        // The yaw of 135 is the earlier 90 plus 45 for mouse 900, so the view survives the move
        // and turning works again.
        scene.Run("mouse 900 0");
        Assert.Equal(135, Play.Yaw(scene), 1);
    }

    [Fact]
    public void QuitEndsTheProgramAndLoadSceneAsksForTheScene()
    {
        Scene scene = Play.Spawn();

        // LoadScene 2 shows up as SceneManager.requestedScene 2, and QuitToDesktop shows up as
        // Application.hasQuit.
        scene.Run("click LoadScene 2");
        Assert.Equal(2, SceneManager.requestedScene);
        scene.Run("click QuitToDesktop");
        Assert.True(Application.hasQuit);
    }

    [Fact]
    public void TheCameraOrbitsZoomsAndResetsItsDistance()
    {
        Scene scene = Play.Spawn();

        // Mouse 900 -100 gives yaw 45 and pitch 5, so vertical moves also turn 0.05 degrees per
        // unit, and a negative y tilts the camera down as Play.Pitch measures it.
        scene.Run("mouse 900 -100");
        Assert.Equal(45, Play.Yaw(scene), 2);
        Assert.Equal(5, Play.Pitch(scene), 2);

        // Two scroll steps of 2 take the distance from 6 to 10 within 150 waits, and the middle
        // button brings it back to 6.
        scene.Run("scroll 2", "wait 150");
        Assert.Equal(10, scene.thirdPerson.distance, 2);
        scene.Run("press /Mouse/middleButton", "wait 150");
        Assert.Equal(6, scene.thirdPerson.distance, 2);
    }

    [Fact]
    public void HoldingTheRightButtonMovesTheCrosshairAndAimsTheRayThroughIt()
    {
        Scene scene = Play.Spawn();

        // With the right button held, mouse 640 moves the crosshair 800 across (1.25 per unit) and
        // leaves the yaw at 0. E then reaches the station through the crosshair's ray.
        scene.Run("press /Mouse/rightButton", "mouse 640 0");
        Assert.Equal(800, scene.playerInteract.crosshair.localPosition.x, 2);
        Assert.Equal(0, Play.Yaw(scene), 2);
        scene.Run("press /Keyboard/e", "wait 2");
        Assert.Same(scene.station, scene.playerInteract.respawnStation);

        // A very large move stops the crosshair at 960, -540. Releasing the button brings it back
        // to 0 within 100 waits.
        scene.Run("mouse 100000 -100000");
        Assert.Equal(new Vector3(960, -540), scene.playerInteract.crosshair.localPosition);
        scene.Run("release /Mouse/rightButton", "wait 100");
        Assert.Equal(Vector3.zero, scene.playerInteract.crosshair.localPosition);
    }

    [Fact]
    public void TheLeftButtonCollectsAPartAndPlacesItWhereTheRayHits()
    {
        Scene scene = Play.Spawn();
        PlayerInteract interact = scene.playerInteract;

        // A full click collects the part, parents it to the player and shows its detail text. A
        // second press with no release keeps the part held.
        scene.Run("press /Mouse/leftButton", "release /Mouse/leftButton");
        Assert.Same(scene.part, interact.currentCollectable);
        Assert.Same(scene.player.transform, scene.part.transform.parent);
        Assert.True(interact.interactionDetailBKG.gameObject.activeSelf);
        Assert.Equal("Mass\nThrust", interact.interactionTextLeft.text);
        scene.Run("press /Mouse/leftButton");
        Assert.Same(scene.part, interact.currentCollectable);

        // After a release, mouse 0 -400 tilts the view 20 degrees down, and the next press places
        // the part where the ray hits, at height 20, under the floating origin.
        scene.Run("release /Mouse/leftButton", "mouse 0 -400", "press /Mouse/leftButton");
        Assert.Null(interact.currentCollectable);
        Assert.Same(FloatingWorldOrigin.origin, scene.part.transform.parent);
        Assert.Equal(20, scene.part.transform.position.y, 2);
    }

    [Fact]
    public void EInspectsAndEndsAndMakesARespawnStationThePlayers()
    {
        Scene scene = Play.Spawn();
        PlayerInteract interact = scene.playerInteract;

        // Mouse -1800 turns 90 degrees to the inspectable. E starts the inspection with one lock
        // request, and within 100 waits the camera reaches the focus point.
        scene.Run("mouse -1800 0", "press /Keyboard/e", "wait 100");
        Assert.Same(scene.inspectable, interact.currentInspectable);
        Assert.Equal(1, interact.InteractionLockRequests);
        Assert.True(Vector3.Distance(scene.inspectable.focusPoint.position, scene.camera.transform.position) < 0.01f);

        // A second E ends the inspection, returns the count to 0, hands the camera back to the
        // floating origin and leaves it 4 to 6.1 from the player.
        scene.Run("release /Keyboard/e", "press /Keyboard/e", "wait 200");
        Assert.Null(interact.currentInspectable);
        Assert.Equal(0, interact.InteractionLockRequests);
        Assert.Same(FloatingWorldOrigin.origin, scene.camera.transform.parent);
        Assert.InRange(Vector3.Distance(scene.player.transform.position, scene.camera.transform.position), 4, 6.1f);

        // Mouse 3600 turns 180 degrees, from -90 to 90, to face the station, which E then makes
        // the player's respawn station.
        scene.Run("release /Keyboard/e", "mouse 3600 0", "press /Keyboard/e", "wait 2");
        Assert.Same(scene.station, interact.respawnStation);
    }

    [Fact]
    public void HoveringAPartShowsItsInfoAndOutlineUntilLookingAway()
    {
        Scene scene = Play.Spawn();
        PlayerInteract interact = scene.playerInteract;
        Renderer renderer = scene.part.renderers[0];

        // After 5 waits the hovered part shows its title and details, and its one renderer gains
        // two outline materials after its own.
        scene.Run("wait 5");
        Assert.True(interact.interactionTitleBKG.gameObject.activeSelf);
        Assert.True(interact.interactionDetailBKG.gameObject.activeSelf);
        Assert.Equal("Brass Propeller", interact.interactionTitleText.text);
        Assert.Equal("120 kg\n800 N", interact.interactionTextRight.text);
        Assert.Equal(new[] { "Brass", "Outline Mask", "Outline Fill" }, System.Array.ConvertAll(renderer.materials, material => material.name));

        // Turning 90 degrees away hides both panels within 60 waits and leaves only the part's own
        // material.
        scene.Run("mouse 1800 0", "wait 60");
        Assert.False(interact.interactionTitleBKG.gameObject.activeSelf);
        Assert.False(interact.interactionDetailBKG.gameObject.activeSelf);
        Assert.Single(renderer.materials);
    }
}
