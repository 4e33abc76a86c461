/*
 * Tests of the profile screens: one's own profile, rating another member, and editing one's
 * profile. Most go through AppSession and check the screen text and the users and ratings JSON
 * files; the last theory builds the edit view model directly. Several sessions share one data
 * folder so that a later member finds what an earlier one left.
 */
using System.IO;
using System.Linq;
using dalvetra.Helpers;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using SkiaSharp;
using Xunit;

namespace dalvetra.Tests.App
{
    /// <summary>A profile, rating a member once, editing one's profile.</summary>
    public class ProfileTests
    {
        /// <summary>
        /// The icon labels the host prints for the edit and rate buttons, used both as tap targets
        /// and to check whether a button is shown.
        /// </summary>
        private const string Edit = "[icon E961]", Rate = "[icon E9FF]";

        [Fact]
        public void MyProfileShowsNameScoreAndCountWithEditAndNoRate()
        {
            using (var s = new AppSession().Start())
            {
                s.SignUp("Ana", "ana@example.com");
                s.Do("menu");
                s.Do("tap \"My Profile\"");

                Assert.StartsWith("== Profile ==", s.Screen);
                Assert.Contains("label: Ana\n", s.Screen);
                // A member with no ratings shows a full row of five stars and a count of 0.
                Assert.Contains("label: ★★★★★\n", s.Screen);
                Assert.Contains("label: 0\n", s.Screen);
                Assert.Contains(Edit, s.Screen);
                Assert.DoesNotContain(Rate, s.Screen);
                Assert.Null(s.Alert);
            }
        }

        [Fact]
        public void AnotherMembersProfileIsRatedOnceAndShowsTheAverageAndCount()
        {
            // Returns the data folder in which the creator's product exists, so the next member
            // can reach her profile through its detail.
            var data = AnaWithAProduct();
            using (var s = new AppSession(data).Start())
            {
                s.SignUp("Bob", "bob@example.com");
                OpenAnasProfile(s);
                Assert.DoesNotContain(Edit, s.Screen);

                // Three stars show as three filled and two empty, with a count of 1, and the rate
                // button goes away.
                RateAna(s, 3);
                Assert.Contains("label: ★★★☆☆\n", s.Screen);
                Assert.Contains("label: 1\n", s.Screen);
                Assert.DoesNotContain(Rate, s.Screen);
                var rating = Single(data, "ratings");
                Assert.Equal(3, rating["score"].ToInt32());
                // The rating refers to the rated member by the id string of her user document.
                Assert.Equal(Single(data, "users", "Ana")["_id"].ToString(), rating["userId"].AsString);

                // Reopening the profile still hides Rate, so the one-rating rule comes from stored
                // data and not from screen state.
                s.Do("back");
                s.Do("tap \"Ana\"");
                Assert.StartsWith("== Profile ==", s.Screen);
                Assert.DoesNotContain(Rate, s.Screen);
                Assert.Null(s.Alert);
            }
        }

        [Fact]
        public void OneRatingPerPairLeavesOtherRatersTheirOwnRatingAveragedIn()
        {
            var data = AnaWithAProduct();
            using (var s = new AppSession(data).Start())
            {
                s.SignUp("Bob", "bob@example.com");
                OpenAnasProfile(s);
                RateAna(s, 3);
            }

            using (var s = new AppSession(data).Start())
            {
                s.SignUp("Cy", "cy@example.com");
                OpenAnasProfile(s);
                // A different rater is still offered Rate, since the limit is one rating per pair
                // of members.
                Assert.Contains(Rate, s.Screen);

                RateAna(s, 4);
                Assert.Contains("label: 2\n", s.Screen);
                var ana = Single(data, "users", "Ana");
                // The average of the two ratings: (3 + 4) / 2 = 3.5, with the count at 2.
                Assert.Equal(3.5, ana["score"].ToDouble());
                Assert.Equal(2, ana["ratingsCount"].ToInt32());
            }
        }

        [Fact]
        public void EditProfileSavesNameBioPhotoAndAStrongNewPasswordThatLogsInNextTime()
        {
            // A small 40 by 40 PNG to pick as the profile photo.
            var photo = Path.Combine(AppSession.NewFolder(), "me.png");
            using (var bitmap = new SKBitmap(40, 40))
            using (var file = File.Create(photo))
            {
                bitmap.Erase(SKColors.Orange);
                SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Png, 100).SaveTo(file);
            }

            string data;
            using (var s = new AppSession().Start())
            {
                data = s.RealmDataDir;
                s.SignUp("Ana", "ana@example.com");
                s.Do("menu");
                s.Do("tap \"My Profile\"");
                s.Do($"tap \"{Edit}\"");
                s.Do("type \"Display name\" Anna");
                s.Do("type \"Bio\" Vegan cook");
                // The photo path is the answer line the picker reads.
                s.Do("tap \"[icon E92F]\"", photo);
                s.Do("type \"Password\" weak");
                s.Do("type \"Repeat password\" weak");
                // A weak password keeps Save disabled even when both entries match.
                Assert.Contains("button: Save (disabled)", s.Screen);
                s.Do("type \"Password\" Better12");
                s.Do("type \"Repeat password\" Better12");
                s.Do("tap \"Save\"");

                Assert.StartsWith("== Profile ==", s.Screen);
                Assert.Contains("image (present)", s.Screen);
                Assert.Contains("label: Anna\n", s.Screen);
                Assert.Contains("label: Vegan cook\n", s.Screen);
                Assert.Null(s.Alert);
                var ana = Single(data, "users", "Anna");
                // The stored password is a hash, checked here against the new password.
                Assert.True(PasswordHashOMatic.Verify("Better12", ana["password"].AsString));
                Assert.NotEqual(ObjectId.Empty, ana["imageId"].AsObjectId);
            }

            using (var s = new AppSession(data).Start())
            {
                // The old password now fails with an alert, and the login page stays open, so a
                // second LogIn in the same session can use the new one.
                s.LogIn("ana@example.com", "Secret1");
                Assert.NotNull(s.Alert);
                s.LogIn("ana@example.com", "Better12");
                Assert.StartsWith("== Products ==", s.Screen);
                Assert.Null(s.Alert);
            }
        }

        /// <summary>
        /// Rows read name, e-mail, password, repeat, expected Save state: an e-mail with no dot in
        /// the domain is rejected, as is an empty name.
        /// </summary>
        [Theory]
        [InlineData("Ana", "ana@example.com", "", "x", true)]              // a blank password keeps the stored one
        [InlineData("Ana", "ana@example.com", "Better12", "Better12", true)]
        [InlineData("Ana", "ana@example.com", "better12", "better12", false)] // too weak
        [InlineData("Ana", "ana@example.com", "Better12", "Better13", false)] // repeat differs
        [InlineData("", "ana@example.com", "", "", false)]
        [InlineData("Ana", "ana@example", "", "", false)]
        public void EditProfileSaveNeedsNameEmailAndAStrongRepeatedPassword(string name, string email, string password, string repeat, bool enabled)
        {
            // Null collaborators are enough, since the Save state comes from the four properties
            // alone.
            var model = new EditProfileViewModel(null, null) { DisplayName = name, Email = email, Password = password, RepeatPassword = repeat };

            Assert.Equal(enabled, model.EnableSaveButton);
        }

        /// <summary>Ana signs up and adds a product; its detail leads other members to her profile.</summary>
        private static string AnaWithAProduct()
        {
            using (var s = new AppSession().Start())
            {
                s.SignUp("Ana", "ana@example.com");
                s.Do("tap 2"); // Home's New button
                s.Do("type \"Brand\" Acme");
                s.Do("type \"Name\" Tofu");
                s.Do("type \"Source\" https://example.com");
                s.Do("tap \"Save\"");
                return s.RealmDataDir;
            }
        }

        private static void OpenAnasProfile(AppSession s)
        {
            s.Do("tap \"Tofu\"");
            s.Do("tap \"Ana\"");
            Assert.StartsWith("== Profile ==", s.Screen);
        }

        private static void RateAna(AppSession s, int stars)
        {
            s.Do($"tap \"{Rate}\"");
            // Taps the nth empty tappable star: the text before the first dot of its line is the
            // position the host taps. A line such as "7. label: ☆ (tappable)" gives "tap 7".
            var star = s.Screen.Split('\n').Where(l => l.EndsWith("label: ☆ (tappable)")).ElementAt(stars - 1);
            s.Do("tap " + star.Trim().Split('.')[0]);
            s.Do("tap \"Done\"");
        }

        private static BsonDocument Single(string data, string collection, string displayName = null)
        {
            var documents = BsonSerializer.Deserialize<BsonArray>(File.ReadAllText(Path.Combine(data, "dalvetra", collection + ".json")));
            // With no name given, the collection must hold exactly one document; Single throws on
            // none or on several matches.
            return documents.Select(d => d.AsBsonDocument).Single(d => displayName == null || d["displayName"] == displayName);
        }
    }
}
