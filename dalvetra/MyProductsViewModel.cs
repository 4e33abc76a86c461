/*
 * Lists the signed-in user's own products in pages, with search and a command that opens the
 * product editor for a new item. The list reloads on appearance, only while logged in, and when a
 * pushed page such as the editor returns. GetSomeListItems queries the repository by search text,
 * user id, page and page size, and sets TotalPages from the aggregation count. If the query is
 * cancelled or fails, it returns an empty list instead of throwing, and it shows an alert for
 * failures other than cancellation.
 */
using FreshMvvm;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Input;

using dalvetra.Models;
using dalvetra.Repository;
using dalvetra.Repository.Responses;
using dalvetra.ViewModels.Products;
using Xamarin.Forms;

namespace dalvetra
{
    public class MyProductsViewModel : BaseProductListViewViewModel
    {
       ICommand _NewCommand;
		public ICommand NewCommand
		{
			get { return _NewCommand; }
			protected set
			{
				if (Equals(_NewCommand, value)) { return; }
				_NewCommand = value;
				RaisePropertyChanged("NewCommand");
			}

		}
		
        CancellationTokenSource cancellationTokenSource;
        public MyProductsViewModel(IConfiguration configuration, ProductsRepository productsRepository) : base(configuration, productsRepository)
        {
            this.configuration = configuration;
            this.productsRepository = productsRepository;            

            NewCommand = new Command(async (obj) =>
            {
                 // Passes true as init data to the editor page. When the editor pops back,
                 // ReverseInit reloads this list.
                 await CoreMethods.PushPageModel<UpsertProductViewModel>(true);
            });

            SearchCommand = new Command(async (obj) =>
            {

                // The parameter is cast directly, so the bound command parameter must be a string
                // or null.
                string search = (string)obj;
                await SearchProducts(search);

            });

        }

        /// <summary>
        /// Turns a search failure into an alert with the exception message appended, so nothing
        /// escapes the async command lambda.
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

        public override async void ReverseInit(object returnedData)
        {
            // This method is async void, so reload errors are caught here rather than by a caller.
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
               // Returns early while logged out, because the fetch reads App.CurrentUser.Id.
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
        
        protected override async System.Threading.Tasks.Task<IList<T>> GetSomeListItems<T>
        (CancellationToken cancellationToken = default(CancellationToken))
        {
        	IList<T> some;
            try
            {

                bool isAdmin = App.CurrentUser.Role == "administrator";
                // The current user's id is sent as a string to restrict results to that user,
                // together with the administrator flag.
                dalvetra.Repository.Responses.ProductCollectionResponse response = await productsRepository.SearchUserProductsAsync(SearchText, App.CurrentUser.Id.ToString(), Page, PageSize, isAdmin, cancellationToken);

                // The model list is given the generic type by an "as" cast below, which gives
                // null if the two differ.
                IList<dalvetra.Models.Product> products = response.Products;
                // A null or empty aggregation gives zero records, and therefore zero pages.
                int totalRecords = (response.Aggregation != null && response.Aggregation.Count > 0) ? response.Aggregation[0].Count : 0;
                // For example, 41 records with PageSize 10 give ceil(4.1) = 5 pages.
                TotalPages = (long)Math.Ceiling((double)totalRecords / PageSize);
                some = products as IList<T>;
            }
            catch (OperationCanceledException)
            {
                // Cancellation yields an empty page with no alert, so an abandoned search stays
                // silent.
                some = new List<T>();
            }
            catch (Exception ex)
            {
                App.ShowErrorAlert("Error searching. Please try again later. - " + ex.Message);
                // Other failures show an alert and still return an empty list, so the base class
                // receives no items rather than an exception.
                some = new List<T>();
            }
            return some;
        }

    }
}
