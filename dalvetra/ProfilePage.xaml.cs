/*
 * Fades the rating popover in or out when the bound ProfileViewModel changes IsRatingVisible;
 * OnAppearing subscribes the handler each time the page appears.
 */
using System;
using Xamarin.Forms;

namespace dalvetra
{
    public partial class ProfilePage : ContentPage
    {
		public ProfilePage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

			var bindingContext = (this.BindingContext as ProfileViewModel);
			if (bindingContext != null)
			{
				// Removing before adding keeps a single subscription across repeated appearances,
				// so each change triggers one fade.
				bindingContext.PropertyChanged -= BindingContext_PropertyChanged;
				bindingContext.PropertyChanged += BindingContext_PropertyChanged;
			}
        }

        private async void BindingContext_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
			if (e.PropertyName != nameof(ProfileViewModel.IsRatingVisible))
				return;

            var viewModel = sender as ProfileViewModel;
			if(viewModel.IsRatingVisible)
	            {
					// The popover is made visible first so the 500 ms fade-in can be seen.
					this.ratingPopover.IsVisible = true;
					await this.ratingPopover.FadeTo(1, 500);
	            }
                else
	            {
					await this.ratingPopover.FadeTo(0, 500);
					// Hiding waits until the fade-out finishes, so the animation plays fully.
					this.ratingPopover.IsVisible = false;  
	            }
        }
    }
}
