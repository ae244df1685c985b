// Stands in for Syncfusion.SfCalendar.XForms.SfCalendar: the shown month as a title, the buttons to the
// previous and next month and one plain Button per day (days outside MinDate-MaxDate disabled). With
// RangeSelection the first tapped day starts the range and the second ends it (SelectedRange); a third
// starts a new one. OnMonthCellLoaded runs for each day as it is built, as on the device.
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Syncfusion.SfCalendar.XForms
{
    public enum SelectionMode
    {
        SingleSelection,
        MultiSelection,
        RangeSelection
    }

    public enum BlackoutDatesViewMode
    {
        Default,
        Stripes
    }

    /// <summary>The days from StartDate to EndDate; EndDate is null while only the first day is chosen.</summary>
    public class SelectionRange
    {
        public SelectionRange() { }

        public SelectionRange(DateTime? startDate, DateTime? endDate)
        {
            StartDate = startDate;
            EndDate = endDate;
        }

        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
    }

    public class MonthCellLoadedEventArgs : EventArgs
    {
        public DateTime Date { get; set; }
        public Color TextColor { get; set; }
    }

    public class YearCellLoadedEventArgs : EventArgs
    {
        public Color MonthLayoutBackgroundColor { get; set; }
        public Color BackgroundColor { get; set; }
        public Color MonthHeaderBackgroundColor { get; set; }
        public Color MonthHeaderTextColor { get; set; }
    }

    /// <summary>
    /// Plain properties, not bindable ones: of these colors the stub reads only
    /// CurrentMonthTextColor, as each day's default text color, and ignores the rest.
    /// </summary>
    public class MonthViewSettings : BindableObject
    {
        public Color CurrentMonthBackgroundColor { get; set; }
        public Color CurrentMonthTextColor { get; set; }
        public Color DateSelectionColor { get; set; }
        public Color DayHeaderBackgroundColor { get; set; }
        public Color DayHeaderTextColor { get; set; }
        public Color HeaderBackgroundColor { get; set; }
        public Color HeaderTextColor { get; set; }
        public Color PreviousMonthBackgroundColor { get; set; }
        public Color SelectedDayTextColor { get; set; }
        public Color TodaySelectionBackgroundColor { get; set; }
        public Color TodaySelectionTextColor { get; set; }
        public Color TodayTextColor { get; set; }
        public Color WeekEndBackgroundColor { get; set; }
        public Color WeekEndTextColor { get; set; }
    }

    public class SfCalendar : ContentView
    {
        public static readonly BindableProperty MinDateProperty = BindableProperty.Create(
            nameof(MinDate), typeof(DateTime), typeof(SfCalendar), DateTime.MinValue, propertyChanged: (b, o, n) =>
            {
                // The calendar opens on the month where the allowed days begin.
                var calendario = (SfCalendar)b;
                if ((DateTime)n > calendario._mese.AddMonths(1).AddDays(-1))
                    calendario._mese = new DateTime(((DateTime)n).Year, ((DateTime)n).Month, 1);
                calendario.Costruisci();
            });

        public static readonly BindableProperty MaxDateProperty = BindableProperty.Create(
            nameof(MaxDate), typeof(DateTime), typeof(SfCalendar), DateTime.MaxValue, propertyChanged: Rebuild);

        public static readonly BindableProperty SelectedRangeProperty = BindableProperty.Create(
            nameof(SelectedRange), typeof(SelectionRange), typeof(SfCalendar), null, BindingMode.TwoWay, propertyChanged: Rebuild);

        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(
            nameof(SelectionMode), typeof(SelectionMode), typeof(SfCalendar), SelectionMode.SingleSelection);

        public static readonly BindableProperty ShowNavigationButtonsProperty = BindableProperty.Create(
            nameof(ShowNavigationButtons), typeof(bool), typeof(SfCalendar), false, propertyChanged: Rebuild);

        /// <summary>
        /// Only stored: the stub has no year view, so the title is a plain label that opens
        /// nothing, unlike Syncfusion's calendar.
        /// </summary>
        public static readonly BindableProperty ShowYearViewProperty = BindableProperty.Create(
            nameof(ShowYearView), typeof(bool), typeof(SfCalendar), true);

        public static readonly BindableProperty MonthViewSettingsProperty = BindableProperty.Create(
            nameof(MonthViewSettings), typeof(MonthViewSettings), typeof(SfCalendar), null, defaultValueCreator: b => new MonthViewSettings());

        private readonly StackLayout _giorni = new StackLayout { Spacing = 0 };
        private DateTime _mese = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);

        public SfCalendar()
        {
            Content = _giorni;
            Costruisci();
        }

        public event EventHandler<MonthCellLoadedEventArgs> OnMonthCellLoaded;
        /// <summary>
        /// Never raised in this stub, since no year view is ever built.
        /// </summary>
        public event EventHandler<YearCellLoadedEventArgs> OnYearCellLoaded;

        public DateTime MinDate { get => (DateTime)GetValue(MinDateProperty); set => SetValue(MinDateProperty, value); }
        public DateTime MaxDate { get => (DateTime)GetValue(MaxDateProperty); set => SetValue(MaxDateProperty, value); }
        public SelectionRange SelectedRange { get => (SelectionRange)GetValue(SelectedRangeProperty); set => SetValue(SelectedRangeProperty, value); }
        public SelectionMode SelectionMode { get => (SelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public bool ShowNavigationButtons { get => (bool)GetValue(ShowNavigationButtonsProperty); set => SetValue(ShowNavigationButtonsProperty, value); }
        public bool ShowYearView { get => (bool)GetValue(ShowYearViewProperty); set => SetValue(ShowYearViewProperty, value); }
        public MonthViewSettings MonthViewSettings { get => (MonthViewSettings)GetValue(MonthViewSettingsProperty); set => SetValue(MonthViewSettingsProperty, value); }
        /// <summary>
        /// Only stored: the stub has no blackout dates to draw in any mode.
        /// </summary>
        public BlackoutDatesViewMode BlackoutDatesViewMode { get; set; }

        private static void Rebuild(BindableObject bindable, object oldValue, object newValue) => ((SfCalendar)bindable).Costruisci();

        private bool Scelto(DateTime giorno)
        {
            var r = SelectedRange;
            if (r?.StartDate == null) return false;
            var fine = r.EndDate ?? r.StartDate;
            return giorno >= r.StartDate.Value.Date && giorno <= fine.Value.Date;
        }

        private void Costruisci()
        {
            _giorni.Children.Clear();
            // Month and day names always use it-IT here, whatever the device culture or locale the
            // real calendar would follow.
            var cultura = new CultureInfo("it-IT");
            var riga = new StackLayout { Orientation = StackOrientation.Horizontal };
            if (ShowNavigationButtons)
            {
                var prima = new Button { Text = "<", IsEnabled = _mese > MinDate };
                prima.Clicked += (s, e) => { _mese = _mese.AddMonths(-1); Costruisci(); };
                riga.Children.Add(prima);
            }
            riga.Children.Add(new Label { Text = _mese.ToString("MMMM yyyy", cultura) });
            if (ShowNavigationButtons)
            {
                var dopo = new Button { Text = ">", IsEnabled = _mese.AddMonths(1) <= MaxDate };
                dopo.Clicked += (s, e) => { _mese = _mese.AddMonths(1); Costruisci(); };
                riga.Children.Add(dopo);
            }
            _giorni.Children.Add(riga);

            for (var giorno = _mese; giorno.Month == _mese.Month; giorno = giorno.AddDays(1))
            {
                var cella = new MonthCellLoadedEventArgs { Date = giorno, TextColor = MonthViewSettings?.CurrentMonthTextColor ?? Color.Default };
                OnMonthCellLoaded?.Invoke(this, cella);
                var d = giorno;
                var bottone = new Button
                {
                    Text = giorno.ToString("ddd d", cultura) + (Scelto(giorno) ? " *" : ""),
                    TextColor = cella.TextColor,
                    IsEnabled = giorno >= MinDate.Date && giorno <= MaxDate.Date,
                };
                bottone.Clicked += (s, e) => Tocca(d);
                _giorni.Children.Add(bottone);
            }
        }

        /// <summary>
        /// MultiSelection falls to the last branch, so each tap replaces the single selected day,
        /// unlike Syncfusion, where MultiSelection keeps every tapped date selected.
        /// </summary>
        private void Tocca(DateTime giorno)
        {
            var r = SelectedRange;
            if (SelectionMode == SelectionMode.RangeSelection && r?.StartDate != null && r.EndDate == null)
                SelectedRange = giorno < r.StartDate ? new SelectionRange(giorno, r.StartDate) : new SelectionRange(r.StartDate, giorno);
            else if (SelectionMode == SelectionMode.RangeSelection)
                SelectedRange = new SelectionRange(giorno, null);
            else
                SelectedRange = new SelectionRange(giorno, giorno);
        }
    }
}
