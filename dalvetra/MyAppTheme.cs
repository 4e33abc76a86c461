/*
 * A ResourceDictionary whose resources are filled from its paired XAML markup.
 */
using Xamarin.Forms;

namespace dalvetra
{
    public partial class MyAppTheme : ResourceDictionary
    {
        public MyAppTheme()
        {
            // Without this call the dictionary stays empty.
            InitializeComponent();
        }
    }
}
