using System.Threading.Tasks;
using Xamarin.Essentials;

namespace dalvetra
{
    /// <summary>
    /// Keeps the last signed-in credentials in the device's secure storage, so the e-mail can be
    /// filled in on the next start.
    /// </summary>
    public static class AccountStore
    {
        private const string UserNameKey = "dalvetra.username";
        private const string PasswordKey = "dalvetra.password";

        public static Task<string> GetUserNameAsync()
        {
            return SecureStorage.GetAsync(UserNameKey);
        }

        public static Task<string> GetPasswordAsync()
        {
            return SecureStorage.GetAsync(PasswordKey);
        }

        public static async Task SaveCredentialsAsync(string user, string password)
        {
            await SecureStorage.SetAsync(UserNameKey, user);
            await SecureStorage.SetAsync(PasswordKey, password);
        }

        public static Task DeleteCredentialsAsync()
        {
            SecureStorage.Remove(UserNameKey);
            SecureStorage.Remove(PasswordKey);
            return Task.CompletedTask;
        }
    }
}
