/*
 * Holds a minimum date, a maximum date and an integer interval as bindable properties on a
 * behavior for a DatePicker, so XAML or bindings can set them. Each instance starts with a window
 * from its creation time to 90 days ahead, and the interval keeps its registered default of 15.
 */
using System;
using Xamarin.Forms;

namespace Lorveza.Com.THS.Behaviors
{
    public class DateTimePickerToControlBehavior : Behavior<DatePicker>
    {
        public DateTimePickerToControlBehavior()
        {
            // The minimum keeps the time of day, but the maximum is cut to midnight: an instance
            // created at 14:30 gets today at 14:30 and midnight 90 days later.
            MinimumDate = DateTime.Now;
            MaximumDate = DateTime.Now.Date.AddDays(90);
        }

        /// <summary>
        /// The DateTime.Now default is read once, when the type is first initialised, so the
        /// constructor supplies the current value for each instance.
        /// </summary>
        public static readonly BindableProperty MinimumDateProperty =
            BindableProperty.Create("MinimumDate", typeof(DateTime), typeof(DateTimePickerToControlBehavior), DateTime.Now,
                                        propertyChanged: (bindable, oldValue, newValue) => ((DateTimePickerToControlBehavior)bindable).MinimumDate = (DateTime)newValue);
        public DateTime MinimumDate
        {
            get { return (DateTime)GetValue(MinimumDateProperty); }
            set { SetValue(MinimumDateProperty, value); }
        }

        public static readonly BindableProperty MaximumDateProperty =
            BindableProperty.Create("MaximumDate", typeof(DateTime), typeof(DateTimePickerToControlBehavior), DateTime.Now,
                                        propertyChanged: (bindable, oldValue, newValue) => ((DateTimePickerToControlBehavior)bindable).MaximumDate = (DateTime)newValue);
        public DateTime MaximumDate
        {
            get { return (DateTime)GetValue(MaximumDateProperty); }
            set { SetValue(MaximumDateProperty, value); }
        }

        public static readonly BindableProperty IntervalProperty =
            BindableProperty.Create("Interval", typeof(int), typeof(DateTimePickerToControlBehavior), 15,
                                        propertyChanged: (bindable, oldValue, newValue) => ((DateTimePickerToControlBehavior)bindable).Interval = (int)newValue);
        public int Interval
        {
            get { return (int)GetValue(IntervalProperty); }
            set { SetValue(IntervalProperty, value); }
        }

    }
}
