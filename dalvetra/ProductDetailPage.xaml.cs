/*
 * Xamarin.Forms page whose constructor builds its controls from the XAML markup.
 */
using Xamarin.Forms;

namespace dalvetra
{
    public partial class ProductDetailPage : ContentPage
    {
        public ProductDetailPage()
        {
            InitializeComponent();
        }
    }
}
