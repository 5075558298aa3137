/*
 * A user control that binds its cancel panel to the object from ConverterProgess.Instance() and,
 * once the user confirms, asks AnalyticsLocalDbConverterManager to cancel the file conversion.
 */
using System.Windows;
using System.Windows.Controls;
using UIComponents.HelperClasses.Analytics;

namespace Analytics.Components
{
    /// <summary>
    /// Interaction logic for ConversionProgress.xaml
    /// </summary>
    public partial class ConversionProgress : UserControl
    {
        public ConversionProgress()
        {
            InitializeComponent();
            // Set after InitializeComponent so that pnlCancelAll exists, and set on the panel
            // itself so it does not use the control's DataContext.
            pnlCancelAll.DataContext = ConverterProgess.Instance();
        }

        private void btnCancelAll_Click(object sender, RoutedEventArgs e)
        {
            // Only an OK answer cancels; choosing Cancel or closing the box leaves the conversion
            // running.
            if(MessageBox.Show("Are you sure you want to cancel the conversion? This operation is irreversible.", "Cancel File Operation", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) == MessageBoxResult.OK)
            {
                AnalyticsLocalDbConverterManager.GetInstance().CancelFileConversionOperation();
            }
        }
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            pnlCancelAll.DataContext = ConverterProgess.Instance();
        }
    }
}
