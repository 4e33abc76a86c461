/*
 * Checks the static helpers for password hashing and for validating passwords, email addresses and
 * source links, calling each one directly with fixed inputs and no shared state between tests.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using dalvetra.Helpers;
using Xunit;

namespace dalvetra.Tests.Data
{
    /// <summary>The helpers behind the stored passwords and the validation of sign up, products and profiles.</summary>
    public class HelpersTests
    {
        [Fact]
        public void PasswordHash_VerifiesOnlyItsPassword_AndIsSalted()
        {
            // Hash returns a Base64 string, which the next test reads as 16 salt bytes followed by
            // the derived key.
            var hash = PasswordHashOMatic.Hash("Secret12");

            Assert.True(PasswordHashOMatic.Verify("Secret12", hash));
            // Only the case of the first letter differs, so verification must compare exactly and
            // not ignore case.
            Assert.False(PasswordHashOMatic.Verify("secret12", hash));
            // Hashing the same password twice must give different strings, which holds only if
            // each call draws a fresh salt.
            Assert.NotEqual(hash, PasswordHashOMatic.Hash("Secret12"));
        }

        [Fact]
        public void PasswordHash_IsPbkdf2Sha256With600kIterations_AndEarlierSha1HashesStillVerify()
        {
            var all = Convert.FromBase64String(PasswordHashOMatic.Hash("Secret12"));
            var salt = all.Take(16).ToArray();

            // Recomputes the key from the same salt with PBKDF2 over SHA-256 at 600000 iterations
            // and 32 bytes, so a current hash is 16 + 32 = 48 bytes before Base64.
            Assert.Equal(Rfc2898DeriveBytes.Pbkdf2("Secret12", salt, 600000, HashAlgorithmName.SHA256, 32), all.Skip(16));
            // Builds a hash in the older layout, the same salt followed by a 20-byte SHA-1 key
            // from 1000 iterations, 36 bytes in all, which Verify must still accept.
            var earlier = Convert.ToBase64String(salt.Concat(Rfc2898DeriveBytes.Pbkdf2("Secret12", salt, 1000, HashAlgorithmName.SHA1, 20)).ToArray());
            Assert.True(PasswordHashOMatic.Verify("Secret12", earlier));
            Assert.False(PasswordHashOMatic.Verify("secret12", earlier));
        }

        /// <summary>
        /// The cases pin the rule: at least six characters with a capital and a digit, so the
        /// five-character Abc12 fails; empty and null are refused, not thrown on.
        /// </summary>
        [Theory]
        [InlineData("Abcde1", true)]
        [InlineData("abcde1", false)] // no capital
        [InlineData("Abcdef", false)] // no digit
        [InlineData("Abc12", false)]  // too short
        [InlineData("", false)]
        [InlineData(null, false)]
        public void PasswordIsStrongEnough(string password, bool expected) =>
            Assert.Equal(expected, PasswordHelper.IsStrongEnough(password));

        [Theory]
        [InlineData("ana@example.com", true)]
        [InlineData("ana@example", false)]
        [InlineData("ana b@example.com", false)]
        [InlineData(null, false)]
        public void EmailIsValid(string email, bool expected) =>
            Assert.Equal(expected, EmailHelper.IsValid(email));

        /// <summary>
        /// Only http and https schemes pass, and a bare host with no scheme is refused.
        /// </summary>
        [Theory]
        [InlineData("https://oaty.example/oat", true)]
        [InlineData("http://oaty.example", true)]
        [InlineData("ftp://oaty.example", false)]
        [InlineData("oaty.example", false)]
        public void SourceUriIsValid(string uri, bool expected) =>
            Assert.Equal(expected, UriHelper.CheckValidUri(uri));
    }
}
