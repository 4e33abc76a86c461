// Stand-in for Grial's KenBurnsLoop behaviour (UXDivers Grial UI kit): the slow zoom over a
// picture. With no screen to pace an endless animation, the picture is held at the zoomed frame
// while IsRunning is true and goes back to its own size when it stops or the behaviour is removed.
using Xamarin.Forms;

namespace UXDivers.Grial
{
    public class KenBurnsLoop : Behavior<VisualElement>
    {
        private const double ZoomedScale = 1.2;

        public static readonly BindableProperty IsRunningProperty =
            BindableProperty.Create(nameof(IsRunning), typeof(bool), typeof(KenBurnsLoop), false,
                propertyChanged: (bindable, oldValue, newValue) => ((KenBurnsLoop)bindable).Apply());

        private VisualElement view;

        public bool IsRunning
        {
            get { return (bool)GetValue(IsRunningProperty); }
            set { SetValue(IsRunningProperty, value); }
        }

        protected override void OnAttachedTo(VisualElement bindable)
        {
            base.OnAttachedTo(bindable);
            view = bindable;
            Apply();
        }

        protected override void OnDetachingFrom(VisualElement bindable)
        {
            bindable.Scale = 1;
            view = null;
            base.OnDetachingFrom(bindable);
        }

        private void Apply()
        {
            if (view != null)
            {
                view.Scale = IsRunning ? ZoomedScale : 1;
            }
        }
    }
}
