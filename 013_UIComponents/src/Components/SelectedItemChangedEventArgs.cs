/*
 * Event data carrying one selected item as an untyped, settable object.
 */
namespace UIComponents.Components
{
    using System;

    public class SelectedItemChangedEventArgs : EventArgs
    {
        public object Item { get; set; }
    }
}
