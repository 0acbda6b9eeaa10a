/*
 * Wraps the four appointment kinds (Event, SingleAppointment, InstructorDate and
 * PracticalTrainingUnit) as Syncfusion calendar inline events. Each typed constructor copies the
 * key, the texts and the times from its source, records the kind in Type, keeps the source in Data
 * and picks a colour from App.AppConfiguration. The display properties DateString,
 * DateStringDashboard, CategoryString and CategoryColor then branch on Type to build localized
 * labels and colours. Data turns a JObject left by JSON deserialization back into the typed source
 * on first read, so Type must already be set by then. Equality and hashing compare the times in
 * UTC, Description and Key.
 */
using System;
using AppTrainer.Localization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Syncfusion.SfCalendar.XForms;
using Xamarin.Forms;

namespace AppTrainer.VOs
{
    /// <summary>
    /// StartTime, EndTime, Subject and Color come from CalendarInlineEvent and are what the
    /// calendar draws. From and To keep the source times unchanged.
    /// </summary>
    public class AppointmentBase : CalendarInlineEvent, IEquatable<AppointmentBase>
    {
        /// <summary>
        /// Backing store for Data. It holds either a typed source object or a JObject until Data is
        /// first read.
        /// </summary>
        private object _data;

        /// <summary>
        /// Creates an empty instance whose properties are filled afterwards, for example by
        /// Newtonsoft.Json. Type keeps the enum's default value until it is assigned.
        /// </summary>
        public AppointmentBase()
        {
        }

        /// <summary>
        /// StartTime and EndTime mirror From and To without adjustment. The subject lines use the
        /// Event's DescriptionString and SubsubjectString.
        /// </summary>
        public AppointmentBase(Event e)
        {
            Key = e.Key;
            Description = e.Description;
            From = e.From;
            StartTime = e.From;
            To = e.To;
            EndTime = e.To;
            Type = AppointmentType.Event;
            Data = e;
            // Dark theme reads the DarkMode Event colour and any other theme reads LightMode. The
            // colour is fixed at construction, so a later theme change does not alter it.
            Color = App.OSAppTheme == OSAppTheme.Dark ? Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Appointments.Event.PrimaryColor) : Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Appointments.Event.PrimaryColor);
            EventName = e.DescriptionString;
            Subject = e.DescriptionString;
            Subsubject = e.SubsubjectString;
        }

        /// <summary>
        /// Same mapping as the Event constructor, with the SingleAppointment colour and EndTime
        /// equal to To.
        /// </summary>
        public AppointmentBase(SingleAppointment e)
        {
            Key = e.Key;
            Description = e.Description;
            From = e.From;
            StartTime = e.From;
            To = e.To;
            EndTime = e.To;
            Type = AppointmentType.SingleAppointment;
            Data = e;
            Color = App.OSAppTheme == OSAppTheme.Dark ? Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Appointments.SingleAppointment.PrimaryColor) : Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Appointments.SingleAppointment.PrimaryColor);
            EventName = e.DescriptionString;
            Subject = e.DescriptionString;
            Subsubject = e.SubsubjectString;
        }

        /// <summary>
        /// Also keeps the source's startTime and endTime in STime and ETime, which the date labels
        /// read for multi-day entries.
        /// </summary>
        public AppointmentBase(InstructorDate e)
        {
            Key = e.Key;
            Description = e.Description;
            From = e.From;
            StartTime = e.From;
            STime = e.startTime;
            To = e.To;
            // From must already be set on the line above for this test to work. When the span
            // crosses midnight, EndTime is pulled back one day: a Monday start with To on Thursday
            // 00:00 gives EndTime Wednesday 00:00. To itself stays unchanged.
            EndTime = From.Date.CompareTo(e.To.Date) == 0 ? e.To : e.To.AddDays(-1);
            ETime = e.endTime;
            Type = AppointmentType.InstructorDate;
            Data = e;
            // Drawn transparent in the calendar, although CategoryColor returns a configured
            // colour for this kind.
            Color = Color.Transparent;
            EventName = e.DescriptionString;
            Subject = e.DescriptionString;
            Subsubject = e.SubsubjectString;
        }

        /// <summary>
        /// Maps like the InstructorDate constructor, including the one-day EndTime pullback for
        /// multi-day spans. It leaves out STime and ETime and uses the configured
        /// PracticalTrainingUnit colour.
        /// </summary>
        public AppointmentBase(PracticalTrainingUnit e)
        {
            Key = e.Key;
            Description = e.Description;
            From = e.From;
            StartTime = e.From;
            To = e.To;
            EndTime = From.Date.CompareTo(e.To.Date) == 0 ? e.To : e.To.AddDays(-1);
            Type = AppointmentType.PracticalTrainingUnit;
            Data = e;
            Color = App.OSAppTheme == OSAppTheme.Dark ? Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Appointments.PracticalTrainingUnit.PrimaryColor) : Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Appointments.PracticalTrainingUnit.PrimaryColor);
            EventName = e.DescriptionString;
            Subject = e.DescriptionString;
            Subsubject = e.SubsubjectString;
        }

        public DateTime Fetched { get; set; }

        /// <summary>
        /// The JSON field names map onto the properties: "id" to Key, "description" to Description,
        /// "begin" to From and "end" to To.
        /// </summary>
        [JsonProperty("id")]
        public Guid Key { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("begin")]
        public DateTime From { get; set; }

        [JsonProperty("end")]
        public DateTime To { get; set; }
        
        public string EventName { get; set; }

        /// <summary>
        /// Returns the source object. After JSON deserialization an object-typed value arrives as a
        /// JObject, and the first read converts it to the class that matches Type and stores the
        /// result. Later reads therefore return the same typed instance.
        /// </summary>
        public object Data
        {
            get
            {
                if (_data != null)
                {
                    // Exact type test, so only a JObject is converted and typed sources pass
                    // through. If Type matches none of the four kinds, the JObject is returned as
                    // is.
                    if (_data.GetType() == typeof(JObject))
                    {
                        if (Type == AppointmentType.Event)
                        {
                            _data = ((JObject)_data).ToObject<Event>();
                        }
                        else if (Type == AppointmentType.InstructorDate)
                        {
                            _data = ((JObject)_data).ToObject<InstructorDate>();
                        }
                        else if (Type == AppointmentType.PracticalTrainingUnit)
                        {
                            _data = ((JObject)_data).ToObject<PracticalTrainingUnit>();
                        }
                        else if (Type == AppointmentType.SingleAppointment)
                        {
                            _data = ((JObject)_data).ToObject<SingleAppointment>();
                        }
                    }
                }

                return _data;
            }
            // Stores the value as given; any conversion waits until the next read.
            set => _data = value;
        }

        /// <summary>
        /// Chooses the branch taken in Data, DateString, DateStringDashboard, CategoryString and
        /// CategoryColor.
        /// </summary>
        public AppointmentType Type { get; set; }

        /// <summary>
        /// True only when To is exactly one day after From. Monday 00:00 to Tuesday 00:00 counts,
        /// and so does Monday 08:00 to Tuesday 08:00. A two-day span or a zero-length span does
        /// not.
        /// </summary>
        public bool AllDay => From.CompareTo(To.AddDays(-1)) == 0;

        /// <summary>
        /// Same test as AllDay; the label properties below read this one.
        /// </summary>
        public bool IsAllDay => From.CompareTo(To.AddDays(-1)) == 0;

        public string Subsubject { get; set; }

        /// <summary>
        /// STime and ETime are set only by the InstructorDate constructor and stay null for every
        /// other instance.
        /// </summary>
        private DateTime? STime { get; set; }

        private DateTime? ETime { get; set; }

        /// <summary>
        /// The new modifier hides the base class's DateString. The label is a time range, the
        /// all-day text or a date range, depending on Type.
        /// </summary>
        public new string DateString
        {
            get
            {
                string start, end, end2;

                // Only culture names starting with "de-" get the dotted day.month form; every
                // other culture gets day/month.
                string currentCulture = System.Threading.Thread.CurrentThread.CurrentCulture.Name;
                if (currentCulture.StartsWith("de-"))
                {
                    start = From.ToString("dd.MM.");
                    end = To.ToString("dd.MM.");
                    // end2 is the day before To, used where To is an exclusive midnight end.
                    end2 = To.AddDays(-1).ToString("dd.MM.");
                }
                else
                {
                    start = From.ToString("dd/MM");
                    end = To.ToString("dd/MM");
                    end2 = To.AddDays(-1).ToString("dd/MM");
                }

                string result;

                if (Type == AppointmentType.Event)
                {
                    // Events always show a time range, even when they run past midnight.
                    result = DateFormater.GetTime(From) + " - " + DateFormater.GetTime(To);
                }
                else if (Type == AppointmentType.PracticalTrainingUnit)
                {
                    if (IsAllDay)
                    {
                        result = AppResources.all_day;
                    }
                    else
                    {
                        result = DateFormater.GetTime(From) + " - " + DateFormater.GetTime(To);
                    }
                }
                else if (Type == AppointmentType.SingleAppointment)
                {
                    // Here a zero-length span (From equals To) counts as all day, not the one-day
                    // rule of IsAllDay. Spans over several days show day/month dates.
                    if (From == To)
                    {
                        result = AppResources.all_day;
                    }
                    else
                    {
                        if (From.Date == To.Date)
                        {
                            result = DateFormater.GetTime(From) + " - " + DateFormater.GetTime(To);
                        }
                        else
                        {
                            result = start + " - " + end;
                        }
                    }
                }
                else if (Type == AppointmentType.InstructorDate)
                {
                    if (IsAllDay)
                    {
                        result = AppResources.all_day;
                    }
                    else
                    {
                        if (From.Date == To.Date)
                        {
                            result = DateFormater.GetTime(From) + " - " + DateFormater.GetTime(To);
                        }
                        else
                        {
                            // A multi-day instructor date with a start time but no end time shows
                            // its start time up to 23:59. Otherwise the range ends at end2, so
                            // Monday 00:00 to Thursday 00:00 reads Monday to Wednesday.
                            if (ETime == null && STime != null)
                            {
                                result = DateFormater.GetTime(From) + " - 23:59";
                            }
                            else
                            {
                                result = start + " - " + end2;
                            }
                        }
                    }
                }
                else
                {
                    // For any other Type: a same-day span shows only its date, a span between two
                    // midnights shows both dates, and anything else shows full date-times.
                    if (IsAllDay)
                    {
                        result = AppResources.all_day;
                    }
                    else
                    {
                        if (From.Date == To.Date)
                        {
                            result = DateFormater.GetDate(From);
                        }
                        else
                        {
                            if (From.Hour == 0 && To.Hour == 0)
                            {
                                result = DateFormater.GetDate(From) + ". - " + DateFormater.GetDate(To);
                            }
                            else
                            {
                                result = DateFormater.GetDateTime(From) + " - " + DateFormater.GetDateTime(To);
                            }
                        }
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Dashboard variant of DateString, following the same cases per Type. Dates carry a
        /// two-digit year, single-day labels put the start date before a "  |  " separator, and
        /// time ranges end with AppResources.timesuffix.
        /// </summary>
        public string DateStringDashboard
        {
            get
            {
                string start, end, end2;

                string currentCulture = System.Threading.Thread.CurrentThread.CurrentCulture.Name;
                if (currentCulture.StartsWith("de-"))
                {
                    start = From.ToString("dd.MM.yy");
                    end = To.ToString("dd.MM.yy");
                    end2 = To.AddDays(-1).ToString("dd.MM.yy");
                }
                else
                {
                    start = From.ToString("dd/MM/yy");
                    end = To.ToString("dd/MM/yy");
                    end2 = To.AddDays(-1).ToString("dd/MM/yy");
                }
                string result;

                if (Type == AppointmentType.Event)
                {
                    result = start + "  |  " + DateFormater.GetTime(From) + " - " + DateFormater.GetTime(To) + " " + AppResources.timesuffix;
                }
                else if (Type == AppointmentType.PracticalTrainingUnit)
                {
                    if (IsAllDay)
                    {
                        result = start + "  |  " + AppResources.all_day;
                    }
                    else
                    {
                        result = start + "  |  " + DateFormater.GetTime(From) + " - " + DateFormater.GetTime(To) + " " + AppResources.timesuffix;
                    }
                }
                else if (Type == AppointmentType.SingleAppointment)
                {
                    if (From == To)
                    {
                        result = start + "  |  " + AppResources.all_day;
                    }
                    else
                    {
                        if (From.Date == To.Date)
                        {
                            result = start + "  |  " + DateFormater.GetTime(From) + " - " + DateFormater.GetTime(To) + " " + AppResources.timesuffix;
                        }
                        else
                        {
                            result = start + " - " + end;
                        }
                    }
                }
                else if (Type == AppointmentType.InstructorDate)
                {
                    if (IsAllDay)
                    {
                        result = start + "  |  " + AppResources.all_day;
                    }
                    else
                    {
                        if (From.Date == To.Date)
                        {
                            result = start + "  |  " + DateFormater.GetTime(From) + " - " + DateFormater.GetTime(To) + " " + AppResources.timesuffix;
                        }
                        else
                        {
                            if (ETime == null && STime != null)
                            {
                                // The 23:59 text is followed by the time suffix, like the other
                                // time ranges.
                                result = start + "  |  " + DateFormater.GetTime(From) + " - 23:59 " + AppResources.timesuffix;
                            }
                            else
                            {
                                result = start + " - " + end2;
                            }
                        }
                    }
                }
                else
                {
                    // Other types show only dates here, even when From and To fall at different
                    // hours.
                    if (IsAllDay)
                    {
                        result = start + "  |  " + AppResources.all_day;
                    }
                    else
                    {
                        if (From.Date == To.Date)
                        {
                            result = start;
                        }
                        else
                        {
                            if (From.Hour == 0 && To.Hour == 0)
                            {
                                result = start + " - " + end;
                            }
                            else
                            {
                                result = start + " - " + end;
                            }
                        }
                    }
                }

                return result;
            }
        }
        /// <summary>
        /// Gives the localized group title for each kind. Any other Type returns the fixed,
        /// untranslated text "Unknown".
        /// </summary>
        public string CategoryString
        {
            get
            {
                switch (Type)
                {
                    case AppointmentType.Event:
                        return AppResources.AppointmentTypeEventGroup;
                    case AppointmentType.InstructorDate:
                        return AppResources.AppointmentTypeInstructorDateGroup;
                    case AppointmentType.PracticalTrainingUnit:
                        return AppResources.AppointmentTypePracticalTrainingUnitGroup;
                    case AppointmentType.SingleAppointment:
                        return AppResources.AppointmentTypeSingleAppointmentGroup;
                    default:
                        return "Unknown";
                }
            }
        }

        /// <summary>
        /// Reads App.OSAppTheme on every call, so a theme change shows up on the next read, unlike
        /// the Color set in the constructors. Types outside the four kinds yield the Color struct's
        /// default value.
        /// </summary>
        public Color CategoryColor
        {
            get
            {
                var result = new Color();

                switch (Type)
                {
                    case AppointmentType.Event:
                        result = App.OSAppTheme == OSAppTheme.Dark ? Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Appointments.Event.PrimaryColor) : Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Appointments.Event.PrimaryColor);
                        break;
                    case AppointmentType.InstructorDate:
                        result = App.OSAppTheme == OSAppTheme.Dark ? Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Appointments.InstructorDate.PrimaryColor) : Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Appointments.InstructorDate.PrimaryColor);
                        break;
                    case AppointmentType.PracticalTrainingUnit:
                        result = App.OSAppTheme == OSAppTheme.Dark ? Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Appointments.PracticalTrainingUnit.PrimaryColor) : Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Appointments.PracticalTrainingUnit.PrimaryColor);
                        break;
                    case AppointmentType.SingleAppointment:
                        result = App.OSAppTheme == OSAppTheme.Dark ? Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Appointments.SingleAppointment.PrimaryColor) : Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Appointments.SingleAppointment.PrimaryColor);
                        break;
                }

                return result;
            }
        }

        /// <summary>
        /// Compares this appointment with another appointment for equality on the basis of:
        /// From (DateTime)
        /// To (DateTime)
        /// Description (string)
        /// Key (Guid)
        /// Data (object)
        /// </summary>
        /// <param name="other">The other Object to compare with</param>
        /// <returns>bool</returns>
        public bool Equals(AppointmentBase other)
        {
            if (other == null)
                return false;
            // Times are compared after ToUniversalTime, so values of different DateTimeKind that
            // denote the same instant match; Unspecified values are treated as local. Data goes
            // through object.Equals, which defers to the Data object's own Equals. Reading Data on
            // both sides may convert a stored JObject.
            return (Equals(From.ToUniversalTime(), other.From.ToUniversalTime()) &&
                    Equals(To.ToUniversalTime(), other.To.ToUniversalTime()) &&
                    string.Equals(Description, other.Description) &&
                    Equals(Key, other.Key)) &&
                    Equals(Data, other.Data);
        }

        /// <summary>
        /// Simple Equality defined via the Equals (AppointmentBase other) method
        /// </summary>
        /// <param name="obj">The object to compare this item to</param>
        /// <returns>bool</returns>
        public override bool Equals(object obj)
        {
            if (obj is null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // Exact type check: an Event and a plain AppointmentBase with the same fields are
            // never equal through this method.
            if (obj.GetType() != GetType())
                return false;
            return Equals(obj as AppointmentBase);
        }

        /// <summary>
        /// The hash uses the times in UTC, Description and Key, which Equals also compares.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                // Data is left out of the hash, so objects that Equals treats as equal still hash
                // alike. The fields are mixed by multiplying by 397 and XOR-ing, and unchecked
                // lets the multiplication wrap on overflow.
                int hash = From.ToUniversalTime().GetHashCode();
                hash = (hash * 397) ^ To.ToUniversalTime().GetHashCode();
                hash = (hash * 397) ^ (Description != null ? Description.GetHashCode() : 0);
                hash = (hash * 397) ^ Key.GetHashCode();
                return hash;
            }
        }

        public override string ToString()
        {
            return base.ToString();
        }
    }
}
