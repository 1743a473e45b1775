/// <summary>
/// Supplies a title, a left text, a right text and a line count to whatever displays them.
/// </summary>
public interface IInteractInfo
{
    string GetTitleText();
    string GetTextLeft();
    string GetTextRight();
    int GetTextLines();
}
