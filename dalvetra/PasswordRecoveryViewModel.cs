/*
 * Backs the password recovery page: it prefills the email from the stored user name and asks the
 * users repository to reset the password for the entered address. ResetCommand closes the page
 * only when ResetPassword reports success, while CancelCommand closes it unconditionally.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.AppCenter.Analytics;
using Realms;
using dalvetra.Repository;
using dalvetra.ViewModels;
using Xamarin.Forms;

namespace dalvetra
{
    public class PasswordRecoveryViewModel : BaseViewModel
    {
        private UsersRepository usersRepository;

        #region Commands

        ICommand _ResetCommand;
        public ICommand ResetCommand
        {
            get { return _ResetCommand; }
            protected set
            {
                if (Object.Equals(_ResetCommand, value))
                    return;

                _ResetCommand = value;
                RaisePropertyChanged("ResetCommand");
            }
        }

        ICommand _CancelCommand;
        public ICommand CancelCommand
        {
            get { return _CancelCommand; }
            protected set
            {
                if (Object.Equals(_CancelCommand, value))
                    return;

                _CancelCommand = value;
                RaisePropertyChanged("CancelCommand");
            }
        }
        #endregion

        string _Email;
        public string Email
        {
            get { return _Email; }
            set
            {
                if (string.Equals(_Email, value, StringComparison.Ordinal))
                    return;

                _Email = value;
                RaisePropertyChanged("Email");
            }
        }

        public PasswordRecoveryViewModel(UsersRepository usersRepository)
        {
            this.usersRepository = usersRepository;

            ResetCommand = new Command(async obj =>
            {
                bool reset = await ResetPassword();
                if (reset)
                {
                    await CoreMethods.PopPageModel(true, true);
                }
            });

            CancelCommand = new Command((obj) =>
            {
                // The pop is not awaited, so the command returns before the page is gone.
                CoreMethods.PopPageModel(true, true);
            });

        }

        protected async override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            // An empty or missing stored user name leaves Email as it is.
            string storedEmail = await AccountStore.GetUserNameAsync();
            if (!string.IsNullOrEmpty(storedEmail))
            {
                Email = storedEmail;
            }
        }

        /// <summary>
        /// Returns true whenever the repository call completes without throwing; no value from that
        /// call is inspected. An exception shows its raw message as an alert, and the loading
        /// indicator is hidden in finally on both paths.
        /// </summary>
        private async Task<bool> ResetPassword()
        {
            bool response = false;
            App.ShowLoading();

            try
            {
                await usersRepository.ResetPassword(Email);
                response = true;
            }
            catch (Exception ex)
            {
                App.ShowErrorAlert(ex.Message);
            }
            finally
            {
                App.HideLoading();
            }

            return response;
        }
    }
}
