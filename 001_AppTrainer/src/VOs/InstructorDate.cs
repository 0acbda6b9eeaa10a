/*
 * Models an instructor appointment read from JSON, extending AppointmentBase with nullable fields
 * for single dates, recurring week or month days, day-month dates and series ranges. The display
 * properties Time and Date choose a text by checking which of these fields are set, in a fixed
 * order. They build their strings from From and To, which this class does not declare, through
 * DateFormater and AppResources. InSeries derives a flag from inSeries and the single-date range.
 * Equality compares every field plus From, To, Description and Key, and hashing is left to the
 * base class.
 */
using System;
using Newtonsoft.Json;
using Xamarin.Forms;
using AppTrainer.Configuration;
using AppTrainer.Controls;
using AppTrainer.Localization;
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace AppTrainer.VOs
{
    /// <summary>
    /// The names in the JsonProperty attributes map the JSON fields. Every shape field is nullable,
    /// so one type can carry several appointment shapes, and the getters treat an unset field as
    /// absent rather than as zero.
    /// </summary>
    public class InstructorDate : AppointmentBase
    {
        [JsonProperty("baseId")]
        public Guid BaseId { get; set; }

        [JsonProperty("startTime")]
        public DateTime? startTime { get; set; }

        [JsonProperty("endTime")]
        public DateTime? endTime { get; set; }

        [JsonProperty("startDay")]
        public int? startDay { get; set; }

        [JsonProperty("endDay")]
        public int? endDay { get; set; }

        [JsonProperty("startWeekDay")]
        public byte? startWeekDay { get; set; }

        [JsonProperty("endWeekDay")]
        public byte? endWeekDay { get; set; }

        [JsonProperty("startMonthDay")]
        public short? startMonthDay { get; set; }

        [JsonProperty("endMonthDay")]
        public short? endMonthDay { get; set; }

        [JsonProperty("startMonth")]
        public short? startMonth { get; set; }

        [JsonProperty("endMonth")]
        public short? endMonth { get; set; }

        [JsonProperty("inSeries")]
        public int? inSeries { get; set; }

        /// <summary>
        /// True when inSeries is exactly 1, or when the single-date range covers two different
        /// calendar days and at least one time of day is set. Example: 5 March to 7 March with only
        /// startTime set gives true, while 5 March to 5 March with both times set gives false
        /// because the dates match.
        /// </summary>
        public bool InSeries
        {
            get
            {
                // A null inSeries counts as not 1, so the single-date check below is reached for
                // any value other than 1.
                if (inSeries == 1) return true;
                else
                {
                    if (startSingleDate.HasValue &&
                        endSingleDate.HasValue &&
                        !startSingleDate.Value.Date.Equals(endSingleDate.Value.Date) &&
                        (startTime.HasValue || endTime.HasValue)) return true;
                    else return false;
                }
            }

            set
            {

            }
        }

        [JsonProperty("startDayMonth")]
        public DateTime? startDayMonth { get; set; }

        [JsonProperty("endDayMonth")]
        public DateTime? endDayMonth { get; set; }

        [JsonProperty("startSingleDate")]
        public DateTime? startSingleDate { get; set; }

        [JsonProperty("endSingleDate")]
        public DateTime? endSingleDate { get; set; }

        [JsonProperty("periodic")]
        public short? periodic { get; set; }

        [JsonProperty("startSeriesDate")]
        public DateTime? startSeriesDate { get; set; }

        [JsonProperty("endSeriesDate")]
        public DateTime? endSeriesDate { get; set; }

        /// <summary>
        /// Falls back to the localized group label when Description is null or empty.
        /// </summary>
        public string DescriptionString
        {
            get
            {
                string st = AppResources.AppointmentTypeInstructorDateGroup;
                if (!string.IsNullOrEmpty(Description))
                    st = Description;

                return st;
            }
        }
        /// <summary>
        /// Returns an empty string for this appointment type.
        /// </summary>
        public string SubsubjectString
        {
            get
            {
                return string.Empty;
            }

        }

        /// <summary>
        /// Checks single dates first, then recurring week or month days, then startDayMonth. In
        /// most branches an unset start time shows as 00:00, an unset end time as 23:59, and both
        /// unset give the all-day text. Example: startTime set and endTime null gives GetTime(From)
        /// + " - 23:59".
        /// </summary>
        public string Time
        {
            get
            {
                // The == on the nullable dates compares both date and clock time, so the same day
                // with different time parts goes to the multi-day branch.
                if (startSingleDate != null)
                {
                    // Ein Tag
                    if (startSingleDate == endSingleDate)
                    {
                        // Ganztag
                        if (startTime == null && endTime == null) return AppResources.all_day;
                        else if (startTime == null && endTime != null) return "00:00 - " + DateFormater.GetTime(To);
                        else if (startTime != null && endTime == null) return DateFormater.GetTime(From) + " - 23:59";
                        else return DateFormater.GetTime(From) + " - " + DateFormater.GetTime(To);
                    }
                    // Mehrtägig
                    else
                    {
                        // Kein Enddatum
                        if (endSingleDate == null)
                        {
                            // Reached when a start date exists without an end date, and gives the
                            // same texts as the single-day case.
                            if (startTime == null && endTime == null) return AppResources.all_day;
                            else if (startTime == null && endTime != null) return "00:00 - " + DateFormater.GetTime(To);
                            else if (startTime != null && endTime == null) return DateFormater.GetTime(From) + " - 23:59";
                            else return DateFormater.GetTime(From) + " - " + DateFormater.GetTime(To);
                        }
                        // Ab Datum Uhrzeit bis Enddatum Uhrzeit
                        else
                        {
                            // Unlike the branches above, both times unset give an empty string
                            // here rather than the all-day text.
                            if (startTime == null && endTime == null) return string.Empty;
                            else if (startTime == null && endTime != null) return "00:00 - " + DateFormater.GetTime(To);
                            else if (startTime != null && endTime == null) return DateFormater.GetTime(From) + " - 23:59";
                            else return DateFormater.GetTime(From) + " - " + DateFormater.GetTime(To);
                        }
                    }
                }
                // Wiederkehrend Wochentage
                else if (startWeekDay != null || startMonthDay != null)
                {
                    // Ganztag
                    if (startTime == null && endTime == null) return AppResources.all_day;
                    else if (startTime == null && endTime != null) return "00:00 - " + DateFormater.GetTime(To);
                    else if (startTime != null && endTime == null) return DateFormater.GetTime(From) + " - 23:59";
                    else return DateFormater.GetTime(From) + " - " + DateFormater.GetTime(To);
                }
                //Geburtstag
                else if (startDayMonth != null)
                {
                    // This branch is reached only when startMonthDay is null, so the comparison
                    // holds exactly when endMonthDay is null too.
                    if (startMonthDay == endMonthDay)
                    {
                        // Ganztag
                        if (startTime == null && endTime == null) return AppResources.all_day;
                        else if (startTime == null && endTime != null) return "00:00 - " + DateFormater.GetTime(To);
                        else if (startTime != null && endTime == null) return DateFormater.GetTime(From) + " - 23:59";
                        else return DateFormater.GetTime(From) + " - " + DateFormater.GetTime(To);
                    }
                    // Mehrtägig
                    else
                    {
                        // Only startTime is checked here. When it is set, both From and To are
                        // formatted, whatever endTime holds.
                        if (startTime == null) return string.Empty;
                        else return DateFormater.GetTime(From) + " - " + DateFormater.GetTime(To);
                    }
                }
                else return string.Empty;
            }

            set
            {

            }
        }

        /// <summary>
        /// Shows From as day and month, followed by the day from the ddd format in parentheses.
        /// </summary>
        public string Date
        {
            get
            {
                // Only an all-day single-date range across different days shows both ends, e.g.
                // "05.03. (ddd) - 07.03. (ddd)". Every other case shows the start day alone.
                string dayFrom, dayTo;
                // Cultures whose name starts with de- get dots and all others get slashes, so 5
                // March becomes 05.03. or 05/03.
                if (System.Threading.Thread.CurrentThread.CurrentCulture.Name.StartsWith("de-"))
                {
                    dayFrom = From.ToString("dd.MM.");
                    // dayTo stays empty when there is no end date, and only the all-day multi-day
                    // branch uses it.
                    dayTo = endSingleDate == null ? string.Empty : endSingleDate.Value.ToString("dd.MM.");
                }
                else
                {
                    dayFrom = From.ToString("dd/MM");
                    dayTo = endSingleDate == null ? string.Empty : endSingleDate.Value.ToString("dd/MM");
                }

                // Einzeltermin
                if (startSingleDate != null && endSingleDate != null)
                {
                    // Ein Tag
                    if (startSingleDate == endSingleDate) return dayFrom + " (" + From.ToString("ddd") + ")";
                    // Ganztag
                    else if (startTime == null && endTime == null) return dayFrom + " (" + From.ToString("ddd") + ") - " + dayTo + " (" + endSingleDate.Value.ToString("ddd") + ")";
                    // Mehrtägig
                    else return dayFrom + " (" + From.ToString("ddd") + ")";
                }
                else return dayFrom + " (" + From.ToString("ddd") + ")";
            }

            set
            {
            }
        }

        /// <summary>
        /// Returns false for null, then compares From and To after ToUniversalTime before the long
        /// chain. Object.Equals on the boxed nullable fields treats two nulls as equal and a null
        /// against a value as unequal.
        /// </summary>
        public bool Equals(InstructorDate other)
        {
            if (other == null)
                return false;

            if (!DateTime.Equals(From.ToUniversalTime(), other.From.ToUniversalTime())) return false;
            if (!DateTime.Equals(To.ToUniversalTime(), other.To.ToUniversalTime())) return false;
            return
                    string.Equals(Description, other.Description) &&
                    Object.Equals(Key, other.Key) &&
                    Object.Equals(startTime, other.startTime) &&
                    Object.Equals(endTime, other.endTime) &&
                    Object.Equals(startDayMonth, other.startDayMonth) &&
                    Object.Equals(endDayMonth, other.endDayMonth) &&
                    Object.Equals(startSingleDate, other.startSingleDate) &&
                    Object.Equals(endSingleDate, other.endSingleDate) &&
                    Object.Equals(startSeriesDate, other.startSeriesDate) &&
                    Object.Equals(endSeriesDate, other.endSeriesDate) &&
                    Object.Equals(startWeekDay, other.startWeekDay) &&
                    Object.Equals(endWeekDay, other.endWeekDay) &&
                    Object.Equals(startDay, other.startDay) &&
                    Object.Equals(endDay, other.endDay) &&
                    Object.Equals(startMonthDay, other.startMonthDay) &&
                    Object.Equals(endMonthDay, other.endMonthDay) &&
                    Object.Equals(startMonth, other.startMonth) &&
                    Object.Equals(endMonth, other.endMonth) &&
                    Object.Equals(periodic, other.periodic) &&
                    Object.Equals(inSeries, other.inSeries) &&
                    Object.Equals(BaseId, other.BaseId);
        }

        /// <summary>
        /// The runtime types must match exactly, so an instance of a derived type does not equal an
        /// InstructorDate even when its fields match.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;

            // obj is an InstructorDate here, so the typed overload is used.
            return Equals(obj as InstructorDate);
        }

        public override int GetHashCode()
        {
            // The base hash uses From, To, Description and Key, which Equals also compares.
            return base.GetHashCode();
        }

        /// <summary>
        /// Defers to the base implementation unchanged.
        /// </summary>
        public override string ToString()
        {
            return base.ToString();
        }
    }
}
