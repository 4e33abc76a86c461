// Stand-in for FreshMvvm's PageModelCoreMethods (package FreshMvvm): navigation from one page.
// - A modal push wraps the new page in a NavigationPage and pushes it on the modal stack; a modal
//   pop takes the top modal page off. The modal stack is the application's (its main page's
//   Navigation), so a page model whose page was just popped can still push.
// - A plain push goes to the NavigationPage that holds this page. From the flyout menu of a
//   FlyoutPage it goes to the NavigationPage of the detail's selected tab, and the menu closes.
//   A plain pop pops that NavigationPage.
// - After a pop, ReverseInit(data) goes to the page model shown again: for a plain pop the one of
//   the NavigationPage's new top page, for a modal pop the page model that pushed this one.
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FreshMvvm
{
    internal class PageModelCoreMethods : IPageModelCoreMethods
    {
        private readonly Page page;
        private readonly FreshBasePageModel pageModel;

        public PageModelCoreMethods(Page page, FreshBasePageModel pageModel)
        {
            this.page = page;
            this.pageModel = pageModel;
        }

        public async Task PushPageModel<T>(object data, bool modal = false, bool animate = true) where T : FreshBasePageModel
        {
            if (modal)
            {
                var newPage = FreshPageModelResolver.ResolvePageModel<T>(data, pageModel);
                await ModalNavigation().PushModalAsync(new NavigationPage(newPage), animate);
                return;
            }

            FlyoutPage flyoutToClose;
            var navigation = FindNavigationPage(page, out flyoutToClose);
            if (navigation == null)
            {
                throw new InvalidOperationException(
                    page.GetType().Name + " is in no NavigationPage, so " + typeof(T).Name + " cannot be pushed on it.");
            }

            var pushed = FreshPageModelResolver.ResolvePageModel<T>(data, pageModel);
            await navigation.PushAsync(pushed, animate);

            if (flyoutToClose != null)
            {
                flyoutToClose.IsPresented = false;
            }
        }

        public Task PopPageModel(bool modal = false, bool animate = true)
        {
            return PopPageModel(null, modal, animate);
        }

        public async Task PopPageModel(object data, bool modal = false, bool animate = true)
        {
            if (modal)
            {
                var navigation = ModalNavigation();
                if (navigation.ModalStack.Count == 0)
                {
                    throw new InvalidOperationException("There is no modal page to pop.");
                }
                await navigation.PopModalAsync(animate);
                pageModel.PreviousPageModel?.ReverseInit(data);
                return;
            }

            FlyoutPage flyout;
            var navigationPage = FindNavigationPage(page, out flyout);
            if (navigationPage == null || navigationPage.Navigation.NavigationStack.Count < 2)
            {
                throw new InvalidOperationException(page.GetType().Name + " has no page under it to go back to.");
            }

            await navigationPage.PopAsync(animate);
            var shown = navigationPage.CurrentPage?.BindingContext as FreshBasePageModel;
            shown?.ReverseInit(data);
        }

        public Task SwitchSelectedTab<T>() where T : FreshBasePageModel
        {
            var tabs = FindTabbedPage(page);
            if (tabs == null)
            {
                throw new InvalidOperationException(page.GetType().Name + " is in no tabbed page.");
            }

            foreach (var tab in tabs.Children)
            {
                var root = tab is NavigationPage ? ((NavigationPage)tab).RootPage : tab;
                if (root != null && root.BindingContext is T)
                {
                    tabs.CurrentPage = tab;
                    return Task.CompletedTask;
                }
            }

            throw new InvalidOperationException("No tab shows a " + typeof(T).Name + ".");
        }

        /// <summary>The application's navigation, which holds the modal stack; else this page's.</summary>
        private INavigation ModalNavigation()
        {
            var mainPage = Application.Current?.MainPage;
            return mainPage != null ? mainPage.Navigation : page.Navigation;
        }

        /// <summary>
        /// The NavigationPage that holds start, or for a page in a FlyoutPage's flyout the
        /// NavigationPage selected in its detail (flyout is then that FlyoutPage).
        /// </summary>
        private static NavigationPage FindNavigationPage(Page start, out FlyoutPage flyout)
        {
            flyout = null;
            Element child = start;
            for (var parent = start.Parent; parent != null; child = parent, parent = parent.Parent)
            {
                if (parent is NavigationPage)
                {
                    return (NavigationPage)parent;
                }

                var flyoutPage = parent as FlyoutPage;
                if (flyoutPage != null && flyoutPage.Flyout == child)
                {
                    flyout = flyoutPage;
                    return SelectedNavigationPage(flyoutPage.Detail);
                }
            }
            return null;
        }

        /// <summary>The NavigationPage that the user sees in container.</summary>
        private static NavigationPage SelectedNavigationPage(Page container)
        {
            if (container is NavigationPage)
            {
                return (NavigationPage)container;
            }
            if (container is TabbedPage)
            {
                return SelectedNavigationPage(((TabbedPage)container).CurrentPage);
            }
            if (container is FlyoutPage)
            {
                return SelectedNavigationPage(((FlyoutPage)container).Detail);
            }
            return null;
        }

        /// <summary>The TabbedPage that holds start, or the one in the detail of its FlyoutPage.</summary>
        private static TabbedPage FindTabbedPage(Page start)
        {
            for (Element element = start; element != null; element = element.Parent)
            {
                if (element is TabbedPage)
                {
                    return (TabbedPage)element;
                }
                var flyoutPage = element as FlyoutPage;
                if (flyoutPage != null && flyoutPage.Detail is TabbedPage)
                {
                    return (TabbedPage)flyoutPage.Detail;
                }
            }
            return null;
        }
    }
}
