/*
 * Handles menu list selection: hides the flyout, runs the chosen entry's command with the entry as
 * its parameter, and then clears the selection.
 */
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace dalvetra
{
  public partial class MainMenuPage : ContentPage
  {
    public MainMenuPage()
    {
      InitializeComponent();
    }

    void menuListview_ItemSelected(object sender, SelectedItemChangedEventArgs e)
    {
      var listview = (ListView)sender;
      MenuEntry menuEntry = (MenuEntry)listview.SelectedItem;
      if (menuEntry != null)
      {
        ICommand command = menuEntry.Command;

        if (command.CanExecute(menuEntry))
        {
          ((FlyoutPage)this.Parent).IsPresented = false;
          command.Execute(menuEntry);
          // Clearing raises ItemSelected again with a null item, which the null check skips, and
          // lets the same entry be chosen again.
          listview.SelectedItem = null;
        }
      }
    }
  }
}
