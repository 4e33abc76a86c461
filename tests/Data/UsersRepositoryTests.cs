using System.Threading.Tasks;
using dalvetra.Helpers;
using dalvetra.Models;
using Xunit;

namespace dalvetra.Tests.Data
{
    /// <summary>Sign up, log in and a saved profile.</summary>
    public class UsersRepositoryTests : DataTest
    {
        public UsersRepositoryTests(WebBackEndFixture web) : base(web) { }

        [Fact]
        public async Task Register_StoresHashedPassword_AsksConfirmationEmail_AndSignsIn()
        {
            var response = await Users.RegisterUserAsync("Bo", "bo@example.com", Password, true);

            Assert.True(response.Success);
            var stored = await Users.GetUserAsync("bo@example.com");
            Assert.Equal(response.User.Id, stored.Id);
            Assert.Equal("Bo", stored.DisplayName);
            // The stored password differs from the plain one yet verifies with PasswordHashOMatic,
            // so registration stores a hash in the format the helper tests pin.
            Assert.NotEqual(Password, stored.Password);
            Assert.True(PasswordHashOMatic.Verify(Password, stored.Password));
            // The new user's id, as a string, must be among those the web fixture saw confirmation
            // emails for.
            Assert.Contains(stored.Id.ToString(), Web.ConfirmationEmailUserIds);
            Assert.Equal("bo@example.com", RealmApp.CurrentUser.Profile.Email);
        }

        [Fact]
        public async Task Register_TakenEmail_IsRefused()
        {
            var response = await Users.RegisterUserAsync("Other", "ana@example.com", "Other123", true);

            Assert.False(response.Success);
            Assert.Equal("Username is already in use.", response.ErrorMessage);
        }

        [Fact]
        public async Task Login_AcceptsTheRightPasswordOnly()
        {
            var right = await Users.LoginUserAsync("ana@example.com", Password);
            var wrong = await Users.LoginUserAsync("ana@example.com", "Wrong123");

            Assert.True(right.Success);
            Assert.Equal(Member.Id, right.User.Id);
            Assert.False(wrong.Success);
            // A failed login must return no user at all, not only Success set to false.
            Assert.Null(wrong.User);
        }

        [Fact]
        public async Task UpdateUser_StoresProfileAndLocation_KeepingThePassword()
        {
            Member.DisplayName = "Ana B";
            Member.Bio = "Cooks.";
            Member.Location = new Location { Latitude = 52.5, Longitude = 13.4 };
            // The plain current password is set before saving, and the login at the end proves the
            // stored password still matches it after the update.
            Member.Password = Password; // the current password, typed again

            Assert.True((await Users.UpdateUserAsync(Member)).Success);

            var stored = await Users.GetUserByIdAsync(Member.Id.ToString());
            Assert.Equal("Ana B", stored.DisplayName);
            Assert.Equal("Cooks.", stored.Bio);
            Assert.Equal(52.5, stored.Location.Latitude);
            Assert.Equal(13.4, stored.Location.Longitude);
            Assert.True((await Users.LoginUserAsync("ana@example.com", Password)).Success);
        }
    }
}
