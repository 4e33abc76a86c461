// Stand-in for Grial's EmailValidatorBehavior (UXDivers Grial UI kit): IsValid tells whether the
// entry holds an e-mail address, and follows each change of its text. An empty entry is not
// complained about (IsValid true); whether the field is required is the page's business.
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace UXDivers.Grial
{
    public class EmailValidatorBehavior : Behavior<Entry>
    {
        // Something without spaces or a second "@", an "@", and a domain with at least one dot.
        private static readonly Regex EmailPattern =
            new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s.]+$", RegexOptions.CultureInvariant);

        public static readonly BindableProperty IsValidProperty =
            BindableProperty.Create(nameof(IsValid), typeof(bool), typeof(EmailValidatorBehavior), true,
                BindingMode.OneWayToSource);

        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            set { SetValue(IsValidProperty, value); }
        }

        protected override void OnAttachedTo(Entry entry)
        {
            base.OnAttachedTo(entry);
            entry.TextChanged += OnTextChanged;
            Validate(entry.Text);
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnTextChanged;
            base.OnDetachingFrom(entry);
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            Validate(e.NewTextValue);
        }

        private void Validate(string text)
        {
            IsValid = string.IsNullOrEmpty(text) || EmailPattern.IsMatch(text.Trim());
        }
    }
}
