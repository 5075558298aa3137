using System.Windows.Controls;
namespace UIComponents.Components
{
    /// <summary>
    /// Interaction logic for ctrlViewErrors.xaml
    /// </summary>
    public partial class ctrlViewErrors : UserControl
    {
        /// <summary>
        /// The layout is only an empty Grid, so this control shows nothing yet.
        /// </summary>
        public ctrlViewErrors()
        {
            InitializeComponent();
        }
    }
}
