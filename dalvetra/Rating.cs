/*
 * Draws a rating as a row of filled and empty star characters in a single label. Changing Max or
 * Value rebuilds the text through one shared handler. The label takes its colour from the theme's
 * RatingsColor resource.
 */
using System;
using Xamarin.Forms;

namespace dalvetra
{
    /// <summary>
    /// Shows Value out of Max as stars, e.g. a Value of 3.4 with a Max of 5 as "★★★☆☆". The value
    /// is rounded to the nearest whole star and kept between 0 and Max.
    /// </summary>
    public class Rating : ContentView
    {
        public static readonly BindableProperty MaxProperty = BindableProperty.Create(
            nameof(Max), typeof(int), typeof(Rating), 5, propertyChanged: OnRatingChanged);

        public static readonly BindableProperty ValueProperty = BindableProperty.Create(
            nameof(Value), typeof(double), typeof(Rating), 0d, propertyChanged: OnRatingChanged);

        private readonly Label stars;

        public Rating()
        {
            stars = new Label
            {
                FontSize = 20,
                VerticalTextAlignment = TextAlignment.Center
            };
            stars.SetDynamicResource(Label.TextColorProperty, "RatingsColor");
            Content = stars;
            UpdateStars();
        }

        public int Max
        {
            get { return (int)GetValue(MaxProperty); }
            set { SetValue(MaxProperty, value); }
        }

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// A single handler serves both properties, because either one changes the count of filled
        /// and empty stars.
        /// </summary>
        private static void OnRatingChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((Rating)bindable).UpdateStars();
        }

        private void UpdateStars()
        {
            // Returns when the label does not exist yet, such as a property change that arrives
            // before the constructor has set stars.
            if (stars == null)
            {
                return;
            }

            // A negative Max becomes 0, which gives empty text.
            int max = Math.Max(0, Max);
            // AwayFromZero rounds halves up: 2.5 gives 3 stars, not the 2 that the default
            // banker's rounding would give.
            int filled = (int)Math.Round(Value, MidpointRounding.AwayFromZero);
            // Clamps the value, so Value 7 with Max 5 gives "★★★★★" and Value -1 gives "☆☆☆☆☆".
            filled = Math.Max(0, Math.Min(max, filled));
            stars.Text = new string('★', filled) + new string('☆', max - filled);
        }
    }
}
