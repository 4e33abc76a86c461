/*
 * Code-behind for a XAML-defined resource dictionary.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using UXDivers.Grial;

namespace dalvetra
{
    public partial class LightTheme : ResourceDictionary
    {
        public LightTheme ()
        {
            // Loads the resources declared in the companion XAML into this dictionary.
            InitializeComponent();
        }
    }
}
