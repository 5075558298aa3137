namespace UIComponents.ViewModels
{
    /// <summary>
    /// A council of the remote datasets tree; its items are sites.
    /// </summary>
    public class Council : SelectableView
    {
    }
}
