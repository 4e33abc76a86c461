/*
 * Resource dictionary whose entries are defined in its paired XAML markup.
 */
using Xamarin.Forms.Xaml;

namespace dalvetra
{
    public partial class HazeTheme : Xamarin.Forms.ResourceDictionary
    {
        public HazeTheme()
        {
            // Loads those XAML-declared entries into this dictionary.
            InitializeComponent();
        }
    }
}
