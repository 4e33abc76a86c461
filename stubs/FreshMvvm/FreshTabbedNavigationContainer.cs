// Stand-in for FreshMvvm's FreshTabbedNavigationContainer (package FreshMvvm): tabs, each the page
// of a page model in its own NavigationPage.
using Xamarin.Forms;

namespace FreshMvvm
{
    public class FreshTabbedNavigationContainer : TabbedPage
    {
        /// <summary>Adds a tab titled title showing a new T made with data; returns the tab's page.</summary>
        public Page AddTab<T>(string title, string icon, object data = null) where T : FreshBasePageModel
        {
            var page = FreshPageModelResolver.ResolvePageModel<T>(data);

            var tab = new NavigationPage(page) { Title = title };
            if (!string.IsNullOrEmpty(icon))
            {
                tab.IconImageSource = icon;
            }
            Children.Add(tab);
            return page;
        }
    }
}
