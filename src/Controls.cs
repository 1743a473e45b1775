/*
 * Declares the player's input actions in code, each with one default binding path, and routes
 * seven of them to a single callback object. The constructor subscribes the started, performed and
 * canceled phases of PrimaryAction, SecondaryAction, PrimaryInteract, ScrollAction, Look, Zoom and
 * Menu to lambdas that call the matching IPlayerActions method on whatever object SetCallbacks
 * last stored. Movement, Jump, Sprint and SecondaryInteract get no forwarding here and are only
 * enabled and disabled with the rest.
 */
using System;
using UnityEngine.InputSystem;

public class Controls
{
    /// <summary>
    /// The field named Player holds the action set; Enable and Disable walk its actions list.
    /// </summary>
    public PlayerActions Player = new PlayerActions();

    public void Enable()
    {
        foreach (InputAction action in Player.actions)
        {
            action.Enable();
        }
    }

    public void Disable()
    {
        foreach (InputAction action in Player.actions)
        {
            action.Disable();
        }
    }

    public class PlayerActions
    {
        public InputAction Movement = new InputAction("Movement", "/Keyboard/w");
        public InputAction Jump = new InputAction("Jump", "/Keyboard/space");
        public InputAction Sprint = new InputAction("Sprint", "/Keyboard/leftShift");
        public InputAction PrimaryAction = new InputAction("PrimaryAction", "/Mouse/leftButton");
        public InputAction SecondaryAction = new InputAction("SecondaryAction", "/Mouse/rightButton");
        public InputAction PrimaryInteract = new InputAction("PrimaryInteract", "/Keyboard/e");
        public InputAction SecondaryInteract = new InputAction("SecondaryInteract", "/Keyboard/q");
        public InputAction ScrollAction = new InputAction("ScrollAction", "/Mouse/middleButton");
        public InputAction Look = new InputAction("Look", "/Mouse/delta");
        public InputAction Zoom = new InputAction("Zoom", "/Mouse/scroll");
        public InputAction Menu = new InputAction("Menu", "/Keyboard/escape");

        /// <summary>
        /// Null until SetCallbacks is called; phases that arrive before then are dropped by the
        /// null-conditional calls.
        /// </summary>
        private IPlayerActions callbacks;

        /// <summary>
        /// A new array on every access, in declaration order, listing all eleven actions.
        /// </summary>
        public InputAction[] actions => new[] { Movement, Jump, Sprint, PrimaryAction, SecondaryAction, PrimaryInteract, SecondaryInteract, ScrollAction, Look, Zoom, Menu };

        public PlayerActions()
        {
            // The lambdas read callbacks when they run, not when subscribed, so a later
            // SetCallbacks redirects them without subscribing again.
            Forward(PrimaryAction, context => callbacks?.OnPrimaryAction(context));
            Forward(SecondaryAction, context => callbacks?.OnSecondaryAction(context));
            Forward(PrimaryInteract, context => callbacks?.OnPrimaryInteract(context));
            Forward(ScrollAction, context => callbacks?.OnScrollAction(context));
            Forward(Look, context => callbacks?.OnLook(context));
            Forward(Zoom, context => callbacks?.OnZoom(context));
            Forward(Menu, context => callbacks?.OnMenu(context));
        }

        public void SetCallbacks(IPlayerActions instance)
        {
            callbacks = instance;
        }

        /// <summary>
        /// All three phases go to one handler, so the receiver has to check the phase itself, as
        /// InputManager does with context.performed and context.canceled.
        /// </summary>
        private static void Forward(InputAction action, Action<InputAction.CallbackContext> callback)
        {
            action.started += callback;
            action.performed += callback;
            action.canceled += callback;
        }
    }

    public interface IPlayerActions
    {
        void OnPrimaryAction(InputAction.CallbackContext context);
        void OnSecondaryAction(InputAction.CallbackContext context);
        void OnPrimaryInteract(InputAction.CallbackContext context);
        void OnScrollAction(InputAction.CallbackContext context);
        void OnLook(InputAction.CallbackContext context);
        void OnZoom(InputAction.CallbackContext context);
        void OnMenu(InputAction.CallbackContext context);
    }
}
