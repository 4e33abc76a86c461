/*
 * Code-behind for a Xamarin.Forms page that forwards a list tap to the bound view model's
 * ItemSelectedCommand with the tapped product's Id, then clears the selection so the same row can
 * be tapped again.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace dalvetra
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FlaggedProductsPage : ContentPage
	{
        public FlaggedProductsPage()
		{
            InitializeComponent();
		}

        public void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = (ProductListViewItemViewModel)((ListView)sender).SelectedItem;
            // Setting SelectedItem to null below raises this event again with a null item, and
            // this check ignores that second call.
            if (item != null)
            {
                var vm = (FlaggedProductsViewModel)this.BindingContext;

                // If the command refuses the Id, the row stays selected.
                if (vm.ItemSelectedCommand.CanExecute(item.Id))
                {
                    vm.ItemSelectedCommand.Execute(item.Id);
                    ((ListView)sender).SelectedItem = null;
                }
            }
        }

    }
}
