/*
 * Resource dictionary filled at construction with resources declared in its XAML.
 */
using Xamarin.Forms;

namespace dalvetra
{
    public partial class BlackSunTheme : ResourceDictionary
    {
        public BlackSunTheme()
        {
            // Without this call the dictionary stays empty.
            InitializeComponent();
        }
    }
}
