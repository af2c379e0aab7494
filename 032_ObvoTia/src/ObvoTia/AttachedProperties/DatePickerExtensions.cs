/*
 * Turns the attached MinDate and MaxDate values into blackout ranges on a DatePicker, so days
 * before the minimum and after the maximum cannot be picked. Each bound keeps the
 * CalendarDateRange it added in its own private attached property on the same picker. The change
 * callbacks read that slot to decide whether to add a new range, move the existing one, or remove
 * it and clear the slot. Targets that are not a DatePicker are ignored.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ObvoTia.AttachedProperties
{
    public class DatePickerExtensions
    {
        /// <summary>
        /// Registered with a null default; setting it in XAML or through SetMinDate runs
        /// MinDateChanged on the target.
        /// </summary>
        public static readonly DependencyProperty MinDateProperty =
            DependencyProperty.RegisterAttached("MinDate", typeof(DateTime?), typeof(DatePickerExtensions),
                new FrameworkPropertyMetadata(null, new PropertyChangedCallback(MinDateChanged)));

        /// <summary>
        /// Holds the blackout range created for MinDate. A change to it does not call
        /// MinDateChanged.
        /// </summary>
        private static readonly DependencyProperty MinCalendarDateRangeProperty =
            DependencyProperty.RegisterAttached("MinCalendarDateRange", typeof(CalendarDateRange), typeof(DatePickerExtensions),
                new FrameworkPropertyMetadata(null));

        public static DateTime? GetMinDate(DependencyObject dp)
        {
            // Returns null while the property is unset, because the default is null.
            return (dp.GetValue(MinDateProperty) as DateTime?);
        }

        public static void SetMinDate(DependencyObject dp, DateTime? value)
        {
            dp.SetValue(MinDateProperty, value);
        }

        private static void MinDateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var datePicker = d as DatePicker;
            if (datePicker == null)
            {
                return;
            }
            // A null new value means the bound was cleared and leads to the removal branch below.
            var minDate = e.NewValue as DateTime?;
            var minCalendarDateRange = GetMinCalendarDateRange(d);
            if (minDate.HasValue)
            {
                // The blackout ends one day before the minimum, so the minimum itself stays
                // selectable; a MinDate of DateTime.MinValue makes AddDays throw
                // ArgumentOutOfRangeException.
                var justBeforeMinDate = minDate.Value.AddDays(-1);
                // Only the first non-null MinDate adds a range; later values reuse the stored one,
                // so repeated changes do not stack extra ranges in BlackoutDates.
                if (minCalendarDateRange == null)
                {
                    minCalendarDateRange = new CalendarDateRange(DateTime.MinValue, justBeforeMinDate);
                    datePicker.BlackoutDates.Add(minCalendarDateRange);
                    SetMinCalendarDateRange(d, minCalendarDateRange);
                }
                // Reached for both new and existing ranges; for an existing one this moves its end
                // to follow the new MinDate.
                minCalendarDateRange.End = justBeforeMinDate;
            }
            else
            {
                // Clearing a MinDate that had no stored range finds nothing and does nothing.
                if (minCalendarDateRange != null)
                {
                    datePicker.BlackoutDates.Remove(minCalendarDateRange);
                    // Emptying the slot lets a later MinDate create and add a fresh range.
                    SetMinCalendarDateRange(d, null);
                }
            }
        }

        private static CalendarDateRange GetMinCalendarDateRange(DependencyObject dp)
        {
            return (dp.GetValue(MinCalendarDateRangeProperty) as CalendarDateRange);
        }

        private static void SetMinCalendarDateRange(DependencyObject dp, CalendarDateRange value)
        {
            dp.SetValue(MinCalendarDateRangeProperty, value);
        }

        /// <summary>
        /// Mirrors MinDate: the range it manages runs from the day after MaxDate up to
        /// DateTime.MaxValue.
        /// </summary>
        public static readonly DependencyProperty MaxDateProperty =
           DependencyProperty.RegisterAttached("MaxDate", typeof(DateTime?), typeof(DatePickerExtensions),
               new FrameworkPropertyMetadata(null, new PropertyChangedCallback(MaxDateChanged)));

        /// <summary>
        /// Private per-picker slot for the range that MaxDateChanged added; it has no change
        /// callback.
        /// </summary>
        private static readonly DependencyProperty MaxCalendarDateRangeProperty =
            DependencyProperty.RegisterAttached("MaxCalendarDateRange", typeof(CalendarDateRange), typeof(DatePickerExtensions),
                new FrameworkPropertyMetadata(null));

        public static DateTime? GetMaxDate(DependencyObject dp)
        {
            return (dp.GetValue(MaxDateProperty) as DateTime?);
        }

        public static void SetMaxDate(DependencyObject dp, DateTime? value)
        {
            dp.SetValue(MaxDateProperty, value);
        }

        private static void MaxDateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var datePicker = d as DatePicker;
            if (datePicker == null)
            {
                return;
            }
            var maxDate = e.NewValue as DateTime?;
            var maxCalendarDateRange = GetMaxCalendarDateRange(d);
            if (maxDate.HasValue)
            {
                // Starting one day later keeps MaxDate itself selectable; a MaxDate of
                // DateTime.MaxValue makes AddDays throw ArgumentOutOfRangeException.
                var justAfterMaxDate = maxDate.Value.AddDays(1);
                if (maxCalendarDateRange == null)
                {
                    maxCalendarDateRange = new CalendarDateRange(justAfterMaxDate, DateTime.MaxValue);
                    datePicker.BlackoutDates.Add(maxCalendarDateRange);
                    SetMaxCalendarDateRange(d, maxCalendarDateRange);
                }
                // For a range stored by an earlier change, this moves its start to follow the new
                // MaxDate.
                maxCalendarDateRange.Start = justAfterMaxDate;
            }
            else
            {
                if (maxCalendarDateRange != null)
                {
                    datePicker.BlackoutDates.Remove(maxCalendarDateRange);
                    SetMaxCalendarDateRange(d, null);
                }
            }
        }

        private static CalendarDateRange GetMaxCalendarDateRange(DependencyObject dp)
        {
            return (dp.GetValue(MaxCalendarDateRangeProperty) as CalendarDateRange);
        }

        private static void SetMaxCalendarDateRange(DependencyObject dp, CalendarDateRange value)
        {
            dp.SetValue(MaxCalendarDateRangeProperty, value);
        }
    }

}
