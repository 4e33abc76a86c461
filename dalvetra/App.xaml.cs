/*
 * Boots the app and holds app-wide state and helpers. The constructor loads the XAML and
 * resources, registers services, and only then resolves the root flyout page, so anything the
 * resolver injects is already in the FreshIOC container. InitializeServices reads an embedded JSON
 * settings file, registers the configuration, applies the Syncfusion license, creates the Realm
 * app and registers the repositories. Static properties hold shared session data (login flag,
 * current user, last location), and static helpers wrap dialogs, geolocation and connectivity
 * checks.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Acr.UserDialogs;
using FreshMvvm;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.Extensions.Configuration;
using Plugin.Media;
using dalvetra.Models;
using dalvetra.Repository;
using dalvetra.Resx;
using Syncfusion.Licensing;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace dalvetra
{
    public partial class App : Xamarin.Forms.Application
    {

        public static Realms.Sync.App RealmApp;

        public static string AppName
        {
            get { return "dalvetra"; }
        }

        public App()
        {
            InitializeComponent();
            // Every Grial checkbox takes its look from CreateCheckbox.
            Resources.Add(new Style(typeof(UXDivers.Grial.Checkbox)) { Setters = { new Setter { Property = TemplatedView.ControlTemplateProperty, Value = new ControlTemplate(CreateCheckbox) } } });
            Resources["DefaultStringResources"] = new AppResources();
            // Must run before GetMainPage, because resolving the page model pulls its dependencies
            // from the container.
            InitializeServices();
            MainPage = GetMainPage();
        }

        /// <summary>
        /// Replaces the whole root page with a freshly resolved one, discarding the current
        /// navigation.
        /// </summary>
        internal static void ResetMainPage()
        {
            Application.Current.MainPage = GetMainPage();
        }

        /// <summary>
        /// The media plugin is initialized here, before any page can use it, and App Center starts
        /// analytics and crash reporting.
        /// </summary>
        protected override void OnStart()
        {
            // Handle when your app starts
            base.OnStart();

            // Initialize cross media plugin.
            CrossMedia.Current.Initialize();

            // Initialize AppCenter
            AppCenter.Start("ios=<app-center-ios-secret>;" +
                              "android=<app-center-android-secret>;",
                      typeof(Analytics), typeof(Crashes));
        }

        private void InitializeServices()
        {
            // *** options from configuration
            var assembly = GetType().GetTypeInfo().Assembly;
            using Stream stream = assembly.GetManifestResourceStream("dalvetra.appsettings.json");

            var configurationRoot = new ConfigurationBuilder()
                                        .AddJsonStream(stream).Build();

            FreshIOC.Container.Register<IConfiguration>(configurationRoot);
            // Reads the "Syncfusion" key from the settings; a missing key yields null.
            SyncfusionLicenseProvider.RegisterLicense(configurationRoot["Syncfusion"]);

            // Stored in the static field and also registered, so both routes give the same
            // instance.
            RealmApp = Realms.Sync.App.Create(appId: configurationRoot["RealmApplicationId"]);
            FreshIOC.Container.Register(RealmApp);

            RegisterRepositories();
        }

        /// <summary>
        /// Public so the repositories can be registered again after UnregisterRepositories.
        /// </summary>
        public static void RegisterRepositories()
        {
            FreshIOC.Container.Register<UsersRepository, UsersRepository>();
            FreshIOC.Container.Register<ImagesRepository, ImagesRepository>();
            FreshIOC.Container.Register<ProductsRepository, ProductsRepository>();
        }

        /// <summary>
        /// Also removes the Realm app registration; RegisterRepositories adds back only the three
        /// repositories.
        /// </summary>
        public static void UnregisterRepositories()
        {
            FreshIOC.Container.Unregister<Realms.Sync.App>();
            FreshIOC.Container.Unregister<UsersRepository>();
            FreshIOC.Container.Unregister<ImagesRepository>();
            FreshIOC.Container.Unregister<ProductsRepository>();

        }

        public static Page GetMainPage()
        {
            return FreshPageModelResolver.ResolvePageModel<RootFlyoutViewModel>();
        }

        public static bool ShowWelcome
        {
            get;
            set;
        }

        public static bool Initialized
        {
            get;
            set;
        } = false;
        /// <summary>
        /// Location is updated only when a last-known fix exists, and every exception is swallowed.
        /// On failure the caller gets the previous Location, which is null if none was ever stored.
        /// </summary>
        internal static async Task<Models.Location> GetNewLocation()
        {
            try
            {
                var location = await Geolocation.GetLastKnownLocationAsync();

                if (location != null)
                {
                    Location = new Models.Location
                    {
                        Latitude = location.Latitude,
                        Longitude = location.Longitude
                    };
                }
            }
            catch (FeatureNotSupportedException)
            {
            }
            catch (FeatureNotEnabledException)
            {
            }
            catch (PermissionException)
            {
            }
            catch (Exception)
            {
            }
            return Location;
        }

        public static bool IsLoggedIn
        {

            get;
            set;
        } = false;

        public static User CurrentUser
        {
            get;
            set;
        }

        public static Models.Location Location
        {
            get;
            set;
        }

        public static void ShowErrorAlert(string message)
        {
            // Prefixes the text with "Application Error - "; ShowAlert shows it unchanged.
            UserDialogs.Instance.Alert($"Application Error - {message}");
        }

        public static void ShowAlert(string message)
        {
            UserDialogs.Instance.Alert($"{message}");
        }

        /// <summary>
        /// Only full Internet access counts; ConstrainedInternet, Local, None and Unknown all
        /// return false.
        /// </summary>
        public static bool IsConnected()
        {
            var current = Connectivity.NetworkAccess;
            if (current == NetworkAccess.Internet)
            {
                return true;
            }
            return false;
        }

        internal static void ShowLoading()
        {
            // Shows a spinner with no text over a black mask; it stays until HideLoading is
            // called.
            UserDialogs.Instance.ShowLoading("", MaskType.Black);
        }
        internal static void HideLoading()
        {
            UserDialogs.Instance.HideLoading();
        }
    }
}
