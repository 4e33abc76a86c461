using Xamarin.Forms;

namespace dalvetra
{
    /// <summary>
    /// Shows the app's name, App.AppName, in the brand block colours of the theme.
    /// </summary>
    public class BrandBlock : ContentView
    {
        public BrandBlock()
        {
            var name = new Label
            {
                Text = App.AppName,
                FontSize = 32,
                FontAttributes = FontAttributes.Bold,
                VerticalTextAlignment = TextAlignment.Center
            };
            name.SetDynamicResource(Label.TextColorProperty, "BrandBlockTextColor");

            SetDynamicResource(BackgroundColorProperty, "BrandBlockBackgroundColor");
            Content = name;
        }
    }
}
