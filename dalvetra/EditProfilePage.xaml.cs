namespace dalvetra
{
    using FFImageLoading;
    using UXDivers.Grial;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public partial class EditProfilePage : ContentPage
    {
        public EditProfilePage()
        {
            // Builds the page from its XAML markup; named XAML elements are null until this call
            // runs.
            InitializeComponent();
        }
    }
}
