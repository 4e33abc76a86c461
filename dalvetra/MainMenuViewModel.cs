/*
 * Rebuilds the main menu each time its page appears, giving a logged-in administrator an extra
 * Information entry. Each MenuEntry carries its name, icon glyph, modal flag and command. A
 * command receives its own entry as parameter and reads IsModal from it to decide how the next
 * page is pushed. Logout clears the app's login state, switches to the products home tab and then
 * pushes the login page. Assigning MainMenuEntries raises a change notification so that a bound
 * list redraws.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using FreshMvvm;
using dalvetra.Models;
using dalvetra.Repository;

using Xamarin.Forms;
using Microsoft.Extensions.Configuration;

namespace dalvetra
{
    public class MainMenuViewModel : FreshBasePageModel
    {
        private List<MenuEntry> _mainMenuEntries;
        private UsersRepository usersRepository;
        private IConfiguration configuration;
        public List<MenuEntry> MainMenuEntries
        {
            get { return _mainMenuEntries; }
            set
            {
                // Equals compares list references, so every new list built by LoadData counts as a
                // change and notifies.
                if (Equals(MainMenuEntries, value)) { return; }
                _mainMenuEntries = value;
                RaisePropertyChanged("MainMenuEntries");
            }
        }

        public ICommand MenuEntryCommand;

        public MainMenuViewModel(UsersRepository usersRepository, IConfiguration configuration)
        {
            this.usersRepository = usersRepository;
            this.configuration = configuration;
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            // Rebuilding on each appearance keeps the entries in step with login and role changes
            // made on other pages.
            LoadData();
        }

        private void LoadData()
        {
            
            // The full list needs all three conditions: logged in, a non-null user, and the exact
            // role string. Anything else falls through to the shorter list.
            if (App.IsLoggedIn && App.CurrentUser != null && App.CurrentUser.Role == "administrator")
            {
                

                MainMenuEntries = new List<MenuEntry>
                {
                    new MenuEntry {
                        Name = Resx.AppResources.StringMyProfile,
                        Icon = "\uea22",
                        Command = new Command(async obj =>
                        {
                            // Passes the user's id as a string as init data, with the push
                            // animated. App.CurrentUser must be set when this runs.
                            await CoreMethods.PushPageModel<ProfileViewModel>(App.CurrentUser.Id.ToString(), ((MenuEntry)obj).IsModal, true);
                        }),
                        IsModal = false
                    },
                    new MenuEntry {
                        Name = Resx.AppResources.StringLogout,
                        Icon = "\ue9d4",
                        Command = new Command(async obj =>
                        {
                            // Login state is cleared before navigating, so the pages reached next
                            // already see a logged-out app.
                            App.IsLoggedIn = false;
                            App.CurrentUser = null;
                            
                            await CoreMethods.SwitchSelectedTab<ProductsHomeViewModel>();
                            // The tab is switched first, and then login is pushed without
                            // animation, modally because this entry's IsModal is true.
                            await CoreMethods.PushPageModel<LoginViewModel>(null, ((MenuEntry)obj).IsModal, false);


                        }),
                        IsModal = true
                    },
                    new MenuEntry {
                        Name = "Information",
                        Icon = "\ue904",
                        Command = new Command(obj =>
                        {
                            var appName = configuration["RealmApplicationId"];
                            var msg = "{0}. Application Name: {1}";
                            // A configured id equal to this literal is labelled "Production". Any
                            // other value, including a missing key (null), is labelled
                            // "Development".
                            var env = (appName == "YOUR_PRODUCTION_REALM_APP_ID") ? "Production" : "Development";
                            App.ShowAlert(String.Format(msg, env, appName));
                        }),
                        IsModal = false
                    },
                };
                
            } else {
                // Non-administrators get only the profile and logout entries, built the same way
                // as in the branch above.
                MainMenuEntries = new List<MenuEntry>
                {
                    new MenuEntry {
                        Name = Resx.AppResources.StringMyProfile,
                        Icon = "\uea22",
                        Command = new Command(async obj =>
                        {
                            await CoreMethods.PushPageModel<ProfileViewModel>(App.CurrentUser.Id.ToString(), ((MenuEntry)obj).IsModal, true);
                        }),
                        IsModal = false
                    },
                    new MenuEntry {
                        Name = Resx.AppResources.StringLogout,
                        Icon = "\ue9d4",
                        Command = new Command(async obj =>
                        {
                            App.IsLoggedIn = false;
                            App.CurrentUser = null;

                            await CoreMethods.SwitchSelectedTab<ProductsHomeViewModel>();
                            await CoreMethods.PushPageModel<LoginViewModel>(null, ((MenuEntry)obj).IsModal, false);


                        }),
                        IsModal = true
                    },
                };
            }
            
        }

    }

    /// <summary>
    /// Bindable data for one menu row. Its Command is invoked with the entry itself as parameter,
    /// because the commands above cast obj to MenuEntry.
    /// </summary>
    public class MenuEntry
    {
        public string Name { get; set; }
        public string Icon { get; set; }
        public bool IsModal { get; set; }
        public ICommand Command { get; set; }
    }
}
