using System.Text.RegularExpressions;

namespace dalvetra.Helpers
{
    public static class PasswordHelper
    {
        /// <summary>
        /// All of the following are required: not empty, at least one ASCII digit, at least one
        /// ASCII capital and at least six characters. Example: "Abcde1" passes and "abcde1" fails.
        /// </summary>
        public static bool IsStrongEnough(string password)
        {
            //at least one digit
            var hasDigit = new Regex(@"[0-9]+");

            //at least one upper case 
            var hasUpperCase = new Regex(@"[A-Z]+");

            //at least 6 chars
            var hasMinLength = new Regex(@".{6,}");

            // The null check must come first, because Regex.IsMatch throws on null.
            return !string.IsNullOrEmpty(password) && hasDigit.IsMatch(password) && hasUpperCase.IsMatch(password) && hasMinLength.IsMatch(password);
        }
    }
}
