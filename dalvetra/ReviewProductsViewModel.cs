/*
 * Lists products awaiting review, reusing BaseProductListViewViewModel's loading, paging and
 * search and replacing only how a page of items is fetched. GetSomeListItems asks
 * ProductsRepository for review candidates, telling it whether the current user is an
 * administrator. It also sets TotalPages from the response's aggregation count. The page reloads
 * whenever it appears or a child page returns, and search or load failures are shown as alerts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;
using FreshMvvm;
using UXDivers.Grial;
using Newtonsoft.Json;

using MongoDB.Bson;

using dalvetra;
using dalvetra.ViewModels;
using dalvetra.ViewModels.Products;
using dalvetra.Models;
using dalvetra.Repository;
using dalvetra.Repository.Responses;

using System.Net.Http.Headers;
using Acr.UserDialogs;
using Microsoft.Extensions.Configuration;

namespace dalvetra
{
    public class ReviewProductsViewModel : BaseProductListViewViewModel
    {
        public ReviewProductsViewModel(IConfiguration configuration, ProductsRepository productsRepository) : base(configuration, productsRepository)
        {
			this.configuration = configuration;
            this.productsRepository = productsRepository;

            SearchCommand = new Command(async (obj) =>
            {
                var search = (string)obj;
                // The command parameter must be the search text as a string.
                await SearchProducts(search);
            });
        }

        protected async override Task SearchProducts(string search)
        {
            try
            {
                await base.SearchProducts(search);
            }
            catch(Exception ex)
            {
                App.ShowErrorAlert("Could not complete search. Please try again later. - " + ex.Message);
            }
        }

        public override void Init(object initData)
        {
            base.Init(initData);
        }

        public async override void ReverseInit(object returnedData)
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

        protected async override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            try
            {
                await Load();
            } 
            catch (Exception ex)
            {
                App.ShowErrorAlert(ex.Message);
            }
        }

        /// <summary>
        /// The model list is returned through an as cast, because the type parameter T is not
        /// known to be the model type here.
        /// </summary>
        protected async override Task<IList<T>> GetSomeListItems<T>(CancellationToken cancellationToken = default(CancellationToken))
        {

            // Exact, case-sensitive match on the role string; any other value, including different
            // casing, is treated as non-admin.
            var isAdmin = App.CurrentUser.Role == "administrator";

            // SearchText, Page and PageSize come from the base class, so searching and paging
            // reuse its state.
            ProductCollectionResponse response = await productsRepository.SearchProductsForReviewAsync(
                search: SearchText,
                page: Page,
                pageSize: PageSize,
                isAdminUser: isAdmin,
                cancellationToken: cancellationToken);

            IList<dalvetra.Models.Product> list = response.Products;

            // The total comes from the first aggregation entry. A null or empty aggregation counts
            // as 0 items.
            int count = response.Aggregation != null && response.Aggregation.Count > 0 ? response.Aggregation[0].Count : 0;
            // Rounds up so that a partial page still counts. For example, 45 items at PageSize 20
            // is 2.25, which gives 3 pages; 0 items gives 0 pages.
            TotalPages = (long)Math.Ceiling(count / (double)PageSize);

            // When T is not Product, the result is null rather than an exception.
            return list as IList<T>;
        }

    }
}
