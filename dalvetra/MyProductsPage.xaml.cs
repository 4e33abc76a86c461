/*
 * Code-behind that forwards list selection and search-text changes to commands on the
 * MyProductsViewModel set as BindingContext, passing the selected item's Id or the new text.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace dalvetra
{
    public partial class MyProductsPage : ContentPage
    {
        public MyProductsPage()
        {
            InitializeComponent();
            searchBar.Focus();
        }

        public void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var listView = (ListView)sender;

            var item = listView.SelectedItem;

            var viewModelItem = (ProductListViewItemViewModel)item;

            // Clearing SelectedItem below raises this handler again with a null item, and this
            // check makes that second call do nothing.
            if (item != null)
            {
                ICommand command = ((MyProductsViewModel)BindingContext).ItemSelectedCommand;

                if (command.CanExecute(viewModelItem.Id))
                {
                    // Deselecting only after a run lets the same row fire selection again.
                    command.Execute(viewModelItem.Id);

                    // Manually deselect item.
                    listView.SelectedItem = null;
                }
            }
        }

        void SearchBar_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            ICommand command = ((MyProductsViewModel)BindingContext).SearchCommand;

            // Focus is restored only when the search command accepts the text.
            if (command.CanExecute(e.NewTextValue))
            {
                command.Execute(e.NewTextValue);

                // Keep the search bar focused.
                searchBar.Focus();
            }


        }
    }
}
