/*
 * Shows a XAML-built page that its close button dismisses by popping it off the modal navigation
 * stack.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace dalvetra
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PasswordRecoveryPage : ContentPage
	{
		public PasswordRecoveryPage()
		{
			InitializeComponent();
		}

		async void OnCloseButtonClicked(object sender, EventArgs args)
		{
			await Navigation.PopModalAsync();
		}

	}
}
