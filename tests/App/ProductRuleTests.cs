/*
 * Unit tests for the product view models' rules, run against the repositories of the DataTest base
 * and not through the console host. Each test wires a view model to the repositories by hand, sets
 * App.CurrentUser, then drives one step (Save, Init followed by the appearing handler, or a list
 * load) and checks the flags or alerts that step produced. The nested probe classes exist only to
 * reach protected members. Alerts are caught by replacing UserDialogs.Instance, so it must be set
 * before the command that alerts runs.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using dalvetra.Repository;
using dalvetra.Tests.Data;
using dalvetra.ViewModels.Products;
using Microsoft.Extensions.Configuration;
using Xunit;

namespace dalvetra.Tests.App
{
    /// <summary>The rules under the product jobs: Save's checks, who may delete, edit and confirm, the page count.</summary>
    public class ProductRuleTests : DataTest
    {
        /// <summary>
        /// The review threshold the detail view model and the reviews repository are given here;
        /// the list view model gets the same configuration.
        /// </summary>
        private readonly IConfiguration configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string> { ["NumReviewsRequired"] = "2" }).Build();

        public ProductRuleTests(WebBackEndFixture web) : base(web) { }

        /// <summary>
        /// Records each alert's message in order, so a test can assert the exact sequence. Loading
        /// calls do nothing, and every confirmation resolves to false, so any step that asks first
        /// is declined.
        /// </summary>
        private sealed class Dialogs : IUserDialogs
        {
            public readonly List<string> Alerts = new List<string>();
            public void Alert(string message, string title = null, string okText = null) => Alerts.Add(message);
            public void ShowLoading(string title = null, MaskType? maskType = null) { }
            public void HideLoading() { }
            public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null) => Task.FromResult(false);
        }

        /// <summary>
        /// Only exposes the protected appearing handler; the two collaborators after the products
        /// repository are passed as null.
        /// </summary>
        private sealed class UpsertProbe : UpsertProductViewModel
        {
            public UpsertProbe(ProductsRepository products) : base(products, null, null) { }
            public void Appear() => ViewIsAppearing(null, EventArgs.Empty);
        }

        private sealed class DetailProbe : ProductDetailViewModel
        {
            public DetailProbe(ProductsRepository p, ImagesRepository i, UsersRepository u, ReviewsRepository r, IConfiguration c) : base(p, i, u, r, c) { }
            public void Appear() => ViewIsAppearing(null, EventArgs.Empty);
        }

        /// <summary>
        /// Exposes the protected Load so a test can await one page load directly.
        /// </summary>
        private sealed class ListProbe : BaseProductListViewViewModel
        {
            public ListProbe(IConfiguration configuration, ProductsRepository products) : base(configuration, products) { }
            public Task LoadAsync() => Load();
        }

        /// <summary>
        /// The two long brands differ by one character: the longer trips the length check, while
        /// the shorter passes it and the empty name is reported instead. A source without a scheme
        /// is reported as missing, not as malformed.
        /// </summary>
        [Theory]
        [InlineData("", "Oats", "https://acme.example", "Brand is required.")]
        [InlineData("BBBBBBBBBBBBBBBBBBBBBBBBBBBBBBB", "Oats", "https://acme.example", "Brand must be less than 30 characters.")]
        [InlineData("BBBBBBBBBBBBBBBBBBBBBBBBBBBBBB", "", "https://acme.example", "Name is required.")]
        [InlineData("Acme", "Oats", "", "Source is required.")]
        [InlineData("Acme", "Oats", "acme.example/oats", "Source is required.")]
        public void Save_StopsAtTheFirstMissingOrBadField(string brand, string name, string source, string alert)
        {
            var dialogs = new Dialogs();
            // Must be set before Execute, since the alert goes through UserDialogs.Instance at the
            // moment Save runs.
            UserDialogs.Instance = dialogs;

            // The repositories are null, which works only because every case fails validation
            // before anything is stored; one alert per case proves Save stops at the first
            // failure.
            new UpsertProductViewModel(null, null, null) { Brand = brand, Name = name, Source = source }.SaveCommand.Execute(null);

            Assert.Equal(new[] { alert }, dialogs.Alerts);
        }

        /// <summary>
        /// Rows read role, is the viewer the creator, is the product new, expected flag: an
        /// administrator may delete any stored product but not one still being created, and a plain
        /// user only their own.
        /// </summary>
        [Theory]
        [InlineData("administrator", false, true, false)]
        [InlineData("administrator", false, false, true)]
        [InlineData("user", true, false, true)]
        [InlineData("user", false, false, false)]
        public async Task CanDeleteProduct_AnExistingProduct_ByItsCreatorOrAnAdministrator(string role, bool creator, bool isNew, bool canDelete)
        {
            // SignUpAsync logs in as the new member, so CurrentUser is set back to Member
            // afterwards.
            var other = await SignUpAsync("ben@example.com");
            var product = await AddProductAsync("Oats", owner: creator ? Member : other);
            // The role is changed only on the in-memory User, which is the object the view model
            // reads through CurrentUser.
            Member.Role = role;
            dalvetra.App.CurrentUser = Member;
            var upsert = new UpsertProbe(Products);

            // A null id makes the view model treat the product as new; otherwise the stored
            // product is looked up by id.
            upsert.Init(isNew ? null : product.Id.ToString());
            // The flag is only read after the appearing handler has run, which the test relies on.
            upsert.Appear();

            Assert.Equal(canDelete, upsert.CanDeleteProduct);
        }

        /// <summary>
        /// The creator may edit but not confirm; another member may confirm only if the list
        /// allowed it and they are not already a reviewer.
        /// </summary>
        [Theory]
        [InlineData("creator", true, true, false)]
        [InlineData("other", true, false, true)]
        [InlineData("reviewer", true, false, false)]
        [InlineData("other", false, false, false)]
        public async Task Detail_EditsOnlyForTheCreator_ConfirmsOnlyForOthersOnce(string viewer, bool listCanReview, bool canEdit, bool canReview)
        {
            var other = await SignUpAsync("ben@example.com");
            var product = await AddProductAsync("Oats");
            // The reviewer is added in memory and then persisted, so the detail view model sees it
            // when it loads the product.
            product.Reviewers.Add(other);
            await Products.UpdateProductAsync(product);
            // The "other" case signs up a third member who is neither creator nor reviewer.
            dalvetra.App.CurrentUser = viewer == "creator" ? Member : viewer == "reviewer" ? other : await SignUpAsync("cy@example.com");
            var detail = new DetailProbe(Products, Images, Users, new ReviewsRepository(configuration, RealmApp, Products), configuration);

            // The tuple carries the id, whether the list allowed reviewing, and a third flag
            // passed as false in every case.
            detail.Init(Tuple.Create(product.Id.ToString(), listCanReview, false));
            detail.Appear();

            Assert.Equal((canEdit, canReview), (detail.CanEdit, detail.CanReview));
        }

        /// <summary>
        /// Pages are counted by rounding up: 0 products give 0 pages, 20 give 1, 21 give 2. The
        /// first load holds at most one page, so the list count is min(products, 20).
        /// </summary>
        [Theory]
        [InlineData(0, 0)]
        [InlineData(20, 1)]
        [InlineData(21, 2)]
        public async Task TotalPages_CountsEveryStartedPageOfTwenty(int products, long pages)
        {
            for (var i = 0; i < products; i++)
            {
                await AddProductAsync("Oats " + i);
            }
            // The list loads as a logged-in member, so both statics are set before Load.
            dalvetra.App.IsLoggedIn = true;
            dalvetra.App.CurrentUser = Member;
            var list = new ListProbe(configuration, Products);

            await list.LoadAsync();

            Assert.Equal((pages, Math.Min(products, 20)), (list.TotalPages, list.List.Count));
        }
    }
}
