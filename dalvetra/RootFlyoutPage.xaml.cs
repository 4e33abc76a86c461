/*
 * Builds the app's root navigation, with the page resolved from MainMenuViewModel as the flyout
 * and a tabbed container as the detail. Tabs are added per page model, and a Flagged tab is added
 * only for an administrator user. Once every tab exists, each tab's navigation page gets a font
 * icon chosen by its root page type, with colors taken from application resources. App.CurrentUser
 * is read only here, during construction.
 */
using FreshMvvm;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Application = Xamarin.Forms.Application;

namespace dalvetra
{
    public partial class RootFlyoutPage : FlyoutPage
    {
        public RootFlyoutPage() : base()
        {
            InitializeComponent();
            this.Flyout = FreshPageModelResolver.ResolvePageModel<MainMenuViewModel>();

            FreshTabbedNavigationContainer container = new FreshTabbedNavigationContainer();
            string iconFontName = "grialiconsfill";
            if (Device.RuntimePlatform == Device.Android)
                iconFontName = "grialiconsfill.ttf#grialiconsfill"; //Android font-family

            container.AddTab<ProductsHomeViewModel>("Home", null, null);
            container.AddTab<ReviewProductsViewModel>("Review", null, null);
            container.AddTab<MyProductsViewModel>("My Products", null, null);

            // A null user or a null or empty role skips the tab, and the role match is exact and
            // case-sensitive.
            if (App.CurrentUser != null && !string.IsNullOrEmpty(App.CurrentUser.Role) && App.CurrentUser.Role == "administrator")
                container.AddTab<FlaggedProductsViewModel>("Flagged", null, null);

            // This loop must run after all AddTab calls so that every tab, Flagged included, gets
            // an icon.
            foreach (NavigationPage p in container.Children)
            {
                FontImageSource tabIcon = new FontImageSource();
                tabIcon.FontFamily = iconFontName;
                tabIcon.Size = 20;

                // A missing resource key or a value that is not a Color throws here.
                Color iconColor = (Color)(Application.Current.Resources["NavigationBarTextColor"]);
                if (p.RootPage is ProductsHomePage)
                    tabIcon.Glyph = "\uE97F";
                else if (p.RootPage is ReviewProductsPage)
                    tabIcon.Glyph = "\uEA11";
                else if (p.RootPage is MyProductsPage)
                    tabIcon.Glyph = "\uE9F6";
                else
                    tabIcon.Glyph = "\uE96E";

                tabIcon.Color = iconColor;

                p.BarTextColor = iconColor;
                p.IconImageSource = tabIcon;
            }

            container.SelectedTabColor = (Color)Application.Current.Resources["NavigationBarTextColor"];
            container.UnselectedTabColor = (Color)Application.Current.Resources["NavigationBarUnselectedTextColor"];
            // This applies only on Android.
            container.On<Android>().SetToolbarPlacement(ToolbarPlacement.Bottom);
            this.Detail = container;
        }
    }
}
