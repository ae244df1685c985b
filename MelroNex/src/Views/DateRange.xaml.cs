/*
 * Xamarin.Forms page around a Syncfusion calendar that gives year-view cells one dark color,
 * colors weekend day numbers in month view, and hands the back button to the bound view model.
 */
using System;
using System.Collections.Generic;
using MelroNex.ViewModels;
using Syncfusion.SfCalendar.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelroNex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DateRange : ContentPage
    {
        public DateRange()
        {
            InitializeComponent();
        }

        void calendar_OnYearCellLoaded(object sender, YearCellLoadedEventArgs e)
        {
            e.MonthLayoutBackgroundColor = Color.FromHex("#3D4246");
            e.BackgroundColor = Color.FromHex("#3D4246");
            e.MonthHeaderBackgroundColor = Color.FromHex("#3D4246");
            e.MonthHeaderTextColor = Color.White;
        }

        void calendar_OnMonthCellLoaded(object sender, MonthCellLoadedEventArgs e)
        {

            // Blackout dates are drawn as stripes; this is set again as each month cell loads.
            calendar.BlackoutDatesViewMode = BlackoutDatesViewMode.Stripes;

            DayOfWeek weekDay = e.Date.DayOfWeek;

            if (weekDay == DayOfWeek.Saturday)
            {
                e.TextColor = Color.Black;
            }

            // Saturday is black and Sunday red; other weekdays keep the calendar's default text
            // color.
            if (weekDay == DayOfWeek.Sunday)
            {
                e.TextColor = Color.Red;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as DateRangeViewModel).GoBack();
            // Returning true marks the press handled, so the page is not popped by default and
            // navigation is left to GoBack.
            return true;
        }
    }
}
