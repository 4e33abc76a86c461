using System;
using System.IO;
using System.Linq;
using dalvetra.Helpers;
using FreshMvvm;
using Microsoft.Extensions.Configuration;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace dalvetra.Tests.App
{
    /// <summary>Sign up, log in, password recovery and the flyout menu.</summary>
    public class AccountTests
    {
        /// <summary>
        /// After sign-up, the user lands on Products with only the Home tab. The stored password is
        /// not the typed "Secret1", yet it verifies against it, so a hash is kept. The new user's
        /// _id must reach the back end as a confirmation request.
        /// </summary>
        [Fact]
        public void SignUpStoresTheUserAsksForTheConfirmationAndLogsIn()
        {
            using (var s = new AppSession().Start())
            {
                s.SignUp("Ana", "ana@example.com");

                Assert.StartsWith("== Products ==\ntabs: [Home]", s.Screen);
                var user = StoredUser(s, "ana@example.com");
                Assert.NotEqual("Secret1", user["password"].AsString);
                Assert.True(PasswordHashOMatic.Verify("Secret1", user["password"].AsString));
                Assert.Contains(user["_id"].ToString(), AppSession.BackEnd.ConfirmationEmailUserIds);

                // A second session on the same realm folder, opened while the first is still open,
                // sees Ana's stored user, so signing up again with her e-mail must be refused even
                // under another display name.
                using (var again = new AppSession(s.RealmDataDir).Start())
                {
                    again.SignUp("Bob", "ana@example.com");
                    Assert.Equal("Username is already in use.", again.Alert);
                    var termsUrl = FreshIOC.Container.Resolve<IConfiguration>()["TermsUrl"];
                    Assert.Contains("OPEN: " + termsUrl, again.Do("tap \"Read the terms\""));
                }
            }
        }

        /// <summary>The Sign up button stays tappable, so the command's own checks speak.</summary>
        [Theory]
        [InlineData("", "ana@example.com", "Secret1", true, "Display Name is required.")]
        [InlineData("Ana", "", "Secret1", true, "Email is required.")]
        [InlineData("Ana", "ana@example.com", "", true, "Password is required.")]
        [InlineData("Ana", "ana@example.com", "Secret1", false, "You must agree to dalvetra Terms and Conditions.")]
        public void SignUpWithSomethingMissingSaysWhat(string name, string email, string password, bool terms, string alert)
        {
            using (var s = new AppSession().Start())
            {
                s.Do("tap \"No account yet\"");
                // A field whose value in the row is empty is never typed into, so it stays at its
                // initial value; one password fills both password entries, so only the missing
                // field, or the unticked terms, triggers the alert.
                if (name != "") s.Do("type \"Display name\" " + name);
                if (email != "") s.Do("type \"E-mail\" " + email);
                if (password != "") s.Do("type \"Password\" " + password);
                if (password != "") s.Do("type \"Repeat password\" " + password);
                if (terms) s.Do("tap \"I agree\"");
                s.Do("tap \"Sign up\"");

                Assert.Equal(alert, s.Alert);
                // A failed check leaves the user on the Sign up screen rather than navigating on.
                Assert.StartsWith("== Sign up ==", s.Screen);
            }
        }

        [Fact]
        public void LogInKeepsTheEmailForNextTimeAndStoresAKnownLocation()
        {
            var realm = AppSession.NewFolder();
            using (var s = new AppSession(realm).Start())
            {
                s.SignUp("Ana", "ana@example.com");
            }

            // The new device folder leaves device storage empty for the next session while the
            // realm folder still holds Ana, so the log in starts with nothing remembered.
            AppSession.DeviceDataDir = AppSession.NewFolder();
            using (var s = new AppSession(realm).Start())
            {
                s.LogIn("ana@example.com", "Wrong99");
                Assert.Equal("Username and/or password incorrect.", s.Alert);

                Connectivity.NetworkAccess = NetworkAccess.None;
                s.LogIn("ana@example.com");
                Assert.Equal("Oops. An internet connection is required to use this application.", s.Alert);

                Connectivity.NetworkAccess = NetworkAccess.Internet;
                // Only Log in is tapped, so this relies on the entries still holding the e-mail
                // and password typed by s.LogIn.
                s.Do("tap \"Log in\"");
                Assert.StartsWith("== Products ==\ntabs: [Home]", s.Screen);
                // With no valid DEVICE_LOCATION at this point, there is no last known position and
                // the user's location field is stored as BSON null.
                Assert.True(StoredUser(s, "ana@example.com")["location"].IsBsonNull);
            }

            using (var s = new AppSession(realm).Start())
            {
                // This third session shares the device folder of the successful log in, so the
                // e-mail entry is already filled and only the password is typed.
                Assert.Contains("entry \"E-mail\": ana@example.com", s.Screen);
                // The variable is read again at each location request and is not cleared by this
                // test, so it stays set for the rest of the process.
                Environment.SetEnvironmentVariable("DEVICE_LOCATION", "32.08,34.78");
                s.Do("type \"Password\" Secret1");
                s.Do("tap \"Log in\"");

                var location = StoredUser(s, "ana@example.com")["location"];
                // The precision of 6 rounds both sides to six decimals, so 32.08 read back as a
                // double compares equal.
                Assert.Equal(32.08, location["latitude"].AsDouble, 6);
                Assert.Equal(34.78, location["longitude"].AsDouble, 6);
            }
        }

        [Fact]
        public void PasswordRecoveryAsksAResetForAKnownEmailOnly()
        {
            using (var s = new AppSession().Start())
            {
                s.SignUp("Ana", "ana@example.com");
                s.Do("menu");
                s.Do("tap \"Logout\"");

                // The recovery screen takes the e-mail over from the log in entry; a known e-mail
                // gives the reset message and returns to Log in, while an unknown one gives an
                // alert and stays on Password recovery.
                s.Do("tap \"Forgot\"");
                Assert.Contains("entry \"E-mail\": ana@example.com", s.Screen);
                Assert.Contains("A password reset was asked for ana@example.com", s.Do("tap \"Send\""));
                Assert.StartsWith("== Log in ==", s.Screen);

                s.Do("tap \"Forgot\"");
                s.Do("type \"E-mail\" nobody@example.com");
                s.Do("tap \"Send\"");
                Assert.Equal("Application Error - user not found", s.Alert);
                Assert.StartsWith("== Password recovery ==", s.Screen);
            }
        }

        [Fact]
        public void MenuOpensTheProfileLogsOutAndInformsAnAdministrator()
        {
            using (var s = new AppSession().Start())
            {
                s.SignUp("Ana", "ana@example.com");
                // A plain user's menu has no Information item.
                Assert.DoesNotContain("Information", s.Do("menu"));
                s.Do("tap \"My Profile\"");
                Assert.StartsWith("== Profile ==", s.Screen);
                Assert.Contains("label: Ana", s.Screen);

                s.Do("tab \"My Products\"");
                s.Do("menu");
                s.Do("tap \"Logout\"");
                // Logging out from the My Products tab shows Log in modally and leaves the tabs
                // reset to Home underneath.
                Assert.StartsWith("== Log in == (modal)", s.Screen);
                // The casts assume the root is a FlyoutPage whose Detail is a TabbedPage; another
                // page shape makes them throw.
                var root = (FlyoutPage)s.Host.App.MainPage;
                Assert.Equal("Home", ((TabbedPage)root.Detail).CurrentPage.Title);

                var users = Path.Combine(s.RealmDataDir, "dalvetra", "users.json");
                // The role is raised by editing the stored file directly, and the Replace only
                // matches the exact spacing "\"role\" : \"user\""; with other spacing nothing
                // changes and the administrator checks below fail.
                File.WriteAllText(users, File.ReadAllText(users).Replace("\"role\" : \"user\"", "\"role\" : \"administrator\""));
                s.LogIn("ana@example.com");
                Assert.Contains("| Flagged", s.Screen);
                s.Do("menu");
                s.Do("tap \"Information\"");
                Assert.Equal("Development. Application Name: dalvetra-app", s.Alert);
            }
        }

        [Theory]
        [InlineData("Ana", "ana@example.com", "Secret1", "Secret1", true, true)]
        [InlineData("", "ana@example.com", "Secret1", "Secret1", true, false)]
        [InlineData("Ana", "ana@example", "Secret1", "Secret1", true, false)]
        [InlineData("Ana", "ana@example.com", "secret1", "secret1", true, false)]
        [InlineData("Ana", "ana@example.com", "Secret1", "Secret2", true, false)]
        [InlineData("Ana", "ana@example.com", "Secret1", "Secret1", false, false)]
        public void SignUpButtonWantsEveryFieldAValidEmailAStrongMatchingPasswordAndTheTerms(
            string name, string email, string password, string repeat, bool terms, bool enabled)
        {
            // Only the properties are set, with no page or services, so this checks the enabling
            // rule alone. Rows 1 and 4 differ only in the capital S, so a password with no
            // upper-case letter keeps the button off, as do "ana@example", a mismatched repeat or
            // unticked terms.
            var model = new SignUpViewModel(null, null)
            {
                DisplayName = name, Email = email, Password = password, RepeatPassword = repeat, IsTermsChecked = terms
            };
            Assert.Equal(enabled, model.EnableSignupButton);
        }

        [Theory]
        [InlineData("ana@example.com", "Secret1", true)]
        [InlineData("ana@example", "Secret1", false)]
        [InlineData("", "Secret1", false)]
        [InlineData("ana@example.com", "", false)]
        public void LogInButtonWantsAValidEmailAndAPassword(string email, string password, bool enabled)
        {
            // As with sign-up, "ana@example" counts as an invalid e-mail, and either field empty
            // keeps the button off.
            Assert.Equal(enabled, new LoginViewModel(null) { UserName = email, Password = password }.EnableLoginButton);
        }

        private static BsonDocument StoredUser(AppSession s, string email)
        {
            // Single throws unless exactly one stored user has the e-mail, so a duplicate stored
            // user would also fail the test.
            var file = Path.Combine(s.RealmDataDir, "dalvetra", "users.json");
            return BsonSerializer.Deserialize<BsonArray>(File.ReadAllText(file))
                .Select(d => d.AsBsonDocument).Single(d => d["email"] == email);
        }
    }
}
