/// <summary>
/// Something the player can inspect, told when an inspection starts and when it ends.
/// </summary>
public interface IInspectable
{
    void BeginInteract(PlayerInteract playerInteract);
    void EndInteract(PlayerInteract playerInteract);
}
