/*
 * Drives the sign-in page: it checks connectivity and the entered credentials, signs in through
 * the users repository, and records the session in App and in AccountStore. LoginCommand calls
 * Login, which sets App.CurrentUser, refreshes its location, saves the credentials locally and
 * returns true only on a successful response. The command then marks App.IsLoggedIn, pops the page
 * with the current user and resets the main page. The other two commands only navigate, to sign-up
 * or to password recovery. When the page appears, a stored user name is filled in and
 * App.IsLoggedIn is cleared.
 */
using FreshMvvm;
using System;
using Acr.UserDialogs;
using Realms;
using dalvetra.Repository;
using System.Windows.Input;
using Xamarin.Forms;
using System.Net.Http;
using System.Threading.Tasks;
using dalvetra.Responses;
using dalvetra.Repository.Responses;
using Microsoft.Extensions.Configuration;
using Microsoft.AppCenter.Analytics;

namespace dalvetra
{
    public class LoginViewModel : FreshBasePageModel
    {
        #region commands
        ICommand _SignupCommand;
        public ICommand SignupCommand
        {
            get
            {
                return _SignupCommand;
            }
            protected set
            {
                if (Object.Equals(_SignupCommand, value))
                    return;

                _SignupCommand = value;
                RaisePropertyChanged("SignupCommand");
            }
        }

        ICommand _LoginCommand;
        public ICommand LoginCommand
        {
            get
            {
                return _LoginCommand;
            }
            protected set
            {
                if (Object.Equals(_LoginCommand, value))
                    return;

                _LoginCommand = value;
                RaisePropertyChanged("LoginCommand");
            }
        }

        ICommand _ResetCommand;
        public ICommand ResetCommand
        {
            get
            {
                return _ResetCommand;
            }
            protected set
            {
                if (Object.Equals(_ResetCommand, value))
                    return;

                _ResetCommand = value;
                RaisePropertyChanged("ResetCommand");
            }
        }
        #endregion

        UsersRepository userRepository;

        public LoginViewModel(UsersRepository userRepository)
        {

            this.userRepository = userRepository;

            // Pops this page before pushing sign-up, so the sign-up page takes its place rather
            // than stacking on top of it.
            SignupCommand = new Command(async obj =>
            {
                await CoreMethods.PopPageModel(true, true);
                await CoreMethods.PushPageModel<SignUpViewModel>(null, true);

            });

            LoginCommand = new Command(async obj =>
            {
                try
                {
                    // The connectivity check runs before the spinner is shown; the finally block
                    // still calls HideLoading on this early return.
                    if (!App.IsConnected())
                    {
                        App.ShowAlert("Oops. An internet connection is required to use this application.");
                        return;
                    }

                    App.ShowLoading();

                    // Only emptiness is checked here, and a blank field gets the same message as a
                    // rejected sign-in. Login shows its own alerts on failure, so nothing more is
                    // shown here when it returns false.
                    if (UserName != null && UserName.Length > 0 && Password != null && Password.Length > 0)
                    {
                        bool login = await Login();
                        if (login)
                        {
                            App.IsLoggedIn = true;
                            // App.CurrentUser is passed back as return data to the page model
                            // underneath, before the main page is reset.
                            await CoreMethods.PopPageModel(App.CurrentUser, true, true);

                            App.ResetMainPage();

                        }
                    }
                    else
                    {
                        App.ShowAlert("Username and/or password incorrect");
                    }
                } catch (Exception ex)
                {
                    App.ShowErrorAlert("Problems logging in - " + ex.Message);
                }
                finally
                {
                    App.HideLoading();
                }
            });

            // The push is not awaited, so the command returns before navigation finishes.
            ResetCommand = new Command(obj =>
            {
                CoreMethods.PushPageModel<PasswordRecoveryViewModel>(null, true);

            });

        }

        #region Bindings

        /// <summary>
        /// Requires the user name to be a valid email; the UserName and Password setters raise this
        /// property so the button refreshes as the user types.
        /// </summary>
        public bool EnableLoginButton
        {
            get
            {
                return !string.IsNullOrEmpty(UserName) && !string.IsNullOrEmpty(Password) && dalvetra.Helpers.EmailHelper.IsValid(UserName);
            }
        }

        public async Task<bool> Login()
        {
            bool response = false;

            var storedP = await AccountStore.GetPasswordAsync();
            var storedU = await AccountStore.GetUserNameAsync();

            try
            {
                UserResponse userResponse = await userRepository.LoginUserAsync(UserName.Trim().ToLower(), Password);

                if (userResponse.Success)
                {
                    App.CurrentUser = userResponse.User;
                    await App.GetNewLocation();
                    App.CurrentUser.Location = App.Location;

                    if (App.CurrentUser.Location != null)
                    {
                        await userRepository.UpdateUserAsync(App.CurrentUser);
                    }

                    await LogInLocalAccount();
                    response = true;
                }
                else
                {
                    App.ShowAlert("Username and/or password incorrect.");
                }
            }
            catch (Exception ex)
            {
                App.ShowErrorAlert("Login Failed - " + ex.Message);
            }

            return response;
        }

        /// <summary>
        /// Deletes any stored credentials before saving, so AccountStore holds only the latest
        /// pair, with the user name lowercased. Exceptions are swallowed and show up only as the
        /// false return.
        /// </summary>
        private async Task<bool> LogInLocalAccount()
        {
            bool response = false;

            try
            {
                await AccountStore.DeleteCredentialsAsync();
                await AccountStore.SaveCredentialsAsync(UserName.ToLower(), Password);
                response = true;
            }
            catch (Exception)
            {
            }

            return response;
        }

        string _UserName;
        public string UserName
        {
            get
            {
                return _UserName;
            }
            set
            {
                if (string.Equals(_UserName, value, StringComparison.Ordinal))
                    return;

                _UserName = value;
                RaisePropertyChanged("EnableLoginButton");

                RaisePropertyChanged("UserName");
            }
        }

        string _Password;
        public string Password
        {
            get
            {
                return _Password;
            }
            set
            {
                if (string.Equals(_Password, value, StringComparison.Ordinal))
                    return;

                _Password = value;
                RaisePropertyChanged("EnableLoginButton");

                RaisePropertyChanged("Password");
            }
        }
        #endregion

        #region lifecycle

        /// <summary>
        /// Runs on every appearance: a stored user name, if there is one, prefills UserName, and
        /// App.IsLoggedIn is set to false while the page is shown.
        /// </summary>
        protected async override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            var storedUser = await AccountStore.GetUserNameAsync();
            if (storedUser != null && storedUser != "")
            {
                UserName = storedUser;
            }

            App.IsLoggedIn = false;
        }

        #endregion
    }
}
