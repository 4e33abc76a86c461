/*
 * Builds the login page from its compiled XAML, adding no behaviour.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace dalvetra
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LoginPage : ContentPage
	{
		public LoginPage()
		{
			InitializeComponent();
		}
	}
}
