using dalvetra.Helpers;
using Xunit;

namespace dalvetra.Tests.Data
{
    /// <summary>The helpers behind the stored passwords and the jobs' validation (2, 7, 17).</summary>
    public class HelpersTests
    {
        [Fact]
        public void PasswordHash_VerifiesOnlyItsPassword_AndIsSalted()
        {
            var hash = PasswordHashOMatic.Hash("Secret12");

            Assert.True(PasswordHashOMatic.Verify("Secret12", hash));
            Assert.False(PasswordHashOMatic.Verify("secret12", hash));
            Assert.NotEqual(hash, PasswordHashOMatic.Hash("Secret12"));
        }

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

        [Theory]
        [InlineData("https://oaty.example/oat", true)]
        [InlineData("http://oaty.example", true)]
        [InlineData("ftp://oaty.example", false)]
        [InlineData("oaty.example", false)]
        public void SourceUriIsValid(string uri, bool expected) =>
            Assert.Equal(expected, UriHelper.CheckValidUri(uri));
    }
}
