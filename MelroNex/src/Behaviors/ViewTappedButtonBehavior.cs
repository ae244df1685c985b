/*
 * Lets a tap on any view run a bound command, optionally after a short shrink-and-back animation.
 * On attach the behavior adds its own TapGestureRecognizer to the view, and on detach it removes
 * it. It keeps its BindingContext equal to the view's, so a Command binding written in XAML
 * resolves against the view's view model.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace MelroNex.Behaviors
{
    public enum AnimationType
    {
        None,
        Scale
    }

    /// <summary>
    /// Makes any view a button: a tap plays the animation AnimationType names, then runs Command.
    /// </summary>
    public class ViewTappedButtonBehavior : Behavior<View>
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ViewTappedButtonBehavior));

        public static readonly BindableProperty AnimationTypeProperty = BindableProperty.Create(nameof(AnimationType), typeof(AnimationType), typeof(ViewTappedButtonBehavior), AnimationType.None);

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public AnimationType AnimationType
        {
            get => (AnimationType)GetValue(AnimationTypeProperty);
            set => SetValue(AnimationTypeProperty, value);
        }

        private View _view;
        private readonly TapGestureRecognizer _tap = new TapGestureRecognizer();

        protected override void OnAttachedTo(View view)
        {
            base.OnAttachedTo(view);
            _view = view;
            // A behavior does not inherit the view's binding context, so it is copied here and
            // again on every change. Without this copy a bound Command stays null.
            BindingContext = view.BindingContext;
            view.BindingContextChanged += OnViewBindingContextChanged;
            _tap.Tapped += OnTapped;
            view.GestureRecognizers.Add(_tap);
        }

        protected override void OnDetachingFrom(View view)
        {
            // Undoes each step of OnAttachedTo, so the recognizer and handlers are not left on the
            // view.
            view.GestureRecognizers.Remove(_tap);
            _tap.Tapped -= OnTapped;
            view.BindingContextChanged -= OnViewBindingContextChanged;
            _view = null;
            base.OnDetachingFrom(view);
        }

        private void OnViewBindingContextChanged(object sender, System.EventArgs e) => BindingContext = _view.BindingContext;

        /// <summary>
        /// The command runs only after the animation ends. With Scale that is two 50 ms steps, down
        /// to 95% and back to full size.
        /// </summary>
        private async void OnTapped(object sender, System.EventArgs e)
        {
            if (AnimationType == AnimationType.Scale)
            {
                await _view.ScaleTo(0.95, 50);
                await _view.ScaleTo(1, 50);
            }

            // With no command, or with a command whose CanExecute(null) is false, the tap only
            // plays the animation.
            if (Command?.CanExecute(null) == true)
                Command.Execute(null);
        }
    }
}
