// Stands in for Lottie.Forms.AnimationView: a plain Xamarin.Forms view that names its animation file; nothing is drawn.
using Xamarin.Forms;

namespace Lottie.Forms
{
    public enum RepeatMode
    {
        Infinite,
        Restart,
        Reverse
    }

    public class AnimationView : View
    {
        public static readonly BindableProperty AnimationProperty = BindableProperty.Create(
            nameof(Animation), typeof(string), typeof(AnimationView), null);

        public static readonly BindableProperty AutoPlayProperty = BindableProperty.Create(
            nameof(AutoPlay), typeof(bool), typeof(AnimationView), true);

        public static readonly BindableProperty RepeatModeProperty = BindableProperty.Create(
            nameof(RepeatMode), typeof(RepeatMode), typeof(AnimationView), RepeatMode.Restart);

        public static readonly BindableProperty RepeatCountProperty = BindableProperty.Create(
            nameof(RepeatCount), typeof(int), typeof(AnimationView), 0);

        public static readonly BindableProperty SpeedProperty = BindableProperty.Create(
            nameof(Speed), typeof(float), typeof(AnimationView), 1f);

        /// <summary>The animation's file name (e.g. "waiting-forbici.json").</summary>
        public string Animation
        {
            get => (string)GetValue(AnimationProperty);
            set => SetValue(AnimationProperty, value);
        }

        public bool AutoPlay
        {
            get => (bool)GetValue(AutoPlayProperty);
            set => SetValue(AutoPlayProperty, value);
        }

        public RepeatMode RepeatMode
        {
            get => (RepeatMode)GetValue(RepeatModeProperty);
            set => SetValue(RepeatModeProperty, value);
        }

        public int RepeatCount
        {
            get => (int)GetValue(RepeatCountProperty);
            set => SetValue(RepeatCountProperty, value);
        }

        public float Speed
        {
            get => (float)GetValue(SpeedProperty);
            set => SetValue(SpeedProperty, value);
        }

        private bool? _playing;

        /// <summary>Playing: by AutoPlay until PlayAnimation/StopAnimation say otherwise.</summary>
        public bool IsAnimating => _playing ?? AutoPlay;

        /// <summary>
        /// Only sets the flag and raises IsAnimating's change, whereas the library's view also
        /// drives the native animation.
        /// </summary>
        public void PlayAnimation()
        {
            _playing = true;
            OnPropertyChanged(nameof(IsAnimating));
        }

        public void StopAnimation()
        {
            _playing = false;
            OnPropertyChanged(nameof(IsAnimating));
        }
    }
}
