/*
 * A tappable row of star labels for choosing a rating. Changing the count, spacing, height or font
 * size rebuilds every label through BuildItems. Changing the selection only resets each label's
 * text through UpdateItems. Each label has a tap recognizer that writes its 1-based position to
 * SelectedPosition, a two-way property, so a tap also reaches a bound view model.
 */
using Xamarin.Forms;

namespace dalvetra
{
    /// <summary>
    /// A row of NumberOfItems stars. Tapping the k-th star (counted from 1) sets SelectedPosition
    /// to k; the stars up to SelectedPosition are shown filled.
    /// </summary>
    public class RatingSlider : ContentView
    {
        public static readonly BindableProperty NumberOfItemsProperty = BindableProperty.Create(
            nameof(NumberOfItems), typeof(int), typeof(RatingSlider), 5, propertyChanged: OnItemsChanged);

        /// <summary>
        /// TwoWay by default, so a star tapped here is pushed back to the bound source without a
        /// mode set in XAML.
        /// </summary>
        public static readonly BindableProperty SelectedPositionProperty = BindableProperty.Create(
            nameof(SelectedPosition), typeof(int), typeof(RatingSlider), 0, BindingMode.TwoWay,
            propertyChanged: OnSelectionChanged);

        public static readonly BindableProperty ItemSpacingProperty = BindableProperty.Create(
            nameof(ItemSpacing), typeof(double), typeof(RatingSlider), 0d, propertyChanged: OnItemsChanged);

        /// <summary>
        /// -1 passes through to each label's HeightRequest, where -1 leaves the height to the
        /// layout.
        /// </summary>
        public static readonly BindableProperty ItemHeightProperty = BindableProperty.Create(
            nameof(ItemHeight), typeof(double), typeof(RatingSlider), -1d, propertyChanged: OnItemsChanged);

        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(
            nameof(FontSize), typeof(double), typeof(RatingSlider), 20d, propertyChanged: OnItemsChanged);

        /// <summary>
        /// Holds the star labels in order. UpdateItems relies on child i being the star at position
        /// i + 1.
        /// </summary>
        private readonly StackLayout items;

        public RatingSlider()
        {
            items = new StackLayout { Orientation = StackOrientation.Horizontal };
            Content = items;
            BuildItems();
        }

        public int NumberOfItems
        {
            get { return (int)GetValue(NumberOfItemsProperty); }
            set { SetValue(NumberOfItemsProperty, value); }
        }

        public int SelectedPosition
        {
            get { return (int)GetValue(SelectedPositionProperty); }
            set { SetValue(SelectedPositionProperty, value); }
        }

        public double ItemSpacing
        {
            get { return (double)GetValue(ItemSpacingProperty); }
            set { SetValue(ItemSpacingProperty, value); }
        }

        public double ItemHeight
        {
            get { return (double)GetValue(ItemHeightProperty); }
            set { SetValue(ItemHeightProperty, value); }
        }

        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        /// <summary>
        /// Any change in layout or size rebuilds all stars. It does not just restyle the existing
        /// ones.
        /// </summary>
        private static void OnItemsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((RatingSlider)bindable).BuildItems();
        }

        private static void OnSelectionChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((RatingSlider)bindable).UpdateItems();
        }

        /// <summary>
        /// Rebuilds the labels from scratch, then applies the current selection. A NumberOfItems of
        /// 0 or less leaves the row empty.
        /// </summary>
        private void BuildItems()
        {
            // Returns when the layout does not exist yet, such as a property callback that arrives
            // before the constructor has created it.
            if (items == null)
            {
                return;
            }

            items.Children.Clear();
            items.Spacing = ItemSpacing;

            for (int i = 1; i <= NumberOfItems; i++)
            {
                // The loop variable is copied, because the tap lambdas would otherwise all share
                // one variable and see its final value, NumberOfItems + 1.
                int position = i;
                var item = new Label
                {
                    FontSize = FontSize,
                    HeightRequest = ItemHeight,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                item.SetDynamicResource(Label.TextColorProperty, "RatingsColor");

                var tap = new TapGestureRecognizer();
                // Only sets the property. The redraw follows from OnSelectionChanged.
                tap.Tapped += (sender, e) => SelectedPosition = position;
                item.GestureRecognizers.Add(tap);

                items.Children.Add(item);
            }

            // New labels start blank, so the selection must be applied after each rebuild.
            UpdateItems();
        }

        /// <summary>
        /// Fills the stars whose index is below SelectedPosition. With 5 stars and position 3,
        /// indices 0 to 2 get "★" and 3 to 4 get "☆". A position of 0 or less shows all empty, and
        /// one above the count shows all filled.
        /// </summary>
        private void UpdateItems()
        {
            if (items == null)
            {
                return;
            }

            for (int i = 0; i < items.Children.Count; i++)
            {
                ((Label)items.Children[i]).Text = i < SelectedPosition ? "★" : "☆";
            }
        }
    }
}
