/*
 * View state whose auto-properties raise no change events on their own; set them, then call
 * RefreshProperties so bindings reread all three. Progress starts Visible and text starts
 * Collapsed.
 */
using DataModels;
using System.Windows;

namespace UIComponents.Models
{
    public class DataSetConversionModel : ModelBase
    {
        public Visibility TextVisibility { get; set; } = Visibility.Collapsed;
        public Visibility ProgressVisibility { get; set; }
        public string Text { get; set; }

        public void RefreshProperties()
        {
            OnPropertyChanged(nameof(ProgressVisibility));
            OnPropertyChanged(nameof(TextVisibility));
            OnPropertyChanged(nameof(Text));
        }
    }
}
