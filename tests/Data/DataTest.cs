/*
 * Gives the data tests one running web back end for the whole collection, and gives each test its
 * own data folder, repositories built on an in-memory configuration, and a member signed up before
 * the test runs. The folder is chosen through an environment variable read when the Realm app is
 * created, and it is deleted once the test ends. The two helpers register and log in members and
 * store products through the repository, not through the screens.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using dalvetra.Models;
using dalvetra.Repository;
using Microsoft.Extensions.Configuration;
using WebBackEnd;
using Xunit;

namespace dalvetra.Tests.Data
{
    /// <summary>The web back end at AppUrl, started once for the data tests.</summary>
    public sealed class WebBackEndFixture : IDisposable
    {
        /// <summary>
        /// Also given to the repositories as AppUrl, so what they call is this server.
        /// </summary>
        public const string Url = "http://localhost:5081/";
        public WebBackEndServer Server { get; } = WebBackEndServer.Start(Url);
        public void Dispose() => Server.Dispose();
    }

    /// <summary>
    /// Every class marked with the Data collection shares one instance of the fixture, so the
    /// server starts once.
    /// </summary>
    [CollectionDefinition("Data")]
    public class DataCollection : ICollectionFixture<WebBackEndFixture> { }

    /// <summary>
    /// Each test gets a fresh data folder, the app, the repositories and a registered, logged-in
    /// member (Member).
    /// </summary>
    [Collection("Data")]
    public abstract class DataTest : IAsyncLifetime
    {
        protected const string Password = "Secret12";
        /// <summary>
        /// A GUID in the name gives each test instance its own folder.
        /// </summary>
        protected readonly string DataDir = Path.Combine(Path.GetTempPath(), "dalvetra-data-" + Guid.NewGuid().ToString("N"));
        protected readonly WebBackEndServer Web;
        protected readonly Realms.Sync.App RealmApp;
        protected readonly ImagesRepository Images;
        protected readonly UsersRepository Users;
        protected readonly ProductsRepository Products;
        protected readonly RatingsRepository Ratings;
        protected readonly ProductVersionsRepository Versions;
        protected User Member;

        protected DataTest(WebBackEndFixture web)
        {
            Web = web.Server;
            // Set before the Realm app is created, since the app's data folder comes from this
            // variable.
            Environment.SetEnvironmentVariable("REALM_DATA_DIR", DataDir);
            RealmApp = Realms.Sync.App.Create("dalvetra-app");
            var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
            {
                ["RealmApplicationId"] = "dalvetra-app",
                ["ServiceName"] = "mongodb-atlas",
                ["DatabaseName"] = "dalvetra",
                ["AppUrl"] = WebBackEndFixture.Url,
                ["ConfirmationEmailPath"] = "api/users/{0}/confirmation-email",
                ["NumReviewsRequired"] = "2",
            }).Build();
            Images = new ImagesRepository(configuration, RealmApp);
            // Order matters: Users and Products take Images, and Ratings takes Users.
            Users = new UsersRepository(configuration, RealmApp, Images);
            Products = new ProductsRepository(configuration, RealmApp, Images);
            Ratings = new RatingsRepository(configuration, RealmApp, Users);
            Versions = new ProductVersionsRepository(configuration, RealmApp, Images);
        }

        /// <summary>
        /// Each test starts with this member registered and logged in.
        /// </summary>
        public async Task InitializeAsync() => Member = await SignUpAsync("ana@example.com");

        public Task DisposeAsync()
        {
            // Recursive delete; a test that never wrote anything may leave no folder.
            if (Directory.Exists(DataDir)) Directory.Delete(DataDir, true);
            return Task.CompletedTask;
        }

        /// <summary>Registers a member and logs in as them.</summary>
        protected async Task<User> SignUpAsync(string email)
        {
            Assert.True((await Users.RegisterUserAsync(email.Split('@')[0], email, Password, true)).Success);
            var login = await Users.LoginUserAsync(email, Password);
            Assert.True(login.Success, login.ErrorMessage);
            // The member signed up last is the one left logged in.
            return login.User;
        }

        /// <summary>Stores a product of the owner (Member by default), with a photo and thumbnail.</summary>
        protected async Task<Product> AddProductAsync(string name, string brand = "Brand", User owner = null,
            string description = null, string notes = null, bool flagged = false, bool verified = false)
        {
            // The owner defaults to Member. Image and thumbnail carry a few bytes each and are
            // tied to the product by its id string.
            var product = new Product(owner ?? Member)
            {
                Name = name, Brand = brand, Description = description, Notes = notes,
                IsFlagged = flagged, IsVerified = verified,
            };
            product.Image = new Image(owner ?? Member, product.Id.ToString()) { ImageData = new byte[] { 1, 2, 3 } };
            product.ThumbnailImage = new Image(owner ?? Member, product.Id.ToString()) { ImageData = new byte[] { 4 } };
            var response = await Products.AddProductAsync(product);
            // A failed store fails the test and shows the repository's message.
            Assert.True(response.Success, response.ErrorMessage);
            return product;
        }
    }
}
