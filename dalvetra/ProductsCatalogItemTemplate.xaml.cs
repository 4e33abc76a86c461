/*
 * Code-behind for a ContentView whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace dalvetra
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ProductsCatalogItemTemplate : ContentView
	{
		public ProductsCatalogItemTemplate ()
		{
			// Builds the XAML-declared content into this view.
			InitializeComponent ();
		}
	}
}
