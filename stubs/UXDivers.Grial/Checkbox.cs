// Stand-in for Grial's Checkbox (UXDivers Grial UI kit): a box that a tap ticks and unticks, drawn
// by the ControlTemplate that the app gives it. The template binds the six colours and sizes below
// and has a part named "Checked", which is shown only while IsChecked is true. The checkbox's own
// Content (its caption) goes into the template's ContentPresenter.
using Xamarin.Forms;

namespace UXDivers.Grial
{
    public class Checkbox : ContentView
    {
        private const string CheckedPartName = "Checked";

        public static readonly BindableProperty IsCheckedProperty =
            BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(Checkbox), false, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((Checkbox)bindable).OnIsCheckedChanged());

        public static readonly BindableProperty UncheckedBackgroundColorProperty =
            BindableProperty.Create(nameof(UncheckedBackgroundColor), typeof(Color), typeof(Checkbox), Color.Transparent);

        public static readonly BindableProperty UncheckedBorderColorProperty =
            BindableProperty.Create(nameof(UncheckedBorderColor), typeof(Color), typeof(Checkbox), Color.Gray);

        public static readonly BindableProperty CheckedBackgroundColorProperty =
            BindableProperty.Create(nameof(CheckedBackgroundColor), typeof(Color), typeof(Checkbox), Color.Accent);

        public static readonly BindableProperty CheckedBorderColorProperty =
            BindableProperty.Create(nameof(CheckedBorderColor), typeof(Color), typeof(Checkbox), Color.Accent);

        public static readonly BindableProperty IconColorProperty =
            BindableProperty.Create(nameof(IconColor), typeof(Color), typeof(Checkbox), Color.White);

        public static readonly BindableProperty IconFontSizeProperty =
            BindableProperty.Create(nameof(IconFontSize), typeof(double), typeof(Checkbox), 14d);

        private VisualElement checkedPart;

        public Checkbox()
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) => IsChecked = !IsChecked;
            GestureRecognizers.Add(tap);
        }

        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public Color UncheckedBackgroundColor
        {
            get { return (Color)GetValue(UncheckedBackgroundColorProperty); }
            set { SetValue(UncheckedBackgroundColorProperty, value); }
        }

        public Color UncheckedBorderColor
        {
            get { return (Color)GetValue(UncheckedBorderColorProperty); }
            set { SetValue(UncheckedBorderColorProperty, value); }
        }

        public Color CheckedBackgroundColor
        {
            get { return (Color)GetValue(CheckedBackgroundColorProperty); }
            set { SetValue(CheckedBackgroundColorProperty, value); }
        }

        public Color CheckedBorderColor
        {
            get { return (Color)GetValue(CheckedBorderColorProperty); }
            set { SetValue(CheckedBorderColorProperty, value); }
        }

        public Color IconColor
        {
            get { return (Color)GetValue(IconColorProperty); }
            set { SetValue(IconColorProperty, value); }
        }

        public double IconFontSize
        {
            get { return (double)GetValue(IconFontSizeProperty); }
            set { SetValue(IconFontSizeProperty, value); }
        }

        protected override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            checkedPart = GetTemplateChild(CheckedPartName) as VisualElement;
            ShowCheckedPart();
        }

        private void OnIsCheckedChanged()
        {
            ShowCheckedPart();
        }

        private void ShowCheckedPart()
        {
            if (checkedPart != null)
            {
                checkedPart.IsVisible = IsChecked;
            }
        }
    }
}
