/*
 * Drives the products home list on top of BaseProductListViewViewModel. It reloads the list
 * whenever the page appears or a child page returns, adds a command that opens the product editor,
 * and routes searches through the base search. Load and the base SearchProducts are inherited.
 * This class wraps them in try/catch so that failures become alerts instead of escaping the async
 * void handlers.
 */
using System;
using System.Windows.Input;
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
using Microsoft.Extensions.Configuration;

namespace dalvetra
{
    public class ProductsHomeViewModel : BaseProductListViewViewModel
    {
        private ICommand _new;

        public ICommand NewCommand
        {
            get { return _new; }
            protected set
            {
                if (object.Equals(_new, value)) return;
                _new = value;
                RaisePropertyChanged("NewCommand");
            }
        }

        public ProductsHomeViewModel(IConfiguration configuration, ProductsRepository productsRepository) : base(configuration, productsRepository)
        {
			this.configuration = configuration;
            this.productsRepository = productsRepository;

            NewCommand = new Command(async (obj) =>
            {
                // Passes true as the init data, unlike the detail page's edit command, which
                // passes a product id.
                await CoreMethods.PushPageModel<UpsertProductViewModel>(true);
            });

            SearchCommand = new Command(async (obj) =>
            {
                // The command parameter must be the search text as a string; any other type throws
                // InvalidCastException.
                var search = (string)obj;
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
                // Reloads after any return from a child page, whatever data came back, so edits
                // and new products appear.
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
                // Runs on every appearance, including the first, so the list is always fetched
                // fresh.
                await Load();
            }
            catch (Exception ex)
            {
                App.ShowErrorAlert(ex.Message);
            }
        }
    }
}
