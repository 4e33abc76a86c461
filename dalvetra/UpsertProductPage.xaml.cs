using System.ComponentModel;
using System.Windows.Input;
using Xamarin.Forms;
using dalvetra.Models;

namespace dalvetra
{
    public partial class UpsertProductPage : ContentPage
    {
        private UpsertProductViewModel viewModel;
        private string searchedBrand;
        private string pickedBrand;

        public UpsertProductPage()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (viewModel != null)
            {
                viewModel.PropertyChanged -= ViewModel_PropertyChanged;
            }

            viewModel = BindingContext as UpsertProductViewModel;

            if (viewModel != null)
            {
                viewModel.PropertyChanged += ViewModel_PropertyChanged;
            }
        }

        /// <summary>
        /// Asks the view model for the brands that match the typed brand text. Nothing is asked
        /// for an empty text, for the brand the product was loaded with, or for a brand just
        /// picked from the suggestions; those hide the suggestions.
        /// </summary>
        void OnBrandTextChanged(object sender, TextChangedEventArgs e)
        {
            if (viewModel == null)
            {
                return;
            }

            string text = e.NewTextValue == null ? "" : e.NewTextValue;
            if (text.Length == 0 || text == pickedBrand || text == viewModel.Product?.Brand)
            {
                searchedBrand = null;
                viewModel.ShowTypeAhead = false;
                return;
            }

            searchedBrand = text;
            ICommand c = viewModel.BrandTextChangeCommand;
            if (c != null && c.CanExecute(text))
            {
                c.Execute(text);
            }
        }

        /// <summary>
        /// A picked suggestion becomes the brand, and the suggestions are hidden.
        /// </summary>
        void OnBrandSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var brand = e.SelectedItem as Brand;
            if (brand == null || viewModel == null)
            {
                return;
            }

            pickedBrand = brand.Name;
            viewModel.ShowTypeAhead = false;
            viewModel.Brand = brand.Name;
            brandSuggestions.SelectedItem = null;
        }

        /// <summary>
        /// The suggestions show when they arrive for the brand text still typed and there is at
        /// least one.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(UpsertProductViewModel.Brands))
            {
                return;
            }

            viewModel.ShowTypeAhead = searchedBrand != null && searchedBrand == viewModel.Brand &&
                viewModel.Brands != null && viewModel.Brands.Count > 0;
        }
    }
}
