/*
 * A dialog for picking one query from a list by typing part of its name. The list's default view
 * is filtered by the keyword box, and each key release in that box refreshes the filter, while Up
 * and Down move focus into the list. Other keys in the list send focus back to the box. The caller
 * reads SelectedQuery after the window closes; OK, Enter via double-click, or Cancel set it first.
 */
using DataModels.Models.Reporting;

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace UIComponents.Components
{
    /// <summary>
    /// Interaction logic for QueryFinder.xaml
    /// </summary>
    public partial class QueryFinder : Window
    {
        IEnumerable<Query> queries;

        public QueryFinder(IEnumerable<Query> queries)
        {
            this.InitializeComponent();

            this.queries = queries;

            this.lstQueries.ItemsSource = queries;

            ListCollectionView view = CollectionViewSource.GetDefaultView(this.lstQueries.ItemsSource) as ListCollectionView;

            if (view != null)
            {
                // Set once here; later keyword changes only need view.Refresh to rerun it.
                view.Filter = this.FilterQueryByName;
            }

            this.txtKeyword.Focus();
        }

        /// <summary>
        /// Stays null after Cancel, after closing the window without OK, or when OK is pressed with
        /// nothing selected and more than one visible item.
        /// </summary>
        public Query SelectedQuery { get; private set; }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            //  Save the selected query
            this.SelectedQuery = this.lstQueries.SelectedItem as Query;

            // Items reflects the filtered view, so when the keyword narrows the list to one query,
            // OK takes it without a click.
            if (this.SelectedQuery == null && this.lstQueries.Items.Count == 1)
                this.SelectedQuery = this.lstQueries.Items[0] as Query;

            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            //  Do not save the selected query
            this.SelectedQuery = null;

            this.Close();
        }

        private bool FilterQueryByName(object item)
        {
            Query query = item as Query;

            if (query != null)
            {
                string keyword = this.txtKeyword.Text;

                if (string.IsNullOrWhiteSpace(keyword))
                    return true;

                // Both sides are lowercased, so keyword "sales" matches "Monthly Sales".
                string name = query.Name.ToLower();

                keyword = keyword.ToLower();

                return name.Contains(keyword);
            }
            else return false;
        }

        private void txtKeyword_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Up:
                case Key.Down:
                    {
                        this.lstQueries.Focus();
                        break;
                    }
                default:
                    {
                        ListCollectionView view = CollectionViewSource.GetDefaultView(this.lstQueries.ItemsSource) as ListCollectionView;

                        if (view != null)
                            view.Refresh();
                        break;
                    }
            }
        }

        private void lstQueries_KeyUp(object sender, KeyEventArgs e)
        {
            // Navigation keys stay in the list; any other key returns to the box, with its text
            // selected so typing replaces it.
            if (e.Key != Key.Up && e.Key != Key.Down && e.Key != Key.Tab)
            {
                this.txtKeyword.Focus();
                this.txtKeyword.SelectAll();
            }
        }

        private void lstQueries_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click acts like OK, taking the clicked item as the selection.
            this.btnOk_Click(sender, e);
        }
    }
}
