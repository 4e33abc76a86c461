/*
 * Code-behind for a XAML resource dictionary; its constructor loads the entries defined in the
 * markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using UXDivers.Grial;

namespace dalvetra
{
	public partial class BlackboardTheme : ResourceDictionary
	{
		public BlackboardTheme()
		{
			this.InitializeComponent();
		}
	}
}
