/*
 * Code-behind for a XAML resource dictionary whose constructor loads the resources declared in its
 * markup.
 */
using dalvetra;
using UXDivers.Grial;
using GD = Xamarin.Forms.GridUnitType;
using Specific = Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace dalvetra
{
	public partial class CabernetLightTheme : global::Xamarin.Forms.ResourceDictionary
	{
		public CabernetLightTheme ()
		{
			// Populates the dictionary from the paired XAML; without this call the dictionary
			// stays empty.
			InitializeComponent ();
		}
	}
}
