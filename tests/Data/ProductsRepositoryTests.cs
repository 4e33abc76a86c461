/*
 * Tests the product, image and version repositories, following each write with a fresh read from
 * the store. Images are stored apart from products and referenced by ImageId and ThumbnailId, so
 * deletes and photo changes are checked both on the product and in the image store. The version
 * test reads the productversions.json file under DataDir directly rather than through a
 * repository, to see exactly what was written.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using dalvetra.Models;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using Xunit;

namespace dalvetra.Tests.Data
{
    /// <summary>A product with its images and versions stored, edited, deleted.</summary>
    public class ProductsRepositoryTests : DataTest
    {
        public ProductsRepositoryTests(WebBackEndFixture web) : base(web) { }

        [Fact]
        public async Task AddedImage_IsFound_ThenDeleted()
        {
            var image = new Image(Member, Member.Id.ToString()) { ImageData = new byte[] { 7, 8 } };

            Assert.True((await Images.AddImageAsync(image)).Success);
            Assert.Equal(new byte[] { 7, 8 }, (await Images.GetImageAsync(image.Id.ToString())).ImageData);
            Assert.True(await Images.GetImageExists(image.Id.ToString()));

            // DeleteImageAsync returns a count, 1 for the single image removed; afterwards the
            // existence check must be false and the lookup must give null.
            Assert.Equal(1, await Images.DeleteImageAsync(image.Id.ToString()));
            Assert.False(await Images.GetImageExists(image.Id.ToString()));
            Assert.Null(await Images.GetImageAsync(image.Id.ToString()));
        }

        [Fact]
        public async Task DeleteProduct_RemovesTheProductAndItsImages()
        {
            var product = await AddProductAsync("Oat milk");
            var stored = await Products.GetProductAsync(product.Id.ToString());
            // A product read back is expected to have its image loaded with bytes 1, 2, 3, while
            // the thumbnail exists as a separate stored image.
            Assert.Equal(new byte[] { 1, 2, 3 }, stored.Image.ImageData);
            Assert.True(await Images.GetImageExists(stored.ThumbnailId.ToString()));

            // The ids read into stored before the delete are what prove below that both images
            // went with the product.
            await Products.DeleteProductAsync(product);

            Assert.Null(await Products.GetProductAsync(product.Id.ToString()));
            Assert.False(await Images.GetImageExists(stored.ImageId.ToString()));
            Assert.False(await Images.GetImageExists(stored.ThumbnailId.ToString()));
        }

        [Fact]
        public async Task UpdateProduct_SavesEditedFields_AndClearsReviewers()
        {
            var other = await SignUpAsync("bo@example.com");
            var product = await AddProductAsync("Oat milk", brand: "Oaty");
            // Saving a reviewer first makes the later Clear a real change that the update has to
            // persist.
            product.Reviewers.Add(other);
            await Products.UpdateProductAsync(product);

            var edited = await Products.GetProductAsync(product.Id.ToString());
            Assert.Single(edited.Reviewers);
            edited.Name = "Oat drink";
            edited.Notes = "Barista";
            edited.IsVegan = true;
            edited.Sources.Add(new Source(Member) { Uri = "https://oaty.example/oat" });
            // Reviewers are cleared along with the other edits and must be saved as an empty list,
            // not left as they were.
            edited.Reviewers.Clear();
            await Products.UpdateProductAsync(edited);

            var stored = await Products.GetProductAsync(product.Id.ToString());
            // Brand was not edited and must come through the update unchanged, as must the image
            // bytes checked below, so an update keeps fields it was not asked to change.
            Assert.Equal(("Oat drink", "Oaty", "Barista", true), (stored.Name, stored.Brand, stored.Notes, stored.IsVegan));
            Assert.Equal("https://oaty.example/oat", Assert.Single(stored.Sources).Uri);
            Assert.Empty(stored.Reviewers);
            Assert.Equal(new byte[] { 1, 2, 3 }, stored.Image.ImageData);
        }

        [Fact]
        public async Task UpdateProduct_WithANewPhoto_StoresItAndDeletesTheOldImageAndThumbnail()
        {
            var product = await AddProductAsync("Oat milk");
            var edited = await Products.GetProductAsync(product.Id.ToString());
            // New Image objects replace the loaded ones, which the update must store as a new
            // photo.
            edited.Image = new Image(Member, product.Id.ToString()) { ImageData = new byte[] { 5 } };
            edited.ThumbnailImage = new Image(Member, product.Id.ToString()) { ImageData = new byte[] { 6 } };

            Assert.True((await Products.UpdateProductAsync(edited)).Success);

            Assert.Equal(new byte[] { 5 }, (await Products.GetProductAsync(product.Id.ToString())).Image.ImageData);
            // product still holds the ids from before the edit, so these checks target the old
            // image and thumbnail, which must both be gone.
            Assert.False(await Images.GetImageExists(product.ImageId.ToString()));
            Assert.False(await Images.GetImageExists(product.ThumbnailId.ToString()));
        }

        [Fact]
        public async Task AddProductVersion_StoresTheVersion()
        {
            var product = await AddProductAsync("Oat milk", brand: "Oaty");

            Assert.True((await Versions.AddProductVersionAsync(new ProductVersion(product, Member))).Success);

            // The versions file holds a BSON array written as JSON text, and exactly one element
            // must be in it.
            var file = Path.Combine(DataDir, "dalvetra", "productversions.json");
            var version = Assert.Single(BsonSerializer.Deserialize<BsonArray>(File.ReadAllText(file))).AsBsonDocument;
            // The version records the product id as a string and the product name as it was when
            // the version was made.
            Assert.Equal(product.Id.ToString(), version["productId"].AsString);
            Assert.Equal("Oat milk", version["name"].AsString);
        }
    }
}
