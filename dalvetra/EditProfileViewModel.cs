/*
 * Backs the profile editing page: it loads the user named by the init data, copies that user's
 * fields into bindable properties, and writes them back through the users repository on save. Init
 * stores the user id, and ViewIsAppearing then fetches the User and fills DisplayName, Email, Bio
 * and Avatar, so Init must run first. Picking a photo sets Avatar for an immediate preview, keeps
 * the raw bytes in ImageData and sets NewPhotoAdded. On save those bytes become a compressed image
 * and a 100 by 100 thumbnail on the User. SaveCommand checks the required fields, then Save
 * changes the fetched User in place, sends it to UpdateUserAsync and leaves the page only when
 * that reports success.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Realms;
using MongoDB.Bson;
using Plugin.Media;
using Plugin.Media.Abstractions;
using dalvetra.Helpers;
using dalvetra.Models;
using dalvetra.Repository;
using dalvetra.Repository.Responses;
using dalvetra.Responses;
using dalvetra.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Microsoft.Extensions.Configuration;
using Microsoft.AppCenter.Analytics;

namespace dalvetra
{
    public class EditProfileViewModel : BaseViewModel
    {
        #region Properties

        #region Variables
        /// <summary>
        /// Used both to fetch the user when the page appears and to persist the edited user in
        /// Save.
        /// </summary>
        UsersRepository usersRepository;
        IConfiguration configuration;
        #endregion

        #region Commands

        ICommand _SaveCommand;
        public ICommand SaveCommand
        {
            get { return _SaveCommand; }
            protected set
            {
                if (Object.Equals(_SaveCommand, value))
                    return;

                _SaveCommand = value;
                RaisePropertyChanged("SaveCommand");
            }
        }

        ICommand _ExitCommand;
        public ICommand ExitCommand
        {
            get { return _ExitCommand; }
            protected set
            {
                if (Object.Equals(_ExitCommand, value))
                    return;

                _ExitCommand = value;
                RaisePropertyChanged("ExitCommand");
            }
        }

        ICommand _ChooseImageCommand;
        public ICommand ChooseImageCommand
        {
            get { return _ChooseImageCommand; }
            protected set
            {
                if (Object.Equals(_ChooseImageCommand, value))
                    return;

                _ChooseImageCommand = value;
                RaisePropertyChanged("ChooseImageCommand");
            }
        }

        ICommand _TakePhotoCommand;
        public ICommand TakePhotoCommand
        {
            get { return _TakePhotoCommand; }
            protected set
            {
                if (Object.Equals(_TakePhotoCommand, value))
                    return;

                _TakePhotoCommand = value;
                RaisePropertyChanged("TakePhotoCommand");
            }
        }

        ICommand _SuccessCommand;
        public ICommand SuccessCommand
        {
            get { return _SuccessCommand; }
            protected set
            {
                if (Object.Equals(_SuccessCommand, value))
                    return;

                _SuccessCommand = value;
                RaisePropertyChanged("SuccessCommand");
            }
        }
        #endregion

        #region Bindings
        /// <summary>
        /// Set only by Init from the navigation data; ViewIsAppearing uses it to look up the user.
        /// </summary>
        string _UserId;
        public string UserId
        {
            get { return _UserId; }
            private set
            {
                if (string.Equals(_UserId, value, StringComparison.Ordinal))
                    return;

                _UserId = value;
                RaisePropertyChanged("UserId");
            }
        }

        /// <summary>
        /// The stored user being edited; Save writes the form fields onto this same instance before
        /// sending it to the repository.
        /// </summary>
        User _User;
        public User User
        {
            get { return _User; }
            set
            {
                if (Object.Equals(_User, value))
                    return;

                _User = value;
                RaisePropertyChanged("User");
            }
        }

        string _Email;
        public string Email
        {
            get { return _Email; }
            set
            {
                if (string.Equals(_Email, value, StringComparison.Ordinal))
                    return;

                _Email = value;
                // EnableSaveButton is computed from Email, so its change is announced here for the
                // binding to re-read it.
                RaisePropertyChanged("EnableSaveButton");
                RaisePropertyChanged("Email");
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
                RaisePropertyChanged("EnableSaveButton");
                RaisePropertyChanged("DisplayName");
            }
        }

        string _Bio;
        public string Bio
        {
            get { return _Bio; }
            set
            {
                if (string.Equals(_Bio, value, StringComparison.Ordinal))
                    return;

                _Bio = value;
                // Bio plays no part in EnableSaveButton, so only its own change is raised.
                RaisePropertyChanged("Bio");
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
                // Password and RepeatPassword both feed the match and strength check in
                // EnableSaveButton, so each setter announces it.
                RaisePropertyChanged("EnableSaveButton");
                RaisePropertyChanged("Password");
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
                RaisePropertyChanged("EnableSaveButton");
                RaisePropertyChanged("RepeatPassword");
            }
        }

        /// <summary>
        /// Tells SetImageProperties whether to rebuild the stored images; LoadPhotoAsync sets it
        /// once a photo has been picked.
        /// </summary>
        bool _NewPhotoAdded;
        public bool NewPhotoAdded
        {
            get { return _NewPhotoAdded; }
            private set
            {
                if (_NewPhotoAdded == value)
                    return;

                _NewPhotoAdded = value;
                RaisePropertyChanged("NewPhotoAdded");
            }
        }

        ImageSource _Avatar;
        public ImageSource Avatar
        {
            get { return _Avatar; }
            set
            {
                if (Equals(_Avatar, value)) return;
                _Avatar = value;
                RaisePropertyChanged("Avatar");
            }
        }

        /// <summary>
        /// Raw bytes of the picked photo, filled by LoadPhotoAsync and compressed in
        /// SetImageProperties.
        /// </summary>
        byte[] _ImageData;
        public byte[] ImageData
        {
            get { return _ImageData; }
            set
            {
                if (Equals(ImageData, value)) return;
                _ImageData = value;
                RaisePropertyChanged("ImageData");
            }
        }

        #endregion

        /// <summary>
        /// Computed on every read, with no backing field. A display name and a valid email are
        /// always required, and a password is checked only when one was typed. Example: DisplayName
        /// "Ann", a valid Email and an empty Password gives true. Typing Password "abc" with
        /// RepeatPassword "abd" gives false because they differ, and matching values still need
        /// PasswordHelper.IsStrongEnough to pass.
        /// </summary>
        public bool EnableSaveButton
        {
            get
            {
                bool returnValue = !string.IsNullOrEmpty(DisplayName) && !string.IsNullOrEmpty(Email) && EmailHelper.IsValid(Email);

                if (!string.IsNullOrEmpty(Password))
                {
                    returnValue = returnValue && (Password == RepeatPassword && PasswordHelper.IsStrongEnough(Password));
                }

                return returnValue;
            }
        }
        #endregion

        #region Constructors

        public EditProfileViewModel(UsersRepository userRepository, IConfiguration configuration)
        {
            this.usersRepository = userRepository;
            this.configuration = configuration;

            // Rejects an empty display name or email with an alert before saving; the email format
            // and the password rules are checked only by EnableSaveButton, not here.
            SaveCommand = new Command(async obj =>
            {
                if (DisplayName == null || DisplayName == "")
                {
                    App.ShowAlert("Display Name is required.");
                    return;
                }

                if (Email == null || Email == "")
                {
                    App.ShowAlert("Email is required.");
                    return;
                }

                else if (await Save())
                {
                    // Reached only when Save returns true; on a failed save the page stays open
                    // with the entered values.
                    await CoreMethods.PopPageModel(false, true);
                }
                return;
            });

            // Opens the photo picker; ChoosePhotoAsync catches its own exceptions, so none escape
            // this command.
            ChooseImageCommand = new Command(async obj =>
            {
                await ChoosePhotoAsync();
                return;
            });
        }

        /// <summary>
        /// Picker and load errors go to the console and to an alert; a cancelled pick changes
        /// nothing.
        /// </summary>
        protected async Task ChoosePhotoAsync()
        {
            try
            {
                // Returns null when the user cancels, which LoadPhotoAsync treats as no change.
                var photo = await MediaPicker.PickPhotoAsync();

                await LoadPhotoAsync(photo);
                Console.WriteLine($"CapturePhotoAsync COMPLETED: {photo?.FullPath}");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"CapturePhotoAsync THREW: {ex.Message}");
                App.ShowErrorAlert($"Could not load the photo - {ex.Message}");
            }
        }

        /// <summary>
        /// Shows the picked file right away by its path, and separately reads the whole file into
        /// ImageData so that Save can compress it later.
        /// </summary>
        protected async Task LoadPhotoAsync(FileResult photo)
        {
            // canceled
            if (photo == null)
            {
                return;
            }

            NewPhotoAdded = true;
            Avatar = ImageSource.FromFile(photo.FullPath);

            using (var stream = await photo.OpenReadAsync())
            {
                // The buffer is sized to the whole stream, and ReadExactlyAsync either fills it
                // completely or throws, so ImageData is only replaced with a full copy of the
                // file.
                var fileData = new byte[stream.Length];
                await stream.ReadExactlyAsync(fileData, 0, (int)stream.Length);
                ImageData = fileData;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns the repository's Success flag, or false when anything throws; the loading
        /// indicator is hidden in finally on every path.
        /// </summary>
        private async Task<bool> Save()
        {
            bool response = false;

            try
            {
                App.ShowLoading();

                // Must run before the update call, since it copies the form values and any new
                // images onto User.
                SetUserProperties();

                UserResponse userResponse = await usersRepository.UpdateUserAsync(User);
                response = userResponse.Success;

            }
            catch (Exception ex)
            {
                App.ShowErrorAlert("Error saving profile - " + ex.Message);
            }
            finally
            {
                App.HideLoading();
            }

            return response;
        }

        /// <summary>
        /// An empty Password leaves User.Password as loaded, so saving without typing a password
        /// keeps the current one.
        /// </summary>
        private void SetUserProperties()
        {
            if (!String.IsNullOrEmpty(Password))
            {
                User.Password = Password;
            }

            User.DisplayName = DisplayName;
            User.Email = Email;
            User.Bio = Bio;

            SetImageProperties();
        }

        /// <summary>
        /// Does its work only after a new photo was picked. The full image and the thumbnail are
        /// each new Image objects built with the user and the user's id string. The thumbnail is
        /// resized to 100 by 100 from the compressed bytes, not from the original file data.
        /// </summary>
        private void SetImageProperties()
        {
            if (NewPhotoAdded)
            {
                User.Image = new dalvetra.Models.Image(User, User.Id.ToString());

                // Compression and resizing come from the platform's IMediaService implementation,
                // resolved through the Xamarin.Forms DependencyService.
                IMediaService mediaService = DependencyService.Get<IMediaService>();

                var compressedImageData = mediaService.CompressImage(ImageData, 50);
                User.Image.ImageData = compressedImageData;

                var thumbnailImageData = mediaService.ResizeImage(compressedImageData, 100, 100);
                User.ThumbnailImage = new dalvetra.Models.Image(User, User.Id.ToString());
                User.ThumbnailImage.ImageData = thumbnailImageData;
            }
        }

        #endregion

        #region Lifecycle

        /// <summary>
        /// Receives the user id as navigation data, for example the UserId that ProfileViewModel's
        /// EditCommand passes. A value that is not a string makes the cast throw; that is shown as
        /// an alert and leaves UserId unset.
        /// </summary>
        public override void Init(object initData)
        {
            base.Init(initData);

            UserDialogs.Instance.ShowLoading();

            try
            {
                UserId = (string)initData;
            }
            catch (Exception ex)
            {
                App.ShowErrorAlert("Error loading page - " + ex.Message);
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Runs each time the page appears, so the form fields are reloaded from the repository and
        /// any unsaved edits in them are replaced.
        /// </summary>
        protected async override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            User = await usersRepository.GetUserByIdAsync(UserId);

            // A missing user is replaced by an empty User, so the field copies below and a later
            // save still have an object to work on.
            if (User == null)
            {
                User = new User();
                App.ShowErrorAlert("User not found");
            }

            DisplayName = User.DisplayName;
            Email = User.Email;
            Bio = User.Bio;
            
            if (User != null && User.Image != null && User.Image.ImageData != null)
            {
                // The stream factory creates a new MemoryStream over the stored bytes each time
                // the image source is read.
                Avatar = ImageSource.FromStream(() => new MemoryStream(User.Image.ImageData));
            }
        }
#endregion
    }
}
