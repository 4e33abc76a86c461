/*
 * Checks that ratings update a member's stored average score and rating count, and that the
 * existence lookup matches only the exact rater and ratee pair.
 */
using System.Threading.Tasks;
using dalvetra.Models;
using Xunit;

namespace dalvetra.Tests.Data
{
    /// <summary>Rating a member once, the score the average.</summary>
    public class RatingsRepositoryTests : DataTest
    {
        public RatingsRepositoryTests(WebBackEndFixture web) : base(web) { }

        [Fact]
        public async Task AddRating_StoresTheAverageScoreAndCount()
        {
            var bo = await SignUpAsync("bo@example.com");
            var cy = await SignUpAsync("cy@example.com");

            // bo rates Member with 5 and cy later rates with 2, the ratee also being passed as the
            // second argument of AddRatingAsync.
            Assert.True((await Ratings.AddRatingAsync(new Models.Rating(bo, Member) { Score = 5 }, Member)).Success);
            // The member is reloaded so the second rating is given the member as stored after the
            // first.
            var ratee = await Users.GetUserByIdAsync(Member.Id.ToString());
            Assert.True((await Ratings.AddRatingAsync(new Models.Rating(cy, ratee) { Score = 2 }, ratee)).Success);

            var stored = await Users.GetUserByIdAsync(Member.Id.ToString());
            // The average of 5 and 2 is 7 / 2 = 3.5, over a count of 2.
            Assert.Equal(3.5, stored.Score);
            Assert.Equal(2, stored.RatingsCount);
        }

        [Fact]
        public async Task GetUserRatingExists_OnlyForThatRaterAndRatee()
        {
            var bo = await SignUpAsync("bo@example.com");
            var cy = await SignUpAsync("cy@example.com");
            await Ratings.AddRatingAsync(new Models.Rating(bo, Member) { Score = 4 }, Member);

            Assert.True(await Ratings.GetUserRatingExists(bo.Id.ToString(), Member.Id.ToString()));
            Assert.False(await Ratings.GetUserRatingExists(cy.Id.ToString(), Member.Id.ToString()));
            // Swapping the two ids must not match, so the lookup treats rater and ratee as an
            // ordered pair.
            Assert.False(await Ratings.GetUserRatingExists(Member.Id.ToString(), bo.Id.ToString()));
        }
    }
}
