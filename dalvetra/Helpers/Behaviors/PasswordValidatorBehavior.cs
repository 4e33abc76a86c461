using Xamarin.Forms;

namespace dalvetra.Helpers.Behaviors
{
    /// <summary>
    /// Keeps IsValid up to date with PasswordHelper.IsStrongEnough as the entry's text changes.
    /// Like Grial's EmailValidatorBehavior, an empty entry is not complained about (IsValid true):
    /// whether the field is required is the page's business.
    /// </summary>
    public class PasswordValidatorBehavior : Behavior<Entry>
    {
        public static readonly BindableProperty IsValidProperty = BindableProperty.Create(
            nameof(IsValid), typeof(bool), typeof(PasswordValidatorBehavior), true, BindingMode.OneWayToSource);

        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            set { SetValue(IsValidProperty, value); }
        }

        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.TextChanged += OnTextChanged;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            bindable.TextChanged -= OnTextChanged;
            base.OnDetachingFrom(bindable);
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            IsValid = string.IsNullOrEmpty(e.NewTextValue) || PasswordHelper.IsStrongEnough(e.NewTextValue);
        }
    }
}
