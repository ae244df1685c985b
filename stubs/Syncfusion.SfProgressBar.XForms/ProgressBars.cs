// Stands in for Syncfusion.XForms.ProgressBar: SfLinearProgressBar and SfCircularProgressBar as plain views holding their values.
using Xamarin.Forms;

namespace Syncfusion.XForms.ProgressBar
{
    /// <summary>
    /// A plain View with no renderer: the values are only stored, so no track, progress, value text
    /// or indeterminate animation is drawn, unlike Syncfusion's progress bars.
    /// </summary>
    public abstract class ProgressBarBase : View
    {
        public static readonly BindableProperty MinimumProperty = BindableProperty.Create(
            nameof(Minimum), typeof(double), typeof(ProgressBarBase), 0d);

        public static readonly BindableProperty MaximumProperty = BindableProperty.Create(
            nameof(Maximum), typeof(double), typeof(ProgressBarBase), 100d);

        public static readonly BindableProperty ProgressProperty = BindableProperty.Create(
            nameof(Progress), typeof(double), typeof(ProgressBarBase), 0d);

        public static readonly BindableProperty ProgressColorProperty = BindableProperty.Create(
            nameof(ProgressColor), typeof(Color), typeof(ProgressBarBase), Color.Default);

        public static readonly BindableProperty TrackColorProperty = BindableProperty.Create(
            nameof(TrackColor), typeof(Color), typeof(ProgressBarBase), Color.Default);

        public static readonly BindableProperty IsIndeterminateProperty = BindableProperty.Create(
            nameof(IsIndeterminate), typeof(bool), typeof(ProgressBarBase), false);

        public static readonly BindableProperty ShowProgressValueProperty = BindableProperty.Create(
            nameof(ShowProgressValue), typeof(bool), typeof(ProgressBarBase), false);

        public double Minimum
        {
            get => (double)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        public double Maximum
        {
            get => (double)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        public double Progress
        {
            get => (double)GetValue(ProgressProperty);
            set => SetValue(ProgressProperty, value);
        }

        public Color ProgressColor
        {
            get => (Color)GetValue(ProgressColorProperty);
            set => SetValue(ProgressColorProperty, value);
        }

        public Color TrackColor
        {
            get => (Color)GetValue(TrackColorProperty);
            set => SetValue(TrackColorProperty, value);
        }

        public bool IsIndeterminate
        {
            get => (bool)GetValue(IsIndeterminateProperty);
            set => SetValue(IsIndeterminateProperty, value);
        }

        public bool ShowProgressValue
        {
            get => (bool)GetValue(ShowProgressValueProperty);
            set => SetValue(ShowProgressValueProperty, value);
        }
    }

    public class SfLinearProgressBar : ProgressBarBase
    {
    }

    public class SfCircularProgressBar : ProgressBarBase
    {
    }
}
