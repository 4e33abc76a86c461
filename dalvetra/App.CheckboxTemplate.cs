/*
 * Builds, in code, the visual tree for a checkbox control template: a two-column Grid whose first
 * column stacks an unchecked circle under a checked circle with an inner fill and an icon, and
 * whose second column holds the templated content. Colors and icon size come through
 * TemplateBindings, so they resolve against the properties with those names on the templated
 * parent. Both state grids are registered by name in a name scope attached to the root, which
 * makes them findable by name.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace dalvetra
{
    public partial class App : Application
    {
        private static View CreateCheckbox()
        {
            var root = new Grid();
            INameScope nameScope = new NameScope();
            NameScope.SetNameScope(root, nameScope);

            // Both columns size to their children: column 0 fits the 26-unit circles and column 1
            // fits the presented content.
            root.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            root.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var uncheckedGrid = new Grid { StyleId = "Unchecked" };
            nameScope.RegisterName("Unchecked", uncheckedGrid);
            Grid.SetColumn(uncheckedGrid, 0);

            var uncheckedFrame = new Frame
            {
                Padding = new Thickness(0),
                CornerRadius = 13f,
                WidthRequest = 26,
                HeightRequest = 26,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HasShadow = false
            };
            uncheckedFrame.SetBinding(VisualElement.BackgroundColorProperty, new TemplateBinding("UncheckedBackgroundColor"));
            uncheckedFrame.SetBinding(Frame.OutlineColorProperty, new TemplateBinding("UncheckedBorderColor"));
            uncheckedGrid.Children.Add(uncheckedFrame);
            root.Children.Add(uncheckedGrid);

            var checkedGrid = new Grid { StyleId = "Checked" };
            nameScope.RegisterName("Checked", checkedGrid);
            // Sharing column 0 with the unchecked grid makes the two state grids overlap, and this
            // one draws on top because it is added later.
            Grid.SetColumn(checkedGrid, 0);

            var checkedFrame = new Frame
            {
                Padding = new Thickness(0),
                CornerRadius = 13f,
                WidthRequest = 26,
                HeightRequest = 26,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HasShadow = false,
                BackgroundColor = Color.Transparent
            };
            checkedFrame.SetBinding(Frame.OutlineColorProperty, new TemplateBinding("CheckedBorderColor"));

            // Inside the 26-unit ring, a 3-unit margin on each side leaves 20 units, and a corner
            // radius of 10 keeps the fill a circle concentric with the ring of radius 13.
            var checkedFill = new Frame
            {
                Margin = new Thickness(3),
                CornerRadius = 10f,
                WidthRequest = 20,
                HeightRequest = 20,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HasShadow = false
            };
            checkedFill.SetBinding(VisualElement.BackgroundColorProperty, new TemplateBinding("CheckedBackgroundColor"));
            // A transparent outline leaves only the bound fill color visible inside the ring.
            checkedFill.SetValue(Frame.OutlineColorProperty, Color.Transparent);
            checkedFrame.Content = checkedFill;
            checkedGrid.Children.Add(checkedFrame);

            var icon = new Label();
            // The glyph shown depends on the font set by the FontIconFill style, and as a dynamic
            // resource it updates if that resource changes.
            icon.SetDynamicResource(VisualElement.StyleProperty, "FontIconFill");
            icon.Text = "\uE93A";
            icon.SetBinding(Label.TextColorProperty, new TemplateBinding("IconColor"));
            icon.SetBinding(Label.FontSizeProperty, new TemplateBinding("IconFontSize"));
            icon.HorizontalOptions = LayoutOptions.Center;
            icon.VerticalOptions = LayoutOptions.Center;
            checkedGrid.Children.Add(icon);
            root.Children.Add(checkedGrid);

            // Shows the templated control's own content to the right of the circle.
            var presenter = new ContentPresenter();
            Grid.SetColumn(presenter, 1);
            presenter.VerticalOptions = LayoutOptions.Center;
            root.Children.Add(presenter);

            return root;
        }
    }
}
