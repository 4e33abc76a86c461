/*
 * Backs the product detail page: it loads one product and its creator, copies the product's fields
 * into bindable properties, and lets the current user edit, flag, unflag or positively review the
 * product. Init receives the product id and two review permissions from the pushing page.
 * ViewIsAppearing then fetches the product and its creator and calls SetDisplayProperties, which
 * fills the properties, the Reviewers list and the review flags. The flag, unflag and review
 * commands confirm with a dialog and save the whole Product through ProductsRepository; flag and
 * unflag also close the page on success. ReverseInit and AfterDelete stop a reload once a child
 * page reports a deletion.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Windows.Input;

using Xamarin.Forms;
using Xamarin.Essentials;
using Acr.UserDialogs;
using FreshMvvm;
using UXDivers.Grial;
using dalvetra.ViewModels;
using dalvetra.Repository;

using dalvetra.Models;
using Microsoft.Extensions.Configuration;

namespace dalvetra
{
    /// <summary>
    /// Each property setter returns early when the value is unchanged, so PropertyChanged fires
    /// only on real changes. Strings are compared ordinally and reference types through
    /// object.Equals.
    /// </summary>
    public class ProductDetailViewModel : BaseViewModel
    {
        private ProductsRepository productsRepository;
        private ImagesRepository imagesRepository;
        private UsersRepository usersRepository;
        private ReviewsRepository reviewsRepository;
        /// <summary>
        /// Read only for the NumReviewsRequired setting in SetHasEnoughReviews.
        /// </summary>
        private IConfiguration configuration;
        private ICommand _edit;
        private ICommand _exit;
        private ICommand _viewProfile;
        private ICommand _sourceCommand;
        private ICommand _flag;
        private ICommand _unflag;
        private ICommand _review;
        private Product _product;
        private User _user;
        private bool _canEdit;
        private bool _canRank;
        private bool _canReview;
        private bool _canReviewFlagged;
        private string _brand;
        private string _name;
        private string _notes;
        private string _description;
        private string _source;
        private ImageSource _imageSource;
        private ImageSource _userImageSource;
        private bool _noUserProfileImage;
        private byte[] _imageData;
        private bool _isKosher;
        private bool _isUnclean;
        private bool _isVegan;
        private bool _isVegetarian;
        private string _cleanLabel;
        /// <summary>
        /// Set from Init. It is used both to fetch the product and as the data passed to the edit
        /// page.
        /// </summary>
        private string _productId;
        /// <summary>
        /// Only ReverseInit sets this, and only to true, so once set it stays set. ViewIsAppearing
        /// then returns before loading, because the product this page shows has been removed.
        /// </summary>
        private bool _afterDelete;
        /// <summary>
        /// Starts true, so ReviewIcon returns its first value until SetHasEnoughReviews has counted
        /// the reviewers.
        /// </summary>
        private bool _enoughReviews = true;
        /// <summary>
        /// Public field that mirrors Product.Reviewers for the view. As an ObservableCollection it
        /// raises change events on Add, Remove and Clear. Its Count drives EnoughReviews and its
        /// contents drive SetCanReview.
        /// </summary>
        public ObservableCollection<User> Reviewers = new ObservableCollection<User>();

        public ICommand EditCommand
        {
            get { return _edit; }
            protected set
            {
                if (object.Equals(_edit, value)) return;
                _edit = value;
                RaisePropertyChanged("EditCommand");
            }
        }

        public ICommand ExitCommand
        {
            get { return _exit; }
            protected set
            {
                if (object.Equals(_exit, value)) return;
                _exit = value;
                RaisePropertyChanged("ExitCommand");
            }
        }

        public ICommand ViewProfileCommand
        {
            get { return _viewProfile; }
            protected set
            {
                if (object.Equals(_viewProfile, value)) return;
                _viewProfile = value;
                RaisePropertyChanged("ViewProfileCommand");
            }
        }

        public ICommand SourceCommand
        {
            get { return _sourceCommand; }
            protected set
            {
                if (object.Equals(_sourceCommand, value)) return;
                _sourceCommand = value;
                RaisePropertyChanged("SourceCommand");
            }
        }

        public ICommand FlagCommand
        {
            get { return _flag; }
            protected set
            {
                if (object.Equals(_flag, value)) return;
                _flag = value;
                RaisePropertyChanged("FlagCommand");
            }
        }

        public ICommand UnFlagCommand
        {
            get { return _unflag; }
            protected set
            {
                if (object.Equals(_unflag, value)) return;
                _unflag = value;
                RaisePropertyChanged("UnFlagCommand");
            }
        }

        public ICommand ReviewCommand
        {
            get { return _review; }
            protected set
            {
                if (object.Equals(_review, value)) return;
                _review = value;
                RaisePropertyChanged("ReviewCommand");
            }
        }

        public ProductDetailViewModel(
            ProductsRepository productsRepository,
            ImagesRepository imagesRepository,
            UsersRepository usersRepository,
            ReviewsRepository reviewsRepository,
            IConfiguration configuration) : base()
        {
            this.productsRepository = productsRepository;
            this.imagesRepository = imagesRepository;
            this.usersRepository = usersRepository;
            this.reviewsRepository = reviewsRepository;
            this.configuration = configuration;

            EditCommand = new Command(async obj =>
            {
                // FreshMvvm passes ProductId to the edit page model's Init.
                await CoreMethods.PushPageModel<UpsertProductViewModel>(ProductId, animate: true);
            });

            ViewProfileCommand = new Command(async obj =>
            {
                // Opens the creator's profile. When the creator was not found, User is a new empty
                // User and its Id is what gets passed.
                await CoreMethods.PushPageModel<ProfileViewModel>(User.Id.ToString(), animate: true);
            });
            SourceCommand = new Command(async obj =>
            {
                // The command parameter must be a string URL; any other type throws
                // InvalidCastException inside the async handler.
                var url = (string)obj;
                await Launcher.OpenAsync(url);
            });

            FlagCommand = new Command(async obj =>
            {
                var confirm = await UserDialogs.Instance.ConfirmAsync(
                    message: "Are you sure you want to flag this product?", 
                    title: "Flag", 
                    okText: "Ok", 
                    cancelText: "Cancel");

                if (confirm)
                {
                    // The page closes only after a successful save; on a false result it stays
                    // open.
                    var flagged = await FlagProduct();
                    if (flagged)
                    {
                        await CoreMethods.PopPageModel(animate: true);
                    }
                }
            });

            UnFlagCommand = new Command(async obj =>
            {
                var confirm = await UserDialogs.Instance.ConfirmAsync(
                    message: "Are you sure you want to remove the flag from this product?", 
                    title: "Flag", 
                    okText: "Ok", 
                    cancelText: "Cancel");

                if (confirm)
                {
                    var unflagged = await UnFlagProduct();
                    if (unflagged)
                    {
                        await CoreMethods.PopPageModel(animate: true);
                    }
                }
            });

            ReviewCommand = new Command(async obj =>
            {
                var confirm = await UserDialogs.Instance.ConfirmAsync(
                    message: "Are you sure you want to confirm this product information?", 
                    title: "Verify Product", 
                    okText: "Ok", 
                    cancelText: "Cancel");

                if (confirm)
                {
                    // Unlike flagging, a review keeps the page open so that CanReview and
                    // EnoughReviews update in place.
                    await ReviewProduct();
                }
            });

        }

        public bool EnoughReviews
        {
            get { return _enoughReviews; }
            set
            {
                if (_enoughReviews == value) return;
                _enoughReviews = value;
                // ReviewIcon has no backing field of its own and is computed from EnoughReviews,
                // so its change is raised here.
                RaisePropertyChanged("ReviewIcon");
                RaisePropertyChanged("EnoughReviews");
            }
        }

        /// <summary>
        /// Returns one of two fixed strings, chosen only by EnoughReviews.
        /// </summary>
        public string ReviewIcon
        {
            get
            {
                if (EnoughReviews == true)
                    return "\ue93a";
                else
                    return "\ue944";
                
            }
        }

        /// <summary>
        /// Holds the repository's object, or an empty Product when none was found. Flag, unflag and
        /// review all mutate and save this same instance.
        /// </summary>
        public Product Product
        {
            get { return _product; }
            set
            {
                if (object.Equals(_product, value)) return;
                _product = value;
                RaisePropertyChanged("Product");
            }
        }

        /// <summary>
        /// The creator of the product, not the signed-in user, who is App.CurrentUser.
        /// </summary>
        public User User
        {
            get { return _user; }
            set
            {
                if (object.Equals(_user, value)) return;
                _user = value;
                RaisePropertyChanged("User");
            }
        }

        /// <summary>
        /// Set in ViewIsAppearing. CanRank is always its opposite because the two use == and != on
        /// the same Ids.
        /// </summary>
        public bool CanEdit
        {
            get { return _canEdit; }
            private set
            {
                if (_canEdit == value) return;
                _canEdit = value;
                RaisePropertyChanged("CanEdit");
            }
        }

        public bool CanRank
        {
            get { return _canRank; }
            private set
            {
                if (_canRank == value) return;
                _canRank = value;
                RaisePropertyChanged("CanRank");
            }
        }

        public bool CanReview
        {
            get { return _canReview; }
            private set
            {
                if (_canReview == value) return;
                _canReview = value;
                RaisePropertyChanged("CanReview");
            }
        }

        /// <summary>
        /// Comes only from Init and is not recomputed anywhere in this class.
        /// </summary>
        public bool CanReviewFlagged
        {
            get { return _canReviewFlagged; }
            private set
            {
                if (_canReviewFlagged == value) return;
                _canReviewFlagged = value;
                RaisePropertyChanged("CanReviewFlagged");
            }
        }

        public string Brand
        {
            get { return _brand; }
            set
            {
                if (string.Equals(_brand, value, StringComparison.Ordinal)) return;
                _brand = value;
                RaisePropertyChanged("Brand");
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if (string.Equals(_name, value, StringComparison.Ordinal)) return;
                _name = value;
                RaisePropertyChanged("Name");
            }
        }

        public string Notes
        {
            get { return _notes; }
            set
            {
                if (string.Equals(_notes, value, StringComparison.Ordinal)) return;
                _notes = value;
                RaisePropertyChanged("Notes");
            }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                if (string.Equals(_description, value, StringComparison.Ordinal)) return;
                _description = value;
                RaisePropertyChanged("Description");
            }
        }

        public string Source
        {
            get { return _source; }
            set
            {
                if (string.Equals(_source, value, StringComparison.Ordinal)) return;
                _source = value;
                RaisePropertyChanged("Source");
            }
        }

        public ImageSource Avatar
        {
            get { return _imageSource; }
            set
            {
                if (object.Equals(_imageSource, value)) return;
                _imageSource = value;
                RaisePropertyChanged("Avatar");
            }
        }

        public ImageSource UserAvatar
        {
            get { return _userImageSource; }
            set
            {
                if (object.Equals(_userImageSource, value)) return;
                _userImageSource = value;
                RaisePropertyChanged("UserAvatar");
            }
        }

        /// <summary>
        /// Set in SetDisplayProperties from whether the creator has thumbnail bytes.
        /// </summary>
        public bool NoUserProfileImage
        {
            get { return _noUserProfileImage; }
            private set
            {
                if (_noUserProfileImage == value) return;
                _noUserProfileImage = value;
                RaisePropertyChanged("NoUserProfileImage");
            }
        }

        public byte[] ImageData
        {
            get { return _imageData; }
            set
            {
                // Arrays are compared by reference here, so a new array with identical bytes still
                // raises ImageData.
                if (object.Equals(ImageData, value)) return;
                _imageData = value;
                RaisePropertyChanged("ImageData");
            }
        }

        public bool IsKosher
        {
            get { return _isKosher; }
            private set
            {
                if (_isKosher == value) return;
                _isKosher = value;
                RaisePropertyChanged("IsKosher");
            }
        }

        public bool IsUnclean
        {
            get { return _isUnclean; }
            private set
            {
                if (_isUnclean == value) return;
                _isUnclean = value;
                RaisePropertyChanged("IsUnclean");
            }
        }

        public bool IsVegan
        {
            get { return _isVegan; }
            private set
            {
                if (_isVegan == value) return;
                _isVegan = value;
                RaisePropertyChanged("IsVegan");
            }
        }

        public bool IsVegetarian
        {
            get { return _isVegetarian; }
            private set
            {
                if (_isVegetarian == value) return;
                _isVegetarian = value;
                RaisePropertyChanged("IsVegetarian");
            }
        }

        public string CleanLabel
        {
            get { return _cleanLabel; }
            private set
            {
                if (string.Equals(_cleanLabel, value, StringComparison.Ordinal)) return;
                _cleanLabel = value;
                RaisePropertyChanged("CleanLabel");
            }
        }

        public string ProductId
        {
            get { return _productId; }
            set
            {
                if (string.Equals(_productId, value, StringComparison.Ordinal)) return;
                _productId = value;
                RaisePropertyChanged("ProductId");
            }
        }

        public bool AfterDelete
        {
            get { return _afterDelete; }
            private set
            {
                if (_afterDelete == value) return;
                _afterDelete = value;
                RaisePropertyChanged("AfterDelete");
            }
        }

        public override void Init(object initData)
        {
            base.Init(initData);
            
            // initData must be a Tuple<string, bool, bool> holding the product id, the initial
            // CanReview and CanReviewFlagged. A different type throws InvalidCastException, and
            // null throws NullReferenceException.
            ProductId = ((Tuple<string, bool, bool>)initData).Item1;
            // CanReview starts from the caller's value. SetCanReview and ReviewProduct can only
            // lower it afterwards.
            CanReview = ((Tuple<string, bool, bool>)initData).Item2;
            CanReviewFlagged = ((Tuple<string, bool, bool>)initData).Item3;
        }

        public async override void ReverseInit(object returnedData)
        {
            base.ReverseInit(returnedData);
            // Any non-null data returned by a child page is taken as a deletion. AfterDelete is
            // set before the pop so that a ViewIsAppearing running in between skips the reload.
            if (returnedData != null)
            {
                AfterDelete = true;
                await CoreMethods.PopPageModel(animate: true);
            }
        }

        protected async override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            try
            {
                // After a deletion the fetch is skipped and the loading indicator is never shown,
                // although finally still calls HideLoading.
                if(AfterDelete)
                {
                    return;
                }

                App.ShowLoading();
                
                // A missing product is replaced by an empty Product so that later steps don't hit
                // null, and the alert reports it.
                Product = await productsRepository.GetProductAsync(ProductId);
                if (Product == null)
                {
                    Product = new Product();
                    App.ShowErrorAlert("Product not found");
                }

                User = await usersRepository.GetUserByIdAsync(Product?.CreatedBy.ToString());
                // These two lines run before the null-User replacement. If no creator is found,
                // User?.Id is null, so CanEdit becomes false and CanRank becomes true.
                CanEdit = User?.Id == App.CurrentUser.Id;
                CanRank = User?.Id != App.CurrentUser.Id;
                if (User == null)
                {
                    User = new User();
                    App.ShowErrorAlert("User not found");
                }

                // Populate the control.
                SetDisplayProperties();

            }
            catch (Exception ex)
            {
                // Any failure from the repositories or from SetDisplayProperties ends up here.
                // Properties that were set before the exception keep their values.
                App.ShowErrorAlert("Error retrieving profile information - " + ex.Message);
            }
            finally
            {
                App.HideLoading();
            }
        }

        /// <summary>
        /// Saves a positive review, then adds the current user to the product's reviewers and saves
        /// the product. If the product save fails, the user is taken out of both lists again, an
        /// alert is shown and CanReview is left unchanged.
        /// </summary>
        async Task ReviewProduct()
        {
            try
            {
                App.ShowLoading();
                // The review is owned by the current user and marked as a like.
                Review review = new Review(owner: App.CurrentUser);
                review.Like = true;
                var reviewsResponse = await reviewsRepository.AddReviewAsync(review);
                if (reviewsResponse.Success)
                {
                    // Both lists are updated before the save so that the saved Product includes
                    // the current user; the else branch undoes both.
                    Product.Reviewers.Add(App.CurrentUser);
                    Reviewers.Add(App.CurrentUser);
                    var productsResponse = await productsRepository.UpdateProductAsync(Product);
                    if (productsResponse.Success)
                    {
                        // CanReview drops only after both saves succeed, so a failed attempt can
                        // be retried.
                        CanReview = false;
                        // Recounts after the add. For example, with NumReviewsRequired 3 and two
                        // earlier reviewers, the count becomes 3 and EnoughReviews turns true.
                        SetHasEnoughReviews();
                    }
                    else
                    {
                        Product.Reviewers.Remove(App.CurrentUser);
                        Reviewers.Remove(App.CurrentUser);
                        App.ShowErrorAlert("Failed to verify product. Please try again later.");
                    }
                }
                else
                {
                    // If the review itself isn't saved, neither reviewer list has been touched.
                    App.ShowErrorAlert("Failed to verify product. Please try again later.");
                }
            }
            catch (Exception ex)
            {
                App.ShowErrorAlert("Failed to verify product. Please try again later. - " + ex.Message);
            }
            finally
            {
                App.HideLoading();
            }

        }


        /// <summary>
        /// Clears IsFlagged on the in-memory Product and saves the whole object, returning true
        /// only on a successful response. A failed response returns false with no alert, while an
        /// exception shows one.
        /// </summary>
        private async Task<bool> UnFlagProduct()
        {
            try
            {
                App.ShowLoading();
                Product.IsFlagged = false;
                var productsResponse = await productsRepository.UpdateProductAsync(Product);
                if (productsResponse.Success)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                App.ShowErrorAlert("Could not flagg product - " + ex.Message);
            }
            finally
            {
                App.HideLoading();
            }
            // Reached after an unsuccessful response or an exception; by then finally has already
            // hidden the loading indicator.
            return false;
        }

        /// <summary>
        /// Mirror of UnFlagProduct that sets IsFlagged to true, with the same return and alert
        /// rules.
        /// </summary>
        private async Task<bool> FlagProduct()
        {
            try
            {
                App.ShowLoading();
                Product.IsFlagged = true;
                var productsResponse = await productsRepository.UpdateProductAsync(Product);
                if (productsResponse.Success)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                App.ShowErrorAlert("Could not flagg product - " + ex.Message);
            }
            finally
            {
                App.HideLoading();
            }
            return false;
        }

        /// <summary>
        /// Can only set CanReview to false, never true, so the value from Init stands unless the
        /// user owns the product or is already a reviewer. Reviewers must be filled first, which
        /// SetDisplayProperties does before calling it.
        /// </summary>
        private void SetCanReview()
        {
            try
            {
                if (Product.OwnerId == App.CurrentUser.OwnerId)  // if the user published the product they cannot peer review it
                {
                    CanReview = false;
                }
                else
                {
                    // Make sure the user hasn't already reviewed it.
                    foreach (var reviewer in Reviewers)
                    {
                        // Matches by Id rather than by reference, so a reviewer object loaded from
                        // the repository still counts as the current user.
                        if (App.CurrentUser.Id == reviewer.Id)
                        {
                            CanReview = false;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                App.ShowErrorAlert("Could not verify reviewers - " + ex.Message);
            }
        }

        private void SetDisplayProperties()
        {
            if (Product == null)
            {
                return;
            }

            Brand = Product.Brand;
            Name = Product.Name;
            Description = Product.Description;
            IsKosher = Product.IsKosher;
            IsUnclean = Product.IsUnclean;
            IsVegan = Product.IsVegan;
            IsVegetarian = Product.IsVegetarian;
            // Only the first source is shown. With no sources, Source keeps whatever value it
            // already had.
            if (Product.Sources != null && Product.Sources.Count > 0)
            {
                Source = Product.Sources[0].Uri;
            }
            Notes = Product.Notes;

            if (Product != null &&
                Product.Image != null &&
                Product.Image.ImageData != null)
            {
                // FromStream's factory runs each time the image is loaded and makes a fresh
                // MemoryStream over the same bytes, so no stream is read twice. Without image
                // bytes, Avatar keeps its previous value.
                Avatar = ImageSource.FromStream(() => new MemoryStream(Product.Image.ImageData));
            }

            if (User != null &&
                User.ThumbnailImage != null &&
                User.ThumbnailImage.ImageData != null)
            {
                UserAvatar = ImageSource.FromStream(() => new MemoryStream(User.ThumbnailImage.ImageData));
                NoUserProfileImage = false;
            }
            else
            {
                // UserAvatar is not cleared in this branch; only the flag changes.
                NoUserProfileImage = true;
            }

            // Rebuilt from the product on each appearance, so the list matches the loaded copy
            // instead of growing.
            Reviewers.Clear();
            foreach(var reviewer in Product.Reviewers)
            {
                Reviewers.Add(reviewer);
            }

            // Both of these methods read Reviewers, so they must run after it is filled.
            SetHasEnoughReviews();
            SetCanReview();
        }

        private void SetHasEnoughReviews()
        {
            // A missing NumReviewsRequired setting converts to 0, so any count passes, and a
            // non-numeric value throws FormatException. For example, a setting of 3 with 2
            // reviewers gives false.
            int reviewsRequired = Convert.ToInt16(configuration["NumReviewsRequired"]);
            EnoughReviews = Reviewers.Count >= reviewsRequired;
        }
    }
}
