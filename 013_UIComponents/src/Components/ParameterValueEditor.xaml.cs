/*
 * Builds an editor for one report query parameter, showing a date picker when the parameter's data
 * type is exactly "System.DateTime" and a text box otherwise. The constructor picks the mode,
 * fills the chosen control from the initial value and sets the name and description labels. Value
 * then reads back from whichever control the constructor chose, so the mode stays fixed for the
 * control's lifetime.
 */
using DataModels.Models.Reporting;
using System;
using System.Windows.Controls;

namespace UIComponents.Components
{
    public partial class ParameterValueEditor : UserControl
    {
        /// <summary>
        /// Matched by exact, case-sensitive string equality against DataType.
        /// </summary>
        public const string DATE_TYPE = "System.DateTime";
        private QueryParameter _QueryParameter;
        private bool isText = false;
        private bool isDate = false;

        public ParameterValueEditor(QueryParameter queryParameter, object value)
        {
            InitializeComponent();

            _QueryParameter = queryParameter;
            if (_QueryParameter != null)
            {
                // A blank or missing type, or any type other than DATE_TYPE, falls back to text,
                // so exactly one of isText and isDate ends up true.
                if (String.IsNullOrWhiteSpace(queryParameter.DataType))
                    isText = true;
                else
                    if (queryParameter.DataType == DATE_TYPE)
                    isDate = true;
                else
                    isText = true;

                if (isText)
                {
                    txtValue.Clear();
                    if (value != null)
                        txtValue.Text = value.ToString();
                    dateValue.Visibility = System.Windows.Visibility.Collapsed;
                    txtValue.Visibility = Visibility;
                }
                if (isDate)
                {
                    // Defaults to the current time when value is null or cannot be read as a date.
                    DateTime? selectedDate = DateTime.Now;

                    if (value != null)
                    {
                        // A boxed DateTime is used directly; anything else is converted with
                        // ToString and tried through DateTime.TryParse with the current culture.
                        DateTime? dt = value as DateTime?;
                        if (dt.HasValue)
                            selectedDate = dt.Value;
                        else
                        {
                            DateTime dateValue;
                            bool canCast = DateTime.TryParse(value.ToString(), out dateValue);

                            if (canCast)
                                selectedDate = dateValue;
                        }
                    }

                    dateValue.SelectedDate = selectedDate;
                    txtValue.Visibility = System.Windows.Visibility.Collapsed;
                }

                lblName.Text = _QueryParameter.Name;
                // Hides the label for empty or whitespace descriptions rather than showing a blank
                // line.
                if (String.IsNullOrWhiteSpace(_QueryParameter.Description))
                {
                    lblDescription.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    lblDescription.Text = _QueryParameter.Description;
                }
            }
        }

        public object Value
        {
            get
            {
                // Returns a nullable DateTime in date mode, otherwise the text string; with a null
                // parameter neither flag is set, so the text box's content is returned.
                if (isDate)
                    return dateValue.SelectedDate;
                else
                return txtValue.Text;
            }
        }

        public QueryParameter QueryParameter
        {
            get { return _QueryParameter; }
        }
    }
}
