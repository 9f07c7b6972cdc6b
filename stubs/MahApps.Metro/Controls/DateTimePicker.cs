// Stand-in for MahApps.Metro (not the real library): a DatePicker for the date and a text box for the time (HH:mm).
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    public class DateTimePicker : Control
    {
        public static readonly DependencyProperty SelectedDateTimeProperty = DependencyProperty.Register("SelectedDateTime", typeof(DateTime?), typeof(DateTimePicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((DateTimePicker)d).showValue()));

        private DatePicker _date;
        private TextBox _time;
        private bool _showing;

        static DateTimePicker()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DateTimePicker), new FrameworkPropertyMetadata(typeof(DateTimePicker)));
        }

        public DateTime? SelectedDateTime { get { return (DateTime?)GetValue(SelectedDateTimeProperty); } set { SetValue(SelectedDateTimeProperty, value); } }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _date = GetTemplateChild("PART_Date") as DatePicker;
            _time = GetTemplateChild("PART_Time") as TextBox;
            if (_date == null || _time == null)
            {
                return;
            }
            showValue();
            _date.SelectedDateChanged += (s, e) => takeValue();
            _time.LostFocus += (s, e) => takeValue();
        }

        private void showValue()
        {
            if (_date == null || _time == null)
            {
                return;
            }
            _showing = true;
            _date.SelectedDate = SelectedDateTime?.Date;
            _time.Text = SelectedDateTime?.ToString("HH:mm", CultureInfo.InvariantCulture) ?? string.Empty;
            _showing = false;
        }

        /// <summary>
        /// Date from the picker (today for a time without a date) plus the typed time; a time that does not parse
        /// keeps the previous time of day.
        /// </summary>
        private void takeValue()
        {
            if (_showing)
            {
                return;
            }
            TimeSpan time;
            bool hasTime = TimeSpan.TryParse(_time.Text, CultureInfo.InvariantCulture, out time) && time >= TimeSpan.Zero && time.TotalDays < 1;
            if (!hasTime)
            {
                time = SelectedDateTime?.TimeOfDay ?? TimeSpan.Zero;
            }
            var date = _date.SelectedDate ?? (hasTime ? DateTime.Today : (DateTime?)null);
            SetCurrentValue(SelectedDateTimeProperty, date?.Date + time);
        }
    }
}
