// Stand-in for Grial's TextMatchValidatorBehavior (UXDivers Grial UI kit): IsValid tells whether
// the entry's text equals TextToMatch (a repeated password), and follows each change of either.
// Empty and unset text count as equal.
using Xamarin.Forms;

namespace UXDivers.Grial
{
    public class TextMatchValidatorBehavior : Behavior<Entry>
    {
        public static readonly BindableProperty IsValidProperty =
            BindableProperty.Create(nameof(IsValid), typeof(bool), typeof(TextMatchValidatorBehavior), true,
                BindingMode.OneWayToSource);

        public static readonly BindableProperty TextToMatchProperty =
            BindableProperty.Create(nameof(TextToMatch), typeof(string), typeof(TextMatchValidatorBehavior), null,
                propertyChanged: (bindable, oldValue, newValue) => ((TextMatchValidatorBehavior)bindable).Validate());

        private Entry entry;

        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            set { SetValue(IsValidProperty, value); }
        }

        public string TextToMatch
        {
            get { return (string)GetValue(TextToMatchProperty); }
            set { SetValue(TextToMatchProperty, value); }
        }

        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);
            entry = bindable;
            entry.TextChanged += OnTextChanged;
            Validate();
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            bindable.TextChanged -= OnTextChanged;
            entry = null;
            base.OnDetachingFrom(bindable);
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            Validate();
        }

        private void Validate()
        {
            if (entry == null)
            {
                return;
            }
            IsValid = (entry.Text ?? "") == (TextToMatch ?? "");
        }
    }
}
