/*
 * Backs a page that creates or edits one product. It loads the product when the view appears,
 * mirrors the product's fields into bindable properties, and writes them back on save. Init
 * records the id it is given. ViewIsAppearing fetches that product or starts a new one and sets
 * IsInsert, and SetDisplayProperties copies the model values into the form. The save command
 * validates the form, then Save runs SetProductProperties and SetImageProperties before adding or
 * updating through ProductsRepository and recording a ProductVersion. Photo commands load picked
 * or captured image bytes, which are compressed and attached only at save time, and the delete
 * command asks for confirmation before removing the product.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Essentials;
using Acr.UserDialogs;
using System.IO;
using dalvetra.Models;
using dalvetra.ViewModels;
using dalvetra.Repository;
using dalvetra.Repository.Responses;
using Microsoft.Extensions.Configuration;
using System.Collections.ObjectModel;
using dalvetra.Helpers;

namespace dalvetra
{
    public class UpsertProductViewModel : BaseViewModel
    {
        #region Private Fields
        private ProductsRepository productsRepository;
        private ProductVersionsRepository productVersionsRepository;
        private IConfiguration configuration;

        private ICommand saveCommand;
        private ICommand exitCommand;
        private ICommand chooseImageCommand;
        private ICommand takePhotoCommand;
        private ICommand successCommand;
        private ICommand deleteCommand;
        private ICommand brandTextChangeCommand;

        /// <summary>
        /// Holds an empty string when Init received no id; this is the id handed to
        /// GetProductAsync.
        /// </summary>
        private string productId;
        private Product product;
        /// <summary>
        /// Set to true only when the lookup returns null, and nothing here sets it back to false.
        /// It selects add versus update in Save and the way sources are handled in
        /// SetProductProperties.
        /// </summary>
        private bool isInsert;
        private string brand;
        private string name;
        private string notes;
        private string description;
        private string source;
        /// <summary>
        /// Set by LoadPhotoAsync. SetImageProperties builds new images only when this is true, so
        /// an edit without a new photo leaves Product.Image as it was loaded.
        /// </summary>
        private bool newPhotoAdded;
        private ImageSource avatar;
        /// <summary>
        /// Raw, uncompressed bytes of the last picked or captured photo; compression happens later,
        /// in SetImageProperties.
        /// </summary>
        private byte[] imageData;
        private byte[] thumbnailImageData;
        private bool isKosher;
        private bool isUnclean;
        private bool isVegan;
        private bool isVegetarian;
        private bool showTypeAhead;
        /// <summary>
        /// Starts as an empty collection rather than null, and each type-ahead search replaces it
        /// as a whole.
        /// </summary>
        private ObservableCollection<Brand> brands = new ObservableCollection<Brand>();
        #endregion
        #region Public Properties
        /// <summary>
        /// Each command property compares by reference and raises a change only when a different
        /// instance is assigned; the constructor assigns each one once.
        /// </summary>
        public ICommand SaveCommand
        {
            get { return this.saveCommand; }
            protected set
            {
                if (object.Equals(this.saveCommand, value))
                    return;

                this.saveCommand = value;
                RaisePropertyChanged("SaveCommand");
            }
        }


        public ICommand ExitCommand
        {
            get { return this.exitCommand; }
            protected set
            {
                if (object.Equals(this.exitCommand, value))
                    return;

                this.exitCommand = value;
                RaisePropertyChanged("ExitCommand");
            }
        }

        public ICommand ChooseImageCommand
        {
            get { return this.chooseImageCommand; }
            protected set
            {
                if (object.Equals(this.chooseImageCommand, value))
                    return;

                this.chooseImageCommand = value;
                RaisePropertyChanged("ChooseImageCommand");
            }
        }

        public ICommand TakePhotoCommand
        {
            get { return this.takePhotoCommand; }
            protected set
            {
                if (object.Equals(this.takePhotoCommand, value))
                    return;

                this.takePhotoCommand = value;
                RaisePropertyChanged("TakePhotoCommand");
            }
        }

        public ICommand SuccessCommand
        {
            get { return this.successCommand; }
            protected set
            {
                if (object.Equals(this.successCommand, value))
                    return;

                this.successCommand = value;
                RaisePropertyChanged("SuccessCommand");
            }
        }

        public ICommand DeleteCommand
        {
            get { return this.deleteCommand; }
            protected set
            {
                if (object.Equals(this.deleteCommand, value))
                    return;

                this.deleteCommand = value;
                RaisePropertyChanged("DeleteCommand");
            }
        }

        public ICommand BrandTextChangeCommand
        {
            get { return this.brandTextChangeCommand; }
            protected set
            {
                if (object.Equals(this.brandTextChangeCommand, value))
                    return;

                this.brandTextChangeCommand = value;
                RaisePropertyChanged("BrandTextChangeCommand");
            }
        }

        /// <summary>
        /// Computed on every read from IsInsert, Product and the current user. Example: a product
        /// whose CreatedBy is "7" can be deleted by the user with Id 7 or by any administrator,
        /// while a product still being inserted never can.
        /// </summary>
        public bool CanDeleteProduct => !this.IsInsert && (App.CurrentUser.Role == "administrator" || this.Product?.CreatedBy == App.CurrentUser.Id.ToString());

        public string ProductId
        {
            get { return this.productId; }
            private set
            {
                if (string.Equals(this.productId, value, StringComparison.Ordinal))
                    return;

                this.productId = value;
                RaisePropertyChanged(() => ProductId);
            }
        }

        public Product Product
        {
            get { return this.product; }
            set
            {
                if (object.Equals(this.product, value))
                    return;

                this.product = value;
                // CanDeleteProduct reads Product.CreatedBy, so assigning a different Product can
                // change its value and it must be announced here.
                RaisePropertyChanged("CanDeleteProduct");
                RaisePropertyChanged(() => Product);
            }
        }

        public bool IsInsert
        {
            get { return this.isInsert; }
            private set
            {
                if (this.isInsert == value)
                    return;

                this.isInsert = value;
                // IsInsert also decides CanDeleteProduct, so that change is announced along with
                // its own.
                RaisePropertyChanged("CanDeleteProduct");
                RaisePropertyChanged(() => IsInsert);
            }
        }

        public string Brand
        {
            get { return this.brand; }
            set
            {
                if (string.Equals(this.brand, value, StringComparison.Ordinal))
                    return;

                this.brand = value;
                // Brand, Name and Source all feed EnableSaveButton, so each of their setters
                // announces it.
                RaisePropertyChanged("EnableSaveButton");
                RaisePropertyChanged(() => Brand);
            }
        }

        public string Name
        {
            get { return this.name; }
            set
            {
                if (string.Equals(this.name, value, StringComparison.Ordinal))
                    return;

                this.name = value;
                RaisePropertyChanged("EnableSaveButton");
                RaisePropertyChanged(() => Name);
            }
        }

        public string Notes
        {
            get { return this.notes; }
            set
            {
                if (string.Equals(this.notes, value, StringComparison.Ordinal))
                    return;

                this.notes = value;
                RaisePropertyChanged(() => Notes);
            }
        }

        public string Description
        {
            get { return this.description; }
            set
            {
                if (string.Equals(this.description, value, StringComparison.Ordinal))
                    return;

                this.description = value;
                RaisePropertyChanged(() => Description);
            }
        }

        public string Source
        {
            get { return this.source; }
            set
            {
                if (string.Equals(this.source, value, StringComparison.Ordinal))
                    return;

                this.source = value;
                RaisePropertyChanged("EnableSaveButton");
                RaisePropertyChanged(() => Source);
            }
        }

        public bool NewPhotoAdded
        {
            get { return this.newPhotoAdded; }
            private set
            {
                if (this.newPhotoAdded == value)
                    return;

                this.newPhotoAdded = value;
                RaisePropertyChanged(() => NewPhotoAdded);
            }
        }

        public ImageSource Avatar
        {
            get { return this.avatar; }
            set
            {
                if (object.Equals(this.avatar, value))
                    return;

                this.avatar = value;
                RaisePropertyChanged(() => Avatar);
            }
        }

        public byte[] ImageData
        {
            get { return this.imageData; }
            set
            {
                if (object.Equals(this.imageData, value))
                    return;

                this.imageData = value;
                RaisePropertyChanged(() => ImageData);
            }
        }

        public byte[] ThumbnailImageData
        {
            get { return this.thumbnailImageData; }
            set
            {
                if (object.Equals(this.thumbnailImageData, value))
                    return;

                this.thumbnailImageData = value;
                RaisePropertyChanged(() => ThumbnailImageData);
            }
        }

        public bool IsKosher
        {
            get { return this.isKosher; }
            set
            {
                if (this.isKosher == value)
                    return;

                this.isKosher = value;
                RaisePropertyChanged(() => IsKosher);
            }
        }
        public bool IsUnclean
        {
            get { return this.isUnclean; }
            set
            {
                if (this.isUnclean == value)
                    return;

                this.isUnclean = value;
                RaisePropertyChanged(() => IsUnclean);
            }
        }

        public bool IsVegan
        {
            get { return this.isVegan; }
            set
            {
                if (this.isVegan == value)
                    return;

                this.isVegan = value;
                RaisePropertyChanged(() => IsVegan);
            }
        }

        public bool IsVegetarian
        {
            get { return this.isVegetarian; }
            set
            {
                if (this.isVegetarian == value)
                    return;

                this.isVegetarian = value;
                RaisePropertyChanged(() => IsVegetarian);
            }
        }

        public bool ShowTypeAhead
        {
            get { return this.showTypeAhead; }
            set
            {
                if (this.showTypeAhead == value)
                    return;

                this.showTypeAhead = value;
                RaisePropertyChanged(() => ShowTypeAhead);
            }
        }

        public ObservableCollection<Brand> Brands
        {
            get { return this.brands; }
            protected set
            {
                if (object.Equals(this.Brands, value))
                    return;

                this.brands = value;
                RaisePropertyChanged(() => Brands);
            }
        }

        /// <summary>
        /// True only when Name, Brand and Source are all non-empty and Source passes
        /// UriHelper.CheckValidUri. The save command repeats these checks and adds a brand length
        /// limit, so running it while this is false only shows an alert.
        /// </summary>
        public bool EnableSaveButton => ((!string.IsNullOrEmpty(this.Name) && !string.IsNullOrEmpty(this.Brand) && !string.IsNullOrEmpty(this.Source) && UriHelper.CheckValidUri(this.Source)));

        #endregion
        public UpsertProductViewModel(ProductsRepository productsRepository, ProductVersionsRepository productVersionsRepository, IConfiguration configuration)
        {
            this.productsRepository = productsRepository;
            this.productVersionsRepository = productVersionsRepository;
            this.configuration = configuration;

            // Checks run in order and stop at the first failure with an alert: brand present,
            // brand at most 30 characters (a 31-character brand is rejected), name present, then
            // source present and a valid URI. The page is popped only when Save reports success,
            // and failures inside Save show their own alert.
            this.SaveCommand = new Command(async (obj) =>
            {
                if (string.IsNullOrEmpty(this.Brand))
                {
                    App.ShowAlert("Brand is required.");
                    return;
                }

                if (this.Brand.Length > 30)
                {
                    App.ShowAlert("Brand must be less than 30 characters.");
                    return;
                }

                if (string.IsNullOrEmpty(this.Name))
                {
                    App.ShowAlert("Name is required.");
                    return;
                }

                if(string.IsNullOrEmpty(this.Source) || !UriHelper.CheckValidUri(this.Source))
                {
                    App.ShowAlert("Source is required.");
                    return;
                }

                if (await this.Save())
                {
                    await CoreMethods.PopPageModel(false, true);
                }
            });

            this.ChooseImageCommand = new Command(async (obj) => await this.ChoosePhotoAsync());
            this.TakePhotoCommand = new Command(async (obj) => await this.TakePhotoAsync());
            // The command parameter is cast to string and used as the search text for brand
            // suggestions.
            this.BrandTextChangeCommand = new Command(async (obj) => await this.BrandNameTypeAhead((string)obj));

            // Deletion runs only after the user confirms, and the page is popped only when
            // DeleteProduct returns true.
            this.DeleteCommand = new Command(async (obj) =>
            {
                if(await UserDialogs.Instance.ConfirmAsync("Are you sure you want to delete this product?", "Delete", "Ok", "Cancel"))
                {
                    var deleted = await this.DeleteProduct();
                    if (deleted)
                    {
                        await CoreMethods.PopPageModel(true, false, true);
                    }
                }
            });
        }

        /// <summary>
        /// Returns true only when the repository reports Success. An unsuccessful response returns
        /// false with no alert, while an exception shows the error alert; the loading indicator is
        /// hidden in every case.
        /// </summary>
        private async Task<bool> DeleteProduct()
        {
            try
            {
                App.ShowLoading();
                var deleted = await this.productsRepository.DeleteProductAsync(this.Product);
                
                if(deleted.Success)
                {
                    return true;
                }
            }
            catch(Exception ex)
            {
                App.ShowErrorAlert($"Could not delete product - {ex.Message}");
            }
            finally
            {
                App.HideLoading();
            }

            return false;
        }

        /// <summary>
        /// Builds a fresh collection and assigns it once, so the view receives a single Brands
        /// change instead of one per item. Any exception is swallowed, which leaves the previous
        /// suggestions in place.
        /// </summary>
        private async Task BrandNameTypeAhead(string search)
        {
            try
            {
                var productResponse = await this.productsRepository.GetProductBrands(search);
                var brands = new ObservableCollection<Brand>();
                productResponse.Brands.ForEach(x => brands.Add(x));
                this.Brands = brands;
            }
            catch(Exception)
            {

            }
        }

        #region file picker
        /// <summary>
        /// A picked photo goes through LoadPhotoAsync without a copy being saved on the device. A
        /// canceled pick yields null and changes nothing.
        /// </summary>
        protected async Task ChoosePhotoAsync()
        {
            try
            {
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
        /// Follows the same path as ChoosePhotoAsync but passes true, so the captured photo is also
        /// stored through IMediaService.
        /// </summary>
        protected async Task TakePhotoAsync()
        {
            try
            {
                var photo = await MediaPicker.CapturePhotoAsync();

                await LoadPhotoAsync(photo, true);

                Console.WriteLine($"CapturePhotoAsync COMPLETED: {photo?.FullPath}");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"CapturePhotoAsync THREW: {ex.Message}");
                App.ShowErrorAlert($"Could not load the photo - {ex.Message}");
            }
        }

        /// <summary>
        /// Flags a new photo, shows it from its file path, and reads the whole file into ImageData.
        /// The buffer is sized from the stream length and filled exactly, so the array holds the
        /// complete file.
        /// </summary>
        protected async Task LoadPhotoAsync(FileResult photo, bool isNewPhoto = false)
        {
            // canceled
            if (photo == null)
                return;

            this.NewPhotoAdded = true;
            this.Avatar = ImageSource.FromFile(photo.FullPath);

            using (var stream = await photo.OpenReadAsync())
            {
                var bytes = new byte[stream.Length];
                await stream.ReadExactlyAsync(bytes, 0, (int)stream.Length);
                this.ImageData = bytes;
            }

            if (isNewPhoto)
            {
                // Only captured photos reach this step; the current local time, converted to text,
                // is passed as the second argument.
                DependencyService.Get<IMediaService>().SaveImageFromBytes(this.ImageData, DateTime.Now.ToString());
            }
        }
        #endregion


        #region upsert
        /// <summary>
        /// Returns true only when the add or update call reports Success. Exceptions show an alert
        /// and return false, and the loading indicator is hidden on every path.
        /// </summary>
        private async Task<bool> Save()
        {
            bool response = false;
            
            try
            {
                App.ShowLoading();

                // Copies the form into Product and attaches any new images before the repository
                // call, so the request carries the edited values.
                SetProductProperties();
                ProductResponse productResponse;

                // IsInsert, set when the lookup found nothing, chooses add over update.
                if (this.IsInsert)
                {
                    productResponse = await productsRepository.AddProductAsync(this.Product);
                }
                else
                {
                    productResponse = await productsRepository.UpdateProductAsync(this.Product);
                }

                // The version record is built from Product after a successful add or update above,
                // so it holds the values just saved. Its response is not checked, and only the
                // product call's Success decides the result. If this call throws, Save returns
                // false even though the product call already ran.
                if (productResponse.Success)
                {
                    var productVersion = new ProductVersion(this.Product, App.CurrentUser);

                    await this.productVersionsRepository.AddProductVersionAsync(productVersion);
                }

                response = productResponse.Success;
            }
            catch(Exception ex)
            {
                App.ShowErrorAlert($"Error saving profile - {ex.Message}");
                return response;
            }
            finally
            {
                App.HideLoading();
            }

            return response;
        }
        #endregion
        #region setters
        /// <summary>
        /// Writes the bindable fields back into the model and stamps UpdateDate with the current
        /// UTC time.
        /// </summary>
        private void SetProductProperties()
        {
            this.Product.Brand = this.Brand;
            this.Product.Name = this.Name;
            this.Product.Description = this.Description;
            this.Product.IsKosher = this.IsKosher;
            this.Product.IsUnclean = this.IsUnclean;
            this.Product.IsVegan = this.IsVegan;
            this.Product.IsVegetarian = this.IsVegetarian;
            this.Product.Notes = this.Notes;
            this.Product.UpdateDate = DateTimeOffset.UtcNow;

            // An insert drops any existing sources and adds a single Source created for the
            // current user, with its URI lowercased.
            if (this.IsInsert)
            {
                this.Product.Sources.Clear();
                var source = new Source(App.CurrentUser);
                source.Uri = this.Source.ToLower();
                this.Product.Sources.Add(source);
            }
            else
            {
                // An update expects Sources to hold at least one entry. It overwrites the first
                // entry's URI exactly as typed and clears Reviewers.
                this.Product.Sources[0].Uri = this.Source;
                this.Product.Reviewers.Clear();
            }

            this.Product.Notes = this.Notes;

            SetImageProperties();
        }

        /// <summary>
        /// Copies the model into the bindable properties. Each setter raises its own change, and
        /// Brand, Name and Source also refresh EnableSaveButton.
        /// </summary>
        private void SetDisplayProperties()
        {
            this.Brand = this.Product.Brand;
            this.Name = this.Product.Name;
            this.Description = this.Product.Description;
            this.IsKosher = this.Product.IsKosher;
            this.IsUnclean = this.Product.IsUnclean;
            this.IsVegan = this.Product.IsVegan;
            this.IsVegetarian = this.Product.IsVegetarian;

            // Source is loaded only for a product opened by id that has at least one source, and
            // only the first source is used. A new product keeps whatever Source the form already
            // holds.
            if(!string.IsNullOrEmpty(this.ProductId))
            {
                if(this.Product.Sources != null)
                {
                    if(Product.Sources.Count > 0)
                    {
                        this.Source = this.Product.Sources[0].Uri;
                    }
                }
            }

            this.Notes = this.Product.Notes;
            if (this.Product != null)
            {
                if (this.Product.Image != null)
                {
                    if(this.Product.Image.ImageData != null)
                    { 
                        // The factory opens a new MemoryStream over the stored bytes each time the
                        // image source asks for a stream.
                        this.Avatar = ImageSource.FromStream(() => new MemoryStream(this.Product.Image.ImageData));
                    }
                }
            }
        }

        /// <summary>
        /// Acts only when a photo was loaded. Both images are created for the current user and
        /// tagged with the product id as text. The picked bytes are compressed first, and the
        /// thumbnail is resized from the compressed bytes rather than the originals, with 100f
        /// passed for both size arguments.
        /// </summary>
        private void SetImageProperties()
        {
            if (this.NewPhotoAdded)
            {
                this.Product.Image = new Models.Image(App.CurrentUser, Product.Id.ToString());
                var compressedBytes = DependencyService.Get<IMediaService>().CompressImage(this.ImageData, 50);
                this.Product.Image.ImageData = compressedBytes;

                var thumbnailBytes = DependencyService.Get<IMediaService>().ResizeImage(compressedBytes, 100f, 100f);
                this.Product.ThumbnailImage = new Models.Image(App.CurrentUser, Product.Id.ToString());
                this.Product.ThumbnailImage.ImageData = thumbnailBytes;
            }
        }
        #endregion
        #region page events

        /// <summary>
        /// Only records the id. Loading the product is left to ViewIsAppearing, which reads
        /// ProductId.
        /// </summary>
        public override void Init(object initData)
        {
            base.Init(initData);
            App.ShowLoading();
            try
            {
                // A null or empty id means a new product and is stored as "", as is the true that
                // the New commands pass.
                var id = initData as string;
                this.ProductId = string.IsNullOrEmpty(id) ? "" : id;
            }
            catch(Exception ex)
            {
                App.ShowErrorAlert($"Error loading page - {ex.Message}");
            }
            finally
            {
                App.HideLoading();
            }
        }

        /// <summary>
        /// Refetches by ProductId each time it runs and refills the form through
        /// SetDisplayProperties, which overwrites values already in the form. When the repository
        /// returns null, a new Product is created for the current user and IsInsert is set, so a
        /// later Save adds instead of updating. Because this is an async void override, its errors
        /// surface only through the catch and its alert.
        /// </summary>
        protected async override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            try
            {
                App.ShowLoading();

                this.Product = await this.productsRepository.GetProductAsync(this.ProductId);

                if (this.Product == null)
                {
                    this.Product = new Product(App.CurrentUser);
                    this.IsInsert = true;
                }

                SetDisplayProperties();
            }
            catch(Exception ex)
            {
                App.ShowErrorAlert($"Could not load product - {ex.Message}");
            }
            finally
            {
                App.HideLoading();
            }

        }

        #endregion
    }
}
