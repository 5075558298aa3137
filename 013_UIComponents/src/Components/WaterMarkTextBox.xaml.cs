/*
 * A TextBox with a WaterMark string dependency property. Its change callback writes that text and
 * the box's font settings into the TextBlock inside the VisualBrush resource keyed commentHint.
 * The resource must be a VisualBrush whose Visual is a Grid with exactly one TextBlock child; any
 * other shape is left untouched.
 */
namespace UIComponents.Components
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// Interaction logic for WaterMarkTextBox.xaml
    /// </summary>
    public partial class WaterMarkTextBox : TextBox
    {
        public static DependencyProperty WaterMarkProperty;
        public string WaterMark
        {
            get { return (string)GetValue(WaterMarkProperty); }
            set
            {
                SetValue(WaterMarkProperty, value);
            }
        }

        public WaterMarkTextBox()
        {
            InitializeComponent();
        }

        static WaterMarkTextBox()
        {
            // Registered in the static constructor so the field is set before any instance reads
            // it; the metadata carries the change callback.
            WaterMarkProperty = DependencyProperty.Register("WaterMark", typeof(string), typeof(WaterMarkTextBox), new FrameworkPropertyMetadata(OnWaterMarkChanged));
        }

        private static void OnWaterMarkChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var watermarkTextBox = (WaterMarkTextBox)sender;
            // TryFindResource returns null when the key is not found, and the type test below
            // turns that into a no-op.
            object res = watermarkTextBox.TryFindResource("commentHint");

            if (res is VisualBrush)
            {
                var brush = res as VisualBrush;
                Grid grid = brush.Visual as Grid;
                if (grid != null)
                {
                    if (grid.Children.Count == 1)
                    {
                        //set textbox font properties to brush
                        var textblock = grid.Children[0] as TextBlock;
                        if (textblock != null)
                        {
                            textblock.Text = watermarkTextBox.WaterMark;
                            // Font values are copied only when WaterMark changes, so later font
                            // changes on the box do not reach the TextBlock.
                            textblock.FontSize = watermarkTextBox.FontSize;
                            textblock.FontWeight = watermarkTextBox.FontWeight;
                            textblock.FontFamily = watermarkTextBox.FontFamily;
                            textblock.FontStyle = watermarkTextBox.FontStyle;
                        }
                    }
                }
            }

        }
    }
}
