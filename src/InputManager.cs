/*
 * Turns the callbacks of a Controls instance, created in Awake with this component as its
 * receiver, into C# events and properties for other scripts. Button actions raise their event only
 * on the performed phase; SecondaryAction also tracks whether it is held and raises a release
 * event on cancel; Look and Zoom keep the last vector read in any phase; Menu calls MenuPressed on
 * the MenuController of the same object. The actions are enabled and disabled along with the
 * component.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.InputSystem;

public class InputManager : MonoBehaviour, Controls.IPlayerActions
{
    public Controls controls;
    [HideInInspector] public Player localPlayer;

    public event Action PrimaryActionPressed;
    public event Action PrimaryInteractPressed;
    public event Action SecondaryActionPressed;
    public event Action SecondaryActionReleased;
    public event Action ScrollAction;

    public Vector2 MouseDelta { get; private set; }
    public Vector2 ScrollDelta { get; private set; }
    public bool SecondaryAction { get; private set; }

    private void Awake()
    {
        localPlayer = GetComponent<Player>();
        controls = new Controls();
        controls.Player.SetCallbacks(this);
    }

    /// <summary>
    /// Depends on Awake having created controls; Unity calls Awake before OnEnable.
    /// </summary>
    private void OnEnable()
    {
        Enable();
    }

    private void OnDisable()
    {
        Disable();
    }

    public void Enable()
    {
        controls.Enable();
    }

    public void Disable()
    {
        controls.Disable();
    }

    public void OnPrimaryAction(InputAction.CallbackContext context)
    {
        if (context.performed)
        {
            PrimaryActionPressed?.Invoke();
        }
    }

    public void OnSecondaryAction(InputAction.CallbackContext context)
    {
        if (context.performed)
        {
            SecondaryAction = true;
            SecondaryActionPressed?.Invoke();
        }
        else if (context.canceled)
        {
            SecondaryAction = false;
            SecondaryActionReleased?.Invoke();
        }
    }

    public void OnPrimaryInteract(InputAction.CallbackContext context)
    {
        if (context.performed)
        {
            PrimaryInteractPressed?.Invoke();
        }
    }

    public void OnScrollAction(InputAction.CallbackContext context)
    {
        if (context.performed)
        {
            ScrollAction?.Invoke();
        }
    }

    public void OnLook(InputAction.CallbackContext context)
    {
        MouseDelta = context.ReadValue<Vector2>();
    }

    public void OnZoom(InputAction.CallbackContext context)
    {
        ScrollDelta = context.ReadValue<Vector2>();
    }

    public void OnMenu(InputAction.CallbackContext context)
    {
        if (context.performed)
        {
            // Looked up on each press, so the object must carry a MenuController or this throws.
            GetComponent<MenuController>().MenuPressed();
        }
    }

    /// <summary>
    /// Inserts a space before every capital except at the first character, then capitalises the
    /// first: leftShift gives Left Shift, space gives Space. An empty name throws at spaced[0].
    /// </summary>
    public static string FormatKeybindString(string controlName)
    {
        string spaced = Regex.Replace(controlName, "(?<=.)([A-Z])", " $1");
        return char.ToUpper(spaced[0]) + spaced.Substring(1);
    }
}
