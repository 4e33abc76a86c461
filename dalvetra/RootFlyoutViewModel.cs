/*
 * Whenever the root flyout page appears while the app is logged out, it pushes the login page
 * modally, with animation, on top of it.
 */
using System;
using FreshMvvm;
using dalvetra.Repository;

namespace dalvetra
{
    public class RootFlyoutViewModel : FreshBasePageModel
    {
        public RootFlyoutViewModel()
        {
        }

        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            if (!App.IsLoggedIn)
            {
                 await CoreMethods.PushPageModel<LoginViewModel>(null, true, true);
            }
        }
    }
}
