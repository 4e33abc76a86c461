/*
 * Shows a user's profile and lets the signed-in user rate it once. Init takes the user id, and
 * every ViewIsAppearing reloads that user and copies display name, bio, score, rating count and
 * image into bindable properties. The same load decides whether the profile is the signed-in
 * user's own (IsEdit) or one that can still be rated (CanRateUser, from the ratings repository).
 * EditCommand opens EditProfileViewModel with the same id. OpenReviewCommand shows the rating
 * panel and ExitCommand hides it; ReviewCommand sends a Rating scored with RatingSelection and, on
 * success, refreshes the score and count and turns rating off.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Microsoft.AppCenter.Analytics;
using Microsoft.Extensions.Configuration;
using MongoDB.Bson;
using dalvetra.Models;
using dalvetra.Repository;
using dalvetra.Responses;
using dalvetra.ViewModels;
using Xamarin.Forms;

namespace dalvetra
{
    public class ProfileViewModel : dalvetra.ViewModels.BaseViewModel
    {
        #region Commands

        ICommand _EditCommand;
        public ICommand EditCommand
        {
            get { return _EditCommand; }
            protected set
            {
                if (Object.Equals(_EditCommand, value))
                    return;

                _EditCommand = value;
                RaisePropertyChanged("EditCommand");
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

        ICommand _OpenReviewCommand;
        public ICommand OpenReviewCommand
        {
            get { return _OpenReviewCommand; }
            protected set
            {
                if (Object.Equals(_OpenReviewCommand, value))
                    return;

                _OpenReviewCommand = value;
                RaisePropertyChanged("OpenReviewCommand");
            }
        }

        ICommand _ReviewCommand;
        public ICommand ReviewCommand
        {
            get { return _ReviewCommand; }
            protected set
            {
                if (Object.Equals(_ReviewCommand, value))
                    return;

                _ReviewCommand = value;
                RaisePropertyChanged("ReviewCommand");
            }
        }
        #endregion

        #region Bindings

        #region rating bindings
        /// <summary>
        /// False for the user's own profile, when a rating from the current user already exists,
        /// and after a successful submission.
        /// </summary>
        bool _CanRateUser;
        public bool CanRateUser 
        {
            get { return _CanRateUser; }
            set
            {
                if (_CanRateUser == value)
                    return;

                _CanRateUser = value;
                RaisePropertyChanged("CanRateUser");
            }
        }

        /// <summary>
        /// Visibility of the rating panel; OpenReviewCommand opens it, and ExitCommand and the
        /// start of DoReview close it.
        /// </summary>
        bool _IsRatingVisible;
        public bool IsRatingVisible
        {
            get
            {
                return _IsRatingVisible;
            }
            set
            {
                if (_IsRatingVisible == value)
                    return;

                _IsRatingVisible = value;
                RaisePropertyChanged("IsRatingVisible");
            }
        }

        /// <summary>
        /// Score sent with the next rating; it starts at 0 and is not reset after a submission.
        /// </summary>
        int _RatingSelection;
        public int RatingSelection
        {
            get { return _RatingSelection; }
            set
            {
                if (_RatingSelection == value)
                    return;

                _RatingSelection = value;
                RaisePropertyChanged("RatingSelection");
            }
        }
        #endregion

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

        string _DisplayName;
        public string DisplayName
        {
            get { return _DisplayName; }
            set
            {
                if (string.Equals(_DisplayName, value, StringComparison.Ordinal))
                    return;

                _DisplayName = value;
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
                RaisePropertyChanged("Bio");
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

        object _PhotoPath;
        public object PhotoPath
        {
            get { return _PhotoPath; }
            private set
            {
                if (Equals(_PhotoPath, value)) return;
                _PhotoPath = value;
                RaisePropertyChanged("PhotoPath");
            }
        }

        string _UserId;
        public string UserId
        {
            get { return _UserId; }
            set
            {
                if (string.Equals(_UserId, value, StringComparison.Ordinal))
                    return;

                _UserId = value;
                RaisePropertyChanged("UserId");
            }
        }

        /// <summary>
        /// True when the shown profile belongs to App.CurrentUser.
        /// </summary>
        bool _IsEdit;
        public bool IsEdit
        {
            get { return _IsEdit; }
            set
            {
                if (_IsEdit == value)
                    return;

                _IsEdit = value;
                RaisePropertyChanged("IsEdit");
            }
        }

        /// <summary>
        /// Copied from User on load and again after a rating succeeds.
        /// </summary>
        double _Score;
        public double Score
        {
            get { return _Score; }
            set
            {
                if (_Score == value)
                    return;

                _Score = value;
                RaisePropertyChanged("Score");
            }
        }

        int _RatingsCount;
        public int RatingsCount
        {
            get { return _RatingsCount; }
            set
            {
                if (_RatingsCount == value)
                    return;

                _RatingsCount = value;
                RaisePropertyChanged("RatingsCount");
            }
        }
        #endregion

        #region Repository and Utility properties
        UsersRepository usersRepository;
        ImagesRepository imagesRepository;
        IConfiguration configuration;
        RatingsRepository ratingsRepository;
        #endregion

        #region  Constructors

        public ProfileViewModel(UsersRepository usersRepository, 
            ImagesRepository imagesRepository, 
            RatingsRepository ratingsRepository, 
            IConfiguration configuration)
        {

            this.usersRepository = usersRepository;
            this.imagesRepository = imagesRepository;
            this.configuration = configuration;
            this.ratingsRepository = ratingsRepository;

            // Rating stays off until ViewIsAppearing has checked ownership and existing ratings.
            IsRatingVisible = false;
            CanRateUser = false;

            EditCommand = new Command(async obj =>
            {
                // Passes UserId as init data, which EditProfileViewModel.Init casts back to a
                // string. ViewIsAppearing runs again when this page reappears, so edits saved
                // there are reloaded here.
                await CoreMethods.PushPageModel<EditProfileViewModel>(UserId);
            });

            ReviewCommand = new Command(async obj =>
            {
                await DoReview();
            });

            OpenReviewCommand = new Command(() =>
            {
                IsRatingVisible = true;
            });

            ExitCommand = new Command(() =>
            {
                IsRatingVisible = false;
            });
        }

        #endregion

        #region Lifecycle

        public override void Init(object initData)
        {
            base.Init(initData);

            // The navigation data is cast directly, so it must be a string user id.
            UserId = (string)initData;
        }

        protected async override void  ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            try
            {
                App.ShowLoading();
                // Reloaded on every appearance, so score, count and image reflect the latest
                // stored user.
                User = await usersRepository.GetUserByIdAsync(UserId);

                if (User == null)
                {
                    User = new User();
                    App.ShowErrorAlert("User not found");
                }

                // Ownership is decided by comparing ids with App.CurrentUser. For another user,
                // the existence check takes the current user's id first and the shown user's id
                // second, and CanRateUser is true only when no such rating exists.
                if (User.Id == App.CurrentUser.Id)
                {
                    IsEdit = true;
                    CanRateUser = false;
                }
                else
                {
                    IsEdit = false;
                    var ratingExists = await ratingsRepository.GetUserRatingExists(App.CurrentUser.Id.ToString(), User.Id.ToString());
                    CanRateUser = !ratingExists;
                }

                DisplayName = User.DisplayName;
                Bio = User.Bio;
                RatingsCount = User.RatingsCount;
                Score = User.Score;

                // ImageData is replaced only when the user has an image; otherwise a value from an
                // earlier load is kept. Avatar is then built from whatever ImageData holds.
                if (User.Image != null)
                {
                    ImageData = User.Image.ImageData;
                }

                if (ImageData != null)
                {
                    // The factory opens a fresh MemoryStream over the bytes each time the image is
                    // loaded.
                    Avatar = ImageSource.FromStream(() => new MemoryStream(ImageData));
                }
            } 
            catch (Exception ex)
            {
                App.ShowErrorAlert("Error retrieving profile information - " + ex.Message);
            }
            finally
            {
                App.HideLoading();
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Hides the panel before submitting, so it stays closed whether the call succeeds or
        /// fails. Score and RatingsCount are read back from the same User object that was passed to
        /// AddRatingAsync. On success CanRateUser becomes false, which blocks another rating until
        /// the next reload checks again. A failed response or a thrown exception shows an alert.
        /// </summary>
        private async Task DoReview()
        {
            try
            {
                App.ShowLoading();

                IsRatingVisible = false;

                // Built from App.CurrentUser and the shown User, scored with RatingSelection; for
                // example a selection of 4 is sent as Score 4.
                Models.Rating ratingForUser = new Models.Rating(App.CurrentUser, User);
                ratingForUser.Score = RatingSelection;

                DalveTraResponse response = await ratingsRepository.AddRatingAsync(ratingForUser, User);

                if (response.Success)
                {
                    Score = User.Score;
                    RatingsCount = User.RatingsCount;
                    CanRateUser = false;
                }
                else
                {
                    App.ShowErrorAlert("Error submitting rating. Please try again later.");
                }
            }
            catch (Exception ex)
            {
                App.ShowErrorAlert("Error submitting rating. Please try again later. - " + ex.Message);
            } 
            finally
            {
                App.HideLoading();
            }
        }
        #endregion
    }
}
