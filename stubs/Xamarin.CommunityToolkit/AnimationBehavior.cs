// Stands in for Xamarin.CommunityToolkit's AnimationBehavior and its shake animation: the behavior hands a command to
// the bound property (OneWayToSource, as the toolkit does); running it shakes the attached view along TranslationX.
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.Behaviors")]
[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.Effects")]
[assembly: XmlnsPrefix("http://xamarin.com/schemas/2020/toolkit", "xct")]

namespace Xamarin.CommunityToolkit.Behaviors
{
    public abstract class AnimationBase : BindableObject
    {
        public static readonly BindableProperty DurationProperty = BindableProperty.Create(
            nameof(Duration), typeof(uint), typeof(AnimationBase), 300u);

        public uint Duration
        {
            get => (uint)GetValue(DurationProperty);
            set => SetValue(DurationProperty, value);
        }

        public abstract Task Animate(View view);
    }

    /// <summary>Moves the view left and right a few times, ending where it started.</summary>
    public class ShakeAnimation : AnimationBase
    {
        private static readonly double[] Steps = { 15, -15, 10, -10, 5, -5, 0 };

        public override async Task Animate(View view)
        {
            foreach (double x in Steps)
            {
                view.TranslationX = x;
                await Task.Delay((int)(Duration / Steps.Length));
            }
        }
    }

    public class AnimationBehavior : Behavior<View>
    {
        public static readonly BindableProperty AnimationTypeProperty = BindableProperty.Create(
            nameof(AnimationType), typeof(AnimationBase), typeof(AnimationBehavior), null);

        public static readonly BindableProperty AnimateCommandProperty = BindableProperty.Create(
            nameof(AnimateCommand), typeof(ICommand), typeof(AnimationBehavior), null, BindingMode.OneWayToSource,
            defaultValueCreator: b => new Command(async () => await ((AnimationBehavior)b).RunAsync()));

        private View _view;

        /// <summary>The animation to run; a shake when none is set.</summary>
        public AnimationBase AnimationType
        {
            get => (AnimationBase)GetValue(AnimationTypeProperty);
            set => SetValue(AnimationTypeProperty, value);
        }

        /// <summary>Runs the animation on the attached view.</summary>
        public ICommand AnimateCommand
        {
            get => (ICommand)GetValue(AnimateCommandProperty);
            set => SetValue(AnimateCommandProperty, value);
        }

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            _view = bindable;
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnViewBindingContextChanged;
        }

        protected override void OnDetachingFrom(View bindable)
        {
            bindable.BindingContextChanged -= OnViewBindingContextChanged;
            _view = null;
            base.OnDetachingFrom(bindable);
        }

        private void OnViewBindingContextChanged(object sender, System.EventArgs e) => BindingContext = ((BindableObject)sender).BindingContext;

        private Task RunAsync()
        {
            var view = _view;
            return view == null ? Task.CompletedTask : (AnimationType ?? new ShakeAnimation()).Animate(view);
        }
    }
}

namespace Xamarin.CommunityToolkit.Effects
{
    /// <summary>Stands in for the toolkit's IconTintColorEffect: the tint is kept as an attached value; nothing is drawn.</summary>
    public static class IconTintColorEffect
    {
        public static readonly BindableProperty TintColorProperty = BindableProperty.CreateAttached(
            "TintColor", typeof(Color), typeof(IconTintColorEffect), Color.Default);

        public static Color GetTintColor(BindableObject view) => (Color)view.GetValue(TintColorProperty);

        public static void SetTintColor(BindableObject view, Color value) => view.SetValue(TintColorProperty, value);
    }
}
