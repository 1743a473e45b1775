/// <summary>
/// Objects that respond when a player interacts with them, given the PlayerInteract that did so.
/// </summary>
public interface IInteractable
{
    void Interact(PlayerInteract playerInteract);
}
