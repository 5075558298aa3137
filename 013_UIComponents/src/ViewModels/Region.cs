namespace UIComponents.ViewModels
{
    /// <summary>
    /// A region of the remote datasets tree; its items are councils.
    /// </summary>
    public class Region : SelectableView
    {
    }
}
