// Stand-in for Syncfusion.SfCalendar.XForms (Syncfusion Essential Studio for Xamarin, not served here):
// the calendar's appointment type, base of the app's AppointmentBase.
namespace Syncfusion.SfCalendar.XForms
{
    using System;
    using System.Collections.ObjectModel;
    using Xamarin.Forms;

    public class CalendarInlineEvent
    {
        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public string Subject { get; set; }

        public Color Color { get; set; }
    }

    public class CalendarEventCollection : ObservableCollection<CalendarInlineEvent>
    {
    }
}
