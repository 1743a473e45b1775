/*
 * Runs a pause menu that slides in from the side, with its depth held in subMenu, and ties that
 * depth to the player's look and interaction locks and to the cursor. OnConnected must run before
 * the menu is opened or closed, because those paths use playerLook and playerInteract. While
 * active, Update eases the menu panel, the title and the options tabs toward targets worked out
 * from subMenu and optionsSubMenu, and hides the menu once it has slid back to zero. Opening adds
 * one to each lock counter and frees the cursor, and returning to depth zero removes those
 * requests and locks the cursor again. The rebind methods map an enum to an action in the
 * InputManager's controls and run an interactive rebind.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using TMPro;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem.Samples.RebindUI;
using System;

public class MenuController : MonoBehaviour
{
    InputManager inputManager;
    PlayerInteract playerInteract;
    PlayerMovement playerMovement;
    PlayerLook playerLook;

    bool active;
    public GameObject menu;
    public RectTransform menuMove;
    public RectTransform optionsSubMenus;
    public RectTransform title;
    public float titleOutPosition;
    public float titleInPosition;

    /// <summary>
    /// The horizontal target is subMenu times menuLength: with a menuLength of 800, subMenu 2 gives
    /// a target x of 1600, and subMenu 0 gives 0.
    /// </summary>
    int subMenu; //0: Not in Menu, 1: Main Menu, 2: Options Submenu, 3: Sound, 4: Audio, 5: Controls
    int optionsSubMenu; //0: Sound, 1: Audio, 2: Controls

    [Space(10)]
    public float menuLength; //pixels to the left
    public float subMenuHeight; //pixels down
    public float menuMoveSpeed;

    
    [Space(50)]
    public PlayerLook thirdPerson;
    public PlayerLook firstPerson;

    public void SwitchToFirstPerson()
    {
        thirdPerson.enabled = false;
        firstPerson.enabled = true;
    }
    public void SwitchToThirdPerson()
    {
        firstPerson.enabled = false;
        thirdPerson.enabled = true;
    }
    public void OnConnected()
    {
        playerInteract = GetComponent<PlayerInteract>();
        inputManager = GetComponent<InputManager>();
        playerLook = GetComponent<PlayerInteract>().playerLook;
        // Reaches PlayerMovement through PlayerLook, so PlayerInteract.playerLook must already be
        // set when this runs.
        playerMovement = playerLook.playerMovement;
    }

    void Update()
    {
        if(active)
        {
            Vector2 menuMovePosition = menuMove.localPosition; //Slides the Menu in and out horizontally
            // Lerp with t = menuMoveSpeed * deltaTime gives exponential easing: at speed 10 and 60
            // fps, each frame covers about a sixth of the remaining distance. The panel nears its
            // target but does not land on it exactly, which is why the close check below uses a
            // tolerance.
            menuMove.localPosition = new Vector2(Mathf.Lerp(menuMovePosition.x, subMenu * menuLength, menuMoveSpeed * Time.deltaTime), menuMovePosition.y);

            title.localPosition = new Vector2(Mathf.Lerp(title.localPosition.x, subMenu == 0 ? titleOutPosition : titleInPosition, menuMoveSpeed * Time.deltaTime), title.localPosition.y);
            optionsSubMenus.localPosition = new Vector2(optionsSubMenus.localPosition.x, Mathf.Lerp(optionsSubMenus.localPosition.y, optionsSubMenu * subMenuHeight, menuMoveSpeed * Time.deltaTime));


            // Tests the position read before this frame's lerp. Clearing active stops Update's
            // easing until MenuPressed opens the menu again.
            if (subMenu == 0 && Mathf.Abs(menuMovePosition.x) < 0.01f)
            {
                active = false;
                menu.SetActive(false);
                title.gameObject.SetActive(false);
            }

        }
    }




    public void MenuPressed() //Esc key pressed
    {
        if (subMenu == 0)
        {
            active = true;
            menu.SetActive(true);
            title.gameObject.SetActive(true);
            subMenu = 1; //Opens Menu
            // These increments pair with the decrements made when subMenu returns to 0 in
            // MenuPressed, DecreaseSubMenu or OpenDeathScreenTEMP.
            playerLook.RotationLockRequests += 1;
            playerInteract.InteractionLockRequests += 1;
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
        else
        {
            // Escape steps back one level rather than closing outright, so from depth 3 it takes
            // three presses to close.
            subMenu -= 1; //Closes Menu
            if (subMenu == 0)
            {
                playerLook.RotationLockRequests -= 1;
                playerInteract.InteractionLockRequests -= 1;
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
            }
        }
    }

    /// <summary>
    /// Goes one level deeper; the lock counters are left alone because they were taken when the
    /// menu opened.
    /// </summary>
    public void IncreaseSubMenu() //Opens Menu
    {
        subMenu += 1;
    }
    /// <summary>
    /// Mirrors MenuPressed's else branch, so the locks are released only when the depth reaches 0.
    /// </summary>
    public void DecreaseSubMenu() //Closes Menu
    {
        subMenu -= 1;
        if (subMenu == 0)
        {
            playerLook.RotationLockRequests -= 1;
            playerInteract.InteractionLockRequests -= 1;
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }
    }

    /// <summary>
    /// Snaps the panel and title to their closed positions instead of easing them. active stays
    /// true, so on the next frame Update finds subMenu 0 with x at 0 and hides the menu.
    /// </summary>
    public void OpenDeathScreenTEMP()
    {
        subMenu = 0;
        playerLook.RotationLockRequests -= 1;
        playerInteract.InteractionLockRequests -= 1;
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;

        menuMove.localPosition = new Vector2(subMenu * menuLength, menuMove.localPosition.y);
        title.localPosition = new Vector2(titleOutPosition, title.localPosition.y);

        // FindObjectOfType returns the first active PlayerDeath it finds in the loaded scenes.
        FindObjectOfType<PlayerDeath>().InitiateDeath();
    }
    public void SetOptionsSubMenu(int n) //For Tabs in Options Menu
    {
        optionsSubMenu = n;
    }
    public void SetLookSensitivity(float value)
    {
        // Scales the raw slider value: a value of 100 gives a sensitivity of 0.5.
        playerLook.lookSensitivity = value * 0.005f;
    }
    public void SetZoomSensitivity(float value)
    {
        playerLook.zoomSensitivity = value;
    }

    public void QuitToDesktop() => Application.Quit(); // Exits game
    /// <summary>
    /// Takes a build index.
    /// </summary>
    public static void LoadScene(int scene)
    {
        SceneManager.LoadScene(scene);
    }

    /// <summary>
    /// The callback gets the formatted control name on completion or null on cancel. Enum values
    /// not listed here throw.
    /// </summary>
    public void RemapInput(RebindButton.InputBindings binding, Action<string> callback)
    {
        InputAction input;

        switch (binding)
        {
            case RebindButton.InputBindings.Movement:
                input = inputManager.controls.Player.Movement;
                break;
            case RebindButton.InputBindings.Jump:
                input = inputManager.controls.Player.Jump;
                break;
            case RebindButton.InputBindings.Sprint:
                input = inputManager.controls.Player.Sprint;
                break;
            case RebindButton.InputBindings.PrimaryAction:
                input = inputManager.controls.Player.PrimaryAction;
                break;
            case RebindButton.InputBindings.SecondaryAction:
                input = inputManager.controls.Player.SecondaryAction;
                break;
            case RebindButton.InputBindings.PrimaryInteract:
                input = inputManager.controls.Player.PrimaryInteract;
                break;
            case RebindButton.InputBindings.SecondaryInteract:
                input = inputManager.controls.Player.SecondaryInteract;
                break;
            case RebindButton.InputBindings.ScrollAction:
                input = inputManager.controls.Player.ScrollAction;
                break;
            default:
                throw new Exception("No input binding selected for RemapInput.");
        }

        // Input System interactive rebinding needs the action disabled, and both the complete and
        // cancel handlers turn input back on.
        inputManager.Disable();
        // Escape cannot be bound and cancels instead; after a match, the rebind waits 0.1 s for a
        // better candidate before completing.
        input.PerformInteractiveRebinding()
            .WithControlsExcluding("/Keyboard/Escape")
            .WithCancelingThrough("/Keyboard/Escape")
            .OnMatchWaitForAnother(0.1f)
            .OnComplete(operation =>
            {
                callback.Invoke(operation.canceled ? null : InputManager.FormatKeybindString(operation.selectedControl.name));
                // The path is read before Dispose releases the operation.
                string path = operation.selectedControl.path;
                operation.Dispose();
                inputManager.Enable();

                print("REBOUND KEY TO " + path);
            })
            .OnCancel(operation =>
            {
                callback.Invoke(null);
                operation.Dispose();
                inputManager.Enable();
            })
            .Start();

    }

    /// <summary>
    /// Reports only the first resolved control, controls[0], of each action, in the same format
    /// RemapInput passes to its callback.
    /// </summary>
    public string GetInputKeybind(RebindButton.InputBindings binding)
    {
        switch (binding)
        {
            case RebindButton.InputBindings.Movement:
                return InputManager.FormatKeybindString(inputManager.controls.Player.Movement.controls[0].name);
            case RebindButton.InputBindings.Jump:
                return InputManager.FormatKeybindString(inputManager.controls.Player.Jump.controls[0].name);
            case RebindButton.InputBindings.Sprint:
                return InputManager.FormatKeybindString(inputManager.controls.Player.Sprint.controls[0].name);
            case RebindButton.InputBindings.PrimaryAction:
                return InputManager.FormatKeybindString(inputManager.controls.Player.PrimaryAction.controls[0].name);
            case RebindButton.InputBindings.SecondaryAction:
                return InputManager.FormatKeybindString(inputManager.controls.Player.SecondaryAction.controls[0].name);
            case RebindButton.InputBindings.PrimaryInteract:
                return InputManager.FormatKeybindString(inputManager.controls.Player.PrimaryInteract.controls[0].name);
            case RebindButton.InputBindings.SecondaryInteract:
                return InputManager.FormatKeybindString(inputManager.controls.Player.SecondaryInteract.controls[0].name);
            case RebindButton.InputBindings.ScrollAction:
                return InputManager.FormatKeybindString(inputManager.controls.Player.ScrollAction.controls[0].name);
            default:
                throw new Exception("No input binding selected for RemapInput.");
        }

    }

    public void RebindTest(RebindActionUI rebindActionUI, InputActionRebindingExtensions.RebindingOperation operation)
    {
        print(0);
    }

    public void RebindTest1(RebindActionUI rebindActionUI, string str1, string str2, string str3)
    {
        // Uses Unity's object truth test, then re-registers inputManager as the callback receiver
        // for the Player map and logs PrimaryInteract's current control.
        if(inputManager)
        {
            inputManager.controls.Player.SetCallbacks(inputManager);
            print(inputManager.controls.Player.PrimaryInteract.controls[0].name);
        }
    }
}
