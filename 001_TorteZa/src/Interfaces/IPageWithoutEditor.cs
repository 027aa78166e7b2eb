namespace TorteZa.Interfaces
{
    /// <summary>
    /// Marks a page that has no editor: BaseScreenPage then shows its scroll view directly,
    /// without the grid that makes room for the keyboard.
    /// </summary>
    public interface IPageWithoutEditor
    {
    }
}
