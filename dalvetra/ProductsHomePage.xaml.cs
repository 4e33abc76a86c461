/*
 * Code-behind for a product search page that passes list taps and search-bar text to commands on
 * its ProductsHomeViewModel binding context, which must be set before these events fire.
 */
using Xamarin.Forms;
using System.Windows.Input;

using dalvetra.Helpers.Behaviors;

namespace dalvetra
{
    public partial class ProductsHomePage : ContentPage
    {
        public ProductsHomePage()
        {
            InitializeComponent();

            searchBar.Focus();
        }

        public void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var listview = (ListView)sender;
            var item = listview.SelectedItem;
            ProductListViewItemViewModel model = (ProductListViewItemViewModel)item;
            // Setting SelectedItem to null below fires this handler again with no item, and this
            // check ends that second call.
            if (item != null)
            {
                var cmd = ((ProductsHomeViewModel)BindingContext).ItemSelectedCommand;
                if (cmd.CanExecute(model.Id))
                {
                    cmd.Execute(model.Id);
                    // Clearing the selection lets the same row be tapped again.
                    listview.SelectedItem = null;
                }
            }
        }

        void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            ICommand c = ((ProductsHomeViewModel)BindingContext).SearchCommand;
            // Null text, such as a cleared bar, is sent as an empty string.
            string text = e.NewTextValue == null ? "" : e.NewTextValue;
            if (c.CanExecute(text))
            {
                c.Execute(text);
                searchBar.Focus();
            }
        }
    }
}
