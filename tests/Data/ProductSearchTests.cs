/*
 * Exercises the product list queries against products seeded per test, checking both the returned
 * page and the total held in the first aggregation entry. The flagged, verified, owner, brand,
 * description and notes arguments to AddProductAsync set up the cases each query must tell apart,
 * and the admin argument decides whether flagged products appear. Names sorts the returned names
 * so that no assertion depends on the order results come back in.
 */
using System.Linq;
using System.Threading.Tasks;
using dalvetra.Repository.Responses;
using Xunit;

namespace dalvetra.Tests.Data
{
    /// <summary>The product lists (home, flagged, review, my products) and the brand suggestions.</summary>
    public class ProductSearchTests : DataTest
    {
        public ProductSearchTests(WebBackEndFixture web) : base(web) { }

        /// <summary>
        /// Expected arrays are either written already in this order or sorted the same way before
        /// comparing.
        /// </summary>
        private static string[] Names(ProductCollectionResponse response) =>
            response.Products.Select(p => p.Name).OrderBy(n => n).ToArray();

        [Fact]
        public async Task Search_MatchesNameBrandDescriptionAndNotes_IgnoringCase()
        {
            await AddProductAsync("Zeta bar");
            await AddProductAsync("b", brand: "ZETA foods");
            await AddProductAsync("c", description: "made by zEta");
            await AddProductAsync("d", notes: "see Zeta");
            await AddProductAsync("e", description: "plain", notes: "plain");

            // The query has surrounding spaces and mixed case, so matching must not depend on
            // either; product e has zeta in no field and must be left out.
            var found = await Products.SearchProductsAsync(" zeta ");

            Assert.Equal(new[] { "Zeta bar", "b", "c", "d" }.OrderBy(n => n), Names(found));
            // The aggregation count is the total of matches, four of the five products.
            Assert.Equal(4, found.Aggregation[0].Count);
        }

        [Theory]
        [InlineData(false, new[] { "plain" })]
        [InlineData(true, new[] { "flagged", "plain" })]
        public async Task Search_HidesFlaggedProducts_UnlessAdmin(bool admin, string[] expected)
        {
            await AddProductAsync("plain");
            await AddProductAsync("flagged", flagged: true);

            // An empty query matches every product, leaving admin status as the only filter.
            var found = await Products.SearchProductsAsync("", isAdminUser: admin);

            Assert.Equal(expected, Names(found));
            Assert.Equal(expected.Length, found.Aggregation[0].Count);
        }

        [Theory]
        [InlineData(false, new[] { "new" })]
        [InlineData(true, new[] { "new", "new flagged" })]
        public async Task SearchForReview_ListsOnlyUnverified_FlaggedOnlyForAdmin(bool admin, string[] expected)
        {
            await AddProductAsync("new");
            await AddProductAsync("new flagged", flagged: true);
            await AddProductAsync("verified", verified: true);
            await AddProductAsync("verified flagged", verified: true, flagged: true);

            // Of four products only the two unverified ones qualify, and a non-admin also loses
            // the flagged one, so the expected lists hold one and two names.
            var found = await Products.SearchProductsForReviewAsync("", isAdminUser: admin);

            Assert.Equal(expected, Names(found));
            Assert.Equal(expected.Length, found.Aggregation[0].Count);
        }

        [Fact]
        public async Task SearchUserProducts_ListsOnlyOnesOwn()
        {
            var other = await SignUpAsync("bo@example.com");
            await AddProductAsync("mine");
            await AddProductAsync("mine flagged", flagged: true);
            await AddProductAsync("theirs", owner: other);

            // The owner is given as the member's id string; the member's own flagged product is
            // still listed though no admin argument is passed, while the other user's product is
            // not.
            var found = await Products.SearchUserProductsAsync("", Member.Id.ToString());

            Assert.Equal(new[] { "mine", "mine flagged" }, Names(found));
            Assert.Equal(2, found.Aggregation[0].Count);
        }

        [Fact]
        public async Task SearchFlagged_ListsOnlyFlagged()
        {
            await AddProductAsync("plain");
            await AddProductAsync("flagged", flagged: true);

            var found = await Products.SearchFlaggedProductsAsync("", 1, 20, true);

            // The plain product must be excluded even though the empty query matches it.
            Assert.Equal(new[] { "flagged" }, Names(found));
            Assert.Equal(1, found.Aggregation[0].Count);
        }

        [Fact]
        public async Task Search_Pages_WithTheTotalCount()
        {
            foreach (var name in new[] { "p1", "p2", "p3" })
            {
                await AddProductAsync(name);
            }

            // Three products in pages of two: page 1 holds two, page 2 the remaining one, and both
            // pages report the full total of 3, not their own size.
            var first = await Products.SearchProductsAsync("", page: 1, pageSize: 2);
            var second = await Products.SearchProductsAsync("", page: 2, pageSize: 2);

            Assert.Equal(2, first.Products.Count);
            Assert.Single(second.Products);
            // The joined pages must contain each product exactly once, with no overlap and no gap
            // between pages.
            Assert.Equal(new[] { "p1", "p2", "p3" }, Names(first).Concat(Names(second)).OrderBy(n => n));
            Assert.Equal(3, first.Aggregation[0].Count);
            Assert.Equal(3, second.Aggregation[0].Count);
            // List results are expected to carry the thumbnail, whose bytes are 4 for seeded
            // products, rather than the full image with bytes 1, 2, 3.
            Assert.Equal(new byte[] { 4 }, first.Products[0].ThumbnailImage.ImageData);
        }

        [Fact]
        public async Task GetProductBrands_SuggestsEachMatchingBrandOnce()
        {
            await AddProductAsync("a", brand: "Acme");
            await AddProductAsync("b", brand: "Acme");
            await AddProductAsync("c", brand: "acme foods");
            await AddProductAsync("d", brand: "Other");

            // The upper-case prefix must match both Acme spellings regardless of case; Acme sits
            // on two products but must come back once, and Other must not come back.
            var brands = await Products.GetProductBrands("ACM");

            // Ordinal order puts Acme before acme foods because capital letters sort first.
            Assert.Equal(new[] { "Acme", "acme foods" }, brands.Brands.Select(b => b.Name).OrderBy(n => n, System.StringComparer.Ordinal));
        }
    }
}
