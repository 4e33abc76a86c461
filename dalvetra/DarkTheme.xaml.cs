/*
 * Defines a Xamarin.Forms resource dictionary whose entries come from its paired XAML markup,
 * loaded when an instance is constructed.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Xml.Schema;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Diagnostics;


namespace dalvetra
{
    public partial class DarkTheme : ResourceDictionary
    {
				
		public DarkTheme()
		{
			InitializeComponent();
		}
    }
}
