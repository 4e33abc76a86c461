/*
 * A product list view model that pages search results into an observable List of item view models.
 * Load resets the list to page 1 under a new cancellation token, and it cancels the token of the
 * load before it. LoadMore appends the next page under that same token. GetSomeListItems is the
 * single fetch point. It also sets TotalPages, which LoadMore checks before asking for more.
 * Failures in refresh and load-more show an error alert. Refresh always clears IsRefreshing when
 * it ends.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Extensions.Configuration;
using Xamarin.Forms;
using dalvetra.Models;
using dalvetra.Repository;
using dalvetra.Repository.Responses;

namespace dalvetra.ViewModels.Products
{
    /// <summary>
    /// A searchable, paged product list. Subclasses replace GetSomeListItems to change which
    /// products are fetched; searching, paging and refreshing stay here.
    /// </summary>
    public class BaseProductListViewViewModel : BaseViewModel
    {
        protected IConfiguration configuration;
        protected ProductsRepository productsRepository;
        /// <summary>
        /// Belongs to the latest Load. Cancelling it makes any fetch still running under it drop
        /// its results in AddItems.
        /// </summary>
        private CancellationTokenSource searchCancellation;

        public BaseProductListViewViewModel(IConfiguration configuration, ProductsRepository productsRepository)
        {
            this.configuration = configuration;
            this.productsRepository = productsRepository;

            ItemSelectedCommand = new Command(async (obj) =>
            {
                // The detail page gets the product id from the tapped item, along with the two
                // review flags, bundled as a tuple.
                await CoreMethods.PushPageModel<ProductDetailViewModel>(new Tuple<string, bool, bool>((string)obj, CanReview, CanReviewFlagged));
            });

            RefreshCommand = new Command(async (obj) =>
            {
                try
                {
                    await Load();
                }
                catch (Exception ex)
                {
                    App.ShowErrorAlert(ex.Message);
                }
                finally
                {
                    // Clears the flag even when Load fails, so the list's refresh spinner stops.
                    IsRefreshing = false;
                }
            });

            // Asks for the next page only while one remains, appending it to the list.
            LoadMoreCommand = new Command(async (obj) =>
            {
                try
                {
                    // With TotalPages 0, which happens when the search found nothing, Page 1 < 0
                    // is false and no more pages are asked for.
                    if (Page < TotalPages)
                    {
                        Page++;
                        // Uses the latest load's token, so a later search cancels a page request
                        // that is still running. Before any Load there is no token, so the request
                        // cannot be cancelled.
                        await AddItems(searchCancellation == null ? CancellationToken.None : searchCancellation.Token);
                    }
                }
                catch (Exception ex)
                {
                    App.ShowErrorAlert(ex.Message);
                }
            });
        }

        #region properties
        private ObservableCollection<ProductListViewItemViewModel> _list = new ObservableCollection<ProductListViewItemViewModel>();
        public ObservableCollection<ProductListViewItemViewModel> List
        {
            get { return _list; }
            set
            {
                if (object.Equals(_list, value)) return;
                _list = value;
                RaisePropertyChanged(() => List);
            }
        }

        private string _searchText = "";
        public string SearchText
        {
            get { return _searchText; }
            set
            {
                if (object.Equals(_searchText, value)) return;
                _searchText = value;
                RaisePropertyChanged(() => SearchText);
            }
        }

        /// <summary>
        /// The 1-based page that GetSomeListItems asks for next. Load resets it to 1 and LoadMore
        /// raises it.
        /// </summary>
        public int Page { get; set; } = 1;

        public int PageSize { get; set; } = 20;

        /// <summary>
        /// Set by each fetch from the result count: 45 results at a PageSize of 20 give
        /// Ceiling(2.25) = 3.
        /// </summary>
        public long TotalPages { get; set; }

        private bool _isRefreshing;
        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set
            {
                if (object.Equals(_isRefreshing, value)) return;
                _isRefreshing = value;
                RaisePropertyChanged(() => IsRefreshing);
            }
        }

        public bool CanReview { get; set; } = true;

        public bool CanReviewFlagged { get; set; }
        #endregion

        #region commands
        public ICommand SearchCommand { get; protected set; }

        public ICommand ItemSelectedCommand { get; protected set; }

        public ICommand RefreshCommand { get; protected set; }

        public ICommand LoadMoreCommand { get; protected set; }
        #endregion

        /// <summary>
        /// A new search cancels the one before it, so a slow earlier answer cannot replace the
        /// list of a later search.
        /// </summary>
        protected virtual async Task SearchProducts(string search)
        {
            SearchText = search;
            await Load();
        }

        /// <summary>
        /// Loads the first page again. Nothing loads while nobody is logged in.
        /// </summary>
        protected virtual async Task Load()
        {
            if (!App.IsLoggedIn)
            {
                return;
            }

            // Cancelling first means the AddItems of the previous load sees a cancelled token and
            // adds nothing.
            searchCancellation?.Cancel();
            searchCancellation = new CancellationTokenSource();

            Page = 1;
            // Clearing before the fetch shows an empty list while the first page loads.
            List.Clear();
            await AddItems(searchCancellation.Token);
        }

        private async Task AddItems(CancellationToken cancellationToken)
        {
            var products = await GetSomeListItems<Product>(cancellationToken);

            // Checked after the await, because the cancellation may have come while the request
            // was running. A null result adds nothing. That also covers a T that the Products
            // collection cannot be cast to, since as then gives null.
            if (cancellationToken.IsCancellationRequested || products == null)
            {
                return;
            }

            foreach (var product in products)
            {
                List.Add(new ProductListViewItemViewModel(product, configuration));
            }
        }

        /// <summary>
        /// By default the home search: every product that matches, flagged ones only for an
        /// administrator.
        /// </summary>
        protected virtual async Task<IList<T>> GetSomeListItems<T>(CancellationToken cancellationToken = default(CancellationToken))
        {
            bool isAdmin = App.CurrentUser.Role == "administrator";
            ProductCollectionResponse response = await productsRepository.SearchProductsAsync(SearchText, Page, PageSize, isAdmin, cancellationToken);

            // The total comes from the first aggregation entry. Without one the count is 0, and
            // TotalPages becomes 0.
            int count = response.Aggregation != null && response.Aggregation.Count > 0 ? response.Aggregation[0].Count : 0;
            TotalPages = (long)Math.Ceiling(count / (double)PageSize);

            // as returns null when the products are not an IList<T>. AddItems then adds nothing.
            return response.Products as IList<T>;
        }
    }
}
