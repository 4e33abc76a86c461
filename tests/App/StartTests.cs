/*
 * Starting the app opens the login page as a modal over a flyout root whose detail holds three
 * tabs.
 */
using Xunit;

namespace dalvetra.Tests.App
{
    public class StartTests
    {
        [Fact]
        public void StartShowsTheLoginPageOverTheRootWithItsTabs()
        {
            using (var session = new AppSession().Start())
            {
                Assert.StartsWith("== Log in == (modal)", session.Screen);
                Assert.Contains("entry \"E-mail\"", session.Screen);
                Assert.Null(session.Alert);

                // The root and its tabs are read from the live app object, not from the screen
                // text.
                var root = (Xamarin.Forms.FlyoutPage)session.Host.App.MainPage;
                var tabs = (Xamarin.Forms.TabbedPage)root.Detail;
                Assert.Equal(new[] { "Home", "Review", "My Products" }, System.Linq.Enumerable.Select(tabs.Children, p => p.Title));
            }
        }
    }
}
