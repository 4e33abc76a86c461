/*
 * Runs a load-more command when a ListView shows the last item of its ItemsSource. It starts
 * handling the list's ItemAppearing when attached and stops when detached. It copies the list's
 * binding context, then copies it again each time that context changes. The ItemsSource must be an
 * IList; other sources never trigger a load.
 */
using System.Collections;
using System.Windows.Input;
using Xamarin.Forms;

namespace dalvetra.Helpers.Behaviors
{
    /// <summary>
    /// Runs LoadMoreCommand when the list shows the last item of its ItemsSource, if the command
    /// can run. The behaviour takes the list's binding context, so LoadMoreCommand can be bound to
    /// the page's view model.
    /// </summary>
    public class ListViewinfiniteScroll : Behavior<ListView>
    {
        public static readonly BindableProperty LoadMoreCommandProperty = BindableProperty.Create(
            nameof(LoadMoreCommand), typeof(ICommand), typeof(ListViewinfiniteScroll), null);

        public ICommand LoadMoreCommand
        {
            get { return (ICommand)GetValue(LoadMoreCommandProperty); }
            set { SetValue(LoadMoreCommandProperty, value); }
        }

        public ListView AssociatedObject { get; private set; }

        protected override void OnAttachedTo(ListView bindable)
        {
            base.OnAttachedTo(bindable);

            AssociatedObject = bindable;
            // The behaviour takes the list's current context here, so a binding on LoadMoreCommand
            // resolves against the list's view model from the start.
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnListViewBindingContextChanged;
            bindable.ItemAppearing += OnItemAppearing;
        }

        protected override void OnDetachingFrom(ListView bindable)
        {
            // Unhooking both handlers stops a detached list from keeping this behaviour alive or
            // firing its command.
            bindable.BindingContextChanged -= OnListViewBindingContextChanged;
            bindable.ItemAppearing -= OnItemAppearing;
            AssociatedObject = null;

            base.OnDetachingFrom(bindable);
        }

        private void OnListViewBindingContextChanged(object sender, System.EventArgs e)
        {
            // Keeps LoadMoreCommand's binding following the list when the page swaps view models.
            BindingContext = AssociatedObject.BindingContext;
        }

        private void OnItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            var items = AssociatedObject?.ItemsSource as IList;
            // Only the last item counts, compared with object.Equals: in a list of 20 rows,
            // showing row 20 runs the command and rows 1 to 19 do not. An empty list never runs
            // it.
            if (items != null && items.Count > 0 && Equals(e.Item, items[items.Count - 1]) &&
                LoadMoreCommand != null && LoadMoreCommand.CanExecute(null))
            {
                LoadMoreCommand.Execute(null);
            }
        }
    }
}
