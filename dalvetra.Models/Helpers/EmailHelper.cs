using System.Text.RegularExpressions;

namespace dalvetra.Helpers
{
    public static class EmailHelper
    {
        /// <summary>
        /// A name, an @ and a domain with at least one dot, none of them holding spaces. Example:
        /// "ana@example.com" passes and "ana@example" fails.
        /// </summary>
        public static bool IsValid(string email)
        {
            return !string.IsNullOrEmpty(email) && Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }
    }
}
