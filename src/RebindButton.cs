/*
 * A menu entry for one binding: Start shows the binding's current key from MenuController, and
 * Rebind asks MenuController to remap it, writing back the key text it reports or, when that is
 * null, the current binding again.
 */
using TMPro;
using UnityEngine;

public class RebindButton : MonoBehaviour
{
    public enum InputBindings
    {
        Movement,
        Jump,
        Sprint,
        PrimaryAction,
        SecondaryAction,
        PrimaryInteract,
        SecondaryInteract,
        ScrollAction
    }

    public InputBindings binding;
    public MenuController menuController;
    public TextMeshProUGUI keybindText;

    private void Start()
    {
        keybindText.text = menuController.GetInputKeybind(binding);
    }

    public void Rebind()
    {
        menuController.RemapInput(binding, keybind => keybindText.text = keybind ?? menuController.GetInputKeybind(binding));
    }
}
