/*
 * Shows a paged, searchable list of flagged products, using the base product-list view model for
 * paging and search state. The list reloads when the page appears, but only while the app is
 * logged in, and again when a pushed page returns; either failure is shown as an error alert. Each
 * page comes from GetSomeListItems, which asks the repository for flagged products using the
 * current search text, page and page size. It also sets TotalPages from the response's aggregation
 * count.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using FreshMvvm;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.Extensions.Configuration;
using dalvetra.Models;
using dalvetra.Repository;
using dalvetra.Repository.Responses;
using dalvetra.ViewModels.Products;
using Xamarin.Forms;

namespace dalvetra
{
    public class FlaggedProductsViewModel :  BaseProductListViewViewModel
    {
        public FlaggedProductsViewModel(IConfiguration configuration, ProductsRepository productsRepository) : base(configuration, productsRepository)
        {
            this.configuration = configuration;
            this.productsRepository = productsRepository;

            // The command parameter is cast to string, not converted, so the binding must pass the
            // search text itself or null.
            SearchCommand = new Command(async (obj) =>
            {
                string search = (string)obj;
                await SearchProducts(search);
            });

            // These are set after the base constructor has run, so they are the values in place
            // when the page first binds.
            CanReviewFlagged = true;
            CanReview = false;
        }
        /// <summary>
        /// Wraps the base search so that a failure becomes an alert with the exception message
        /// appended, instead of escaping the command's async lambda.
        /// </summary>
        protected override async System.Threading.Tasks.Task SearchProducts(string search)
        {
            try
            {
                await base.SearchProducts(search);
            }
            catch (Exception ex)
            {
                App.ShowErrorAlert("Could not complete search. Please try again later. - " + ex.Message);
            }
        }
        public override void Init(object initData)
        {
            base.Init(initData);
        }

        /// <summary>
        /// This is async void and nothing awaits it, so the reload failure has to be caught here.
        /// </summary>
        public override async void ReverseInit(object returnedData)
        {
            base.ReverseInit(returnedData);
            try
            {
                await Load();
            }
            catch (Exception ex)
            {
                App.ShowErrorAlert(ex.Message);
            }
        }
        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            try
            {
                // Returns early while logged out, because the fetch below reads App.CurrentUser.
                if(!App.IsLoggedIn) {
                    return;
                }
                await Load();
            }
            catch (Exception ex)
            {
                App.ShowErrorAlert(ex.Message);
            }

        }
        protected override async System.Threading.Tasks.Task<IList<T>> GetSomeListItems<T>(CancellationToken cancellationToken = default(CancellationToken))
        {
            // Only the exact, case-sensitive role "administrator" sets the admin flag passed to
            // the repository, and App.CurrentUser must be non-null.
            bool isAdmin = App.CurrentUser.Role == "administrator";
            ProductCollectionResponse response = await productsRepository.SearchFlaggedProductsAsync(SearchText, Page, PageSize, isAdmin, cancellationToken);

            // An "as" cast: a type argument other than Product gives null, not an exception.
            IList<T> some = response.Products as IList<T>;
            // The total record count comes from the first aggregation entry; a null or empty
            // aggregation counts as zero records.
            int totalRecords = (response.Aggregation != null && response.Aggregation.Count > 0) ? response.Aggregation[0].Count : 0;
            // For example, 45 records with PageSize 20 give ceil(2.25) = 3 pages, and 0 records
            // give 0 pages.
            TotalPages = (long)Math.Ceiling((double)totalRecords / PageSize);
            
            return some;
        }
    }
}
