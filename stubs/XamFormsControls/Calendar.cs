// Stand-in for the XamForms.Controls calendar, which is not served here: the special dates the
// app builds and a Calendar view whose bindable properties the service screen binds. A date can
// only be chosen when it is on or after MinDate and no special date marks it unselectable.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace XamForms.Controls
{
    public class SpecialDate
    {
        public SpecialDate(DateTime date)
        {
            Date = date;
        }

        public DateTime Date { get; set; }

        public Color BackgroundColor { get; set; }

        public Color TextColor { get; set; }

        public bool Selectable { get; set; }
    }

    public class Calendar : View
    {
        public static readonly BindableProperty SpecialDatesProperty =
            BindableProperty.Create(nameof(SpecialDates), typeof(List<SpecialDate>), typeof(Calendar), null);

        public static readonly BindableProperty MinDateProperty =
            BindableProperty.Create(nameof(MinDate), typeof(DateTime?), typeof(Calendar), null);

        public static readonly BindableProperty SelectedDateProperty =
            BindableProperty.Create(nameof(SelectedDate), typeof(DateTime?), typeof(Calendar), null, BindingMode.TwoWay);

        public List<SpecialDate> SpecialDates
        {
            get => (List<SpecialDate>)GetValue(SpecialDatesProperty);
            set => SetValue(SpecialDatesProperty, value);
        }

        public DateTime? MinDate
        {
            get => (DateTime?)GetValue(MinDateProperty);
            set => SetValue(MinDateProperty, value);
        }

        public DateTime? SelectedDate
        {
            get => (DateTime?)GetValue(SelectedDateProperty);
            set => SetValue(SelectedDateProperty, value);
        }

        public event EventHandler<DateTime> DateClicked;

        public bool IsSelectable(DateTime date)
        {
            if (MinDate.HasValue && date.Date < MinDate.Value.Date)
                return false;
            var special = SpecialDates?.FirstOrDefault(d => d.Date.Date == date.Date);
            return special == null || special.Selectable;
        }

        /// <summary>What a tap on a day does: a selectable day becomes the selected date.</summary>
        public bool SelectDate(DateTime date)
        {
            if (!IsSelectable(date))
                return false;
            SelectedDate = date.Date;
            DateClicked?.Invoke(this, date.Date);
            return true;
        }
    }
}
