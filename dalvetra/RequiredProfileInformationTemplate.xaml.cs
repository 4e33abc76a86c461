/*
 * Xamarin.Forms content view whose only behaviour is loading its XAML-declared layout.
 */
using UXDivers.Grial;

using Xamarin.Forms;





namespace dalvetra
{
    public partial class RequiredProfileInformationTemplate : ContentView
    {
        public RequiredProfileInformationTemplate()
        {
            // Builds the controls declared in the paired XAML markup.
            InitializeComponent();
        }
    }
}
