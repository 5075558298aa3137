/*
 * A dialog window that shows a list of QueryError items through its DataContext, with an optional
 * title, and closes with a result of true.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using UIComponents.Models;

namespace Analytics.Components
{
    /// <summary>
    /// Interaction logic for dlgErrorList.xaml
    /// </summary>
    public partial class dlgErrorList : Window
    {
        public dlgErrorList(List<QueryError> errors)
        {
           InitializeComponent();
           this.DataContext = errors;
        }

        public dlgErrorList(List<QueryError> errors, string title)
        {
            InitializeComponent();
            this.DataContext = errors;
            this.Title = title;
        }

        private void Close_Click(Object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog and makes that call
            // return true.
            this.DialogResult = true;
        }
    }
}
