/*
 * Drives the sign-up form, which binds display name, email, password, repeat password and a terms
 * checkbox. Every change to these fields re-notifies the computed EnableSignupButton. The sign-up
 * command re-checks the required fields and the checkbox, then SignUp registers through the users
 * repository while a loading indicator shows. On success, SignUp replaces the stored credentials
 * and sets App.CurrentUser. The command then marks the app logged in, pops this page with the user
 * and resets the main page. The terms URL is read from configuration on each appearance, and the
 * login command swaps this page for the login page.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using FreshMvvm;
using dalvetra.Repository;

using dalvetra.Repository.Responses;
using Acr.UserDialogs;
using dalvetra.Helpers;
using Xamarin.Essentials;
using Microsoft.Extensions.Configuration;

namespace dalvetra
{
    public class SignUpViewModel : FreshBasePageModel
    {
		private ICommand _SignUpCommand;
		public ICommand SignUpCommand
		{
			get { return _SignUpCommand; }
			protected set
			{
				if (Equals(_SignUpCommand, value)) { return; }
				_SignUpCommand = value;
				RaisePropertyChanged("SignUpCommand");
			}

		}
		
		private ICommand _TermsCommand;
		public ICommand TermsCommand
		{
			get { return _TermsCommand; }
			protected set
			{
				if (Equals(_TermsCommand, value)) { return; }
				_TermsCommand = value;
				RaisePropertyChanged("TermsCommand");
			}

		}

		private ICommand _LoginCommand;
		public ICommand LoginCommand
		{
			get { return _LoginCommand; }
			protected set
			{
				if (Equals(_LoginCommand, value)) { return; }
				_LoginCommand = value;
				RaisePropertyChanged("LoginCommand");
			}

		}

		private IProgressDialog _progress;
        private UsersRepository userRepository;
        private IConfiguration configuration;

        public SignUpViewModel(
            UsersRepository userRepository,
            IConfiguration configuration
        )
        {
            this.userRepository = userRepository;
            this.configuration = configuration;
            LoginCommand = new Command(async (obj) =>
            {
                // Pops this page modally, with animation, before pushing login modally, so that
                // login replaces sign-up instead of stacking above it.
                await CoreMethods.PopPageModel(true, true);
                await CoreMethods.PushPageModel<LoginViewModel>(null, true, true);
                
            });
            SignUpCommand = new Command(async (obj) =>
            {
                // The command checks only presence and the terms box. Email format, password
                // strength and the repeat-password match are checked only in EnableSignupButton.
                if (DisplayName == null || DisplayName == "") {
                    App.ShowAlert("Display Name is required.");
                    
                    return;
                }
                if (Email == null || Email == "") {
                    App.ShowAlert("Email is required.");
                    
                    return;
                }

                if (Password == null || Password == "") {
                    App.ShowAlert("Password is required.");
                    
                    return;
                }

                if(!IsTermsChecked)
                {
                    App.ShowAlert("You must agree to dalvetra Terms and Conditions.");
                    return;
                }
                
                // IsLoggedIn is set only after SignUp returns true, by which time App.CurrentUser
                // holds the new user; that user is also passed back as pop data.
                var success = await SignUp();
                if(success) { 
                    App.IsLoggedIn = true;
                    await CoreMethods.PopPageModel(App.CurrentUser, true, true);
                    App.ResetMainPage();
                    
                }
                
            });
            TermsCommand = new Command(async (obj) =>
            {
                 // The parameter is cast to string and handed to Launcher.OpenAsync, so it must be
                 // a URI string.
                 await Launcher.OpenAsync((string)obj);
            });
        }

        string _Email;
        public string Email
        {
            get { return _Email; }
            set
            {
                // The comparison is ordinal, so a change in letter case alone still counts as a
                // change and notifies.
                if (string.Equals(_Email, value, StringComparison.Ordinal))
                    return;

                _Email = value;
                // EnableSignupButton is computed and has no setter, so each input setter that
                // affects it raises its notification.
                RaisePropertyChanged(nameof(EnableSignupButton));
                RaisePropertyChanged(nameof(Email));
            }
        }

        string _DisplayName;
        public string DisplayName
        {
            get { return _DisplayName; }
            set
            {
                if (string.Equals(_DisplayName, value, StringComparison.Ordinal))
                    return;

                _DisplayName = value;
                RaisePropertyChanged(nameof(EnableSignupButton));
                RaisePropertyChanged(nameof(DisplayName));
            }
        }

        string _Password;
        public string Password
        {
            get { return _Password; }
            set
            {
                if (string.Equals(_Password, value, StringComparison.Ordinal))
                    return;

                _Password = value;
                RaisePropertyChanged(nameof(EnableSignupButton));
                RaisePropertyChanged(nameof(Password));
            }
        }

        string _RepeatPassword;
        public string RepeatPassword
        {
            get { return _RepeatPassword; }
            set
            {
                if (string.Equals(_RepeatPassword, value, StringComparison.Ordinal))
                    return;

                _RepeatPassword = value;
                RaisePropertyChanged(nameof(EnableSignupButton));
                RaisePropertyChanged(nameof(RepeatPassword));
            }
        }

        string _Terms;
        public string Terms
        {
            get {
                
                return _Terms;
               
             }            
            
            
            set
            {
                if (string.Equals(_Terms, value, StringComparison.Ordinal))
                    return;

                _Terms = value;
                
                // Terms does not affect the button, so only its own change is raised.
                RaisePropertyChanged(nameof(Terms));
            }
        }

        bool _IsTermsChecked = false;
        public bool IsTermsChecked
        {
            get { return _IsTermsChecked; }
            set
            {
                if (_IsTermsChecked == value)
                    return;

                _IsTermsChecked = value;                
                RaisePropertyChanged(nameof(EnableSignupButton));
                RaisePropertyChanged(nameof(IsTermsChecked));
            }
        }

        public bool EnableSignupButton
        {
            get
            {
                // For example, with every field filled, the box checked and a valid email, a
                // Password equal to RepeatPassword that fails IsStrongEnough still gives false. An
                // empty Password fails earlier, before the strength check runs.
                return IsTermsChecked && !String.IsNullOrEmpty(Password) && !String.IsNullOrEmpty(DisplayName) &&
                    !String.IsNullOrEmpty(Email) && Helpers.EmailHelper.IsValid(Email) &&
                  Password == RepeatPassword && Helpers.PasswordHelper.IsStrongEnough(Password);
            }
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            // Re-read on every appearance; if the key is absent, Terms becomes null.
            Terms = configuration["TermsUrl"];

        }

        public async System.Threading.Tasks.Task<bool> SignUp()
        {
            var response = false;
            try
            {
                App.ShowLoading();
                // The early return still runs the finally block, so the loading indicator shown
                // above is hidden.
                if(!App.IsConnected()) {
                     App.ShowAlert("Oops. You must have an internet connection to signup.");
                     return response;
                }
                // Only the email is trimmed and lowercased, using the current culture. The same
                // normalised value is used for registration and for the stored credentials, while
                // the display name and password are sent as typed.
                string email = Email.Trim().ToLower();
                UserResponse resp = await userRepository.RegisterUserAsync(DisplayName, email, Password, IsTermsChecked);
                if(resp.Success) {
                    
                    // Any stored credentials are deleted before the new pair is saved, so the
                    // stored login is the account just registered.
                    await AccountStore.DeleteCredentialsAsync();
                    await AccountStore.SaveCredentialsAsync(email, Password);
                    
                    App.CurrentUser = resp.User;
                    response = true;
                }
                else {
                    // The repository's error message is shown and the result stays false.
                    App.ShowAlert(resp.ErrorMessage);
                }
            }
            catch (Exception ex)
            {
                // Any exception, from the connectivity check, registration or credential storage,
                // becomes an alert and a false result.
                App.ShowErrorAlert(ex.Message);
                response = false;
            }
            finally
            {
                App.HideLoading();
            }


            return response;
        }


        
    }
}
