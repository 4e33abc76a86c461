/*
 * Turns a tap on a product list into a call to the bound view model's ItemSelectedCommand with the
 * tapped item's Id, then clears the list's selection.
 */
using Xamarin.Essentials;
using Xamarin.Forms;

namespace dalvetra
{
    public partial class ReviewProductsPage : ContentPage
    {
        public ReviewProductsPage()
        {
            InitializeComponent();
        }

        public void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var listview = (ListView)sender;
            var selectedObj = listview.SelectedItem;
            var selectedItem = (ProductListViewItemViewModel)selectedObj;
            var viewModel = (ReviewProductsViewModel)BindingContext;

            // Setting SelectedItem to null below raises this handler again with no selection, and
            // this check ends that second call.
            if (selectedObj != null)
            {
                var cmd = viewModel.ItemSelectedCommand;

                if (cmd.CanExecute(selectedItem.Id))
                {
                    cmd.Execute(selectedItem.Id);
                    // Clearing the selection lets the same row be tapped again; it happens only
                    // when the command accepted the Id.
                    listview.SelectedItem = null;
                }
            }
        }
    }
}
