// Stand-in for the trainer web service: one stored instructor date, single or repeating, built from
// the form keys of CreateInstructorDatePopUp / UpdateInstructorDatePopUp and expanded into the
// occurrences of a date range.
using System.Globalization;
using System.Security.Cryptography;

namespace AppTrainer.Server
{
    public class InstructorSeries
    {
        private static readonly DateTime TimeBase = new DateTime(1899, 12, 30);

        public Guid Id { get; set; }
        public string Owner { get; set; }
        public string Reason { get; private set; }
        public TimeSpan? StartTime { get; private set; }
        public TimeSpan? EndTime { get; private set; }
        public DateTime? StartSingleDate { get; private set; }
        public DateTime? EndSingleDate { get; private set; }
        public DateTime? StartSeriesDate { get; private set; }
        public DateTime? EndSeriesDate { get; private set; }
        public byte? StartWeekDay { get; private set; }
        public short? StartMonthDay { get; private set; }
        public DateTime? StartDayMonth { get; private set; }
        public DateTime? EndDayMonth { get; private set; }

        public bool IsSingle => StartSingleDate.HasValue;

        /// <summary>A single date over several days with clock times: one occurrence a day, as the app counts it a series.</summary>
        private bool IsDaily => IsSingle && StartTime.HasValue && EndSingleDate.Value.Date != StartSingleDate.Value.Date;

        /// <summary>
        /// Reads the form keys ("key=" and missing keys count as unset). Returns an error text, or
        /// null when the form describes a valid date.
        /// </summary>
        public string Apply(IDictionary<string, string> form)
        {
            string Get(string key) => form.TryGetValue(key, out var v) && !string.IsNullOrEmpty(v) ? v : null;
            try
            {
                var s = new InstructorSeries
                {
                    Reason = Get("reason"),
                    StartTime = ParseDate(Get("startTime"))?.TimeOfDay,
                    EndTime = ParseDate(Get("endTime"))?.TimeOfDay,
                    StartSingleDate = ParseDate(Get("startSingleDate")),
                    EndSingleDate = ParseDate(Get("endSingleDate")),
                    StartSeriesDate = ParseDate(Get("startSeriesDate")),
                    EndSeriesDate = ParseDate(Get("endSeriesDate")),
                    StartWeekDay = Get("startWeekDay") is string w ? byte.Parse(w, CultureInfo.InvariantCulture) : null,
                    StartMonthDay = Get("startMonthDay") is string m ? short.Parse(m, CultureInfo.InvariantCulture) : null,
                    StartDayMonth = ParseDate(Get("startDayMonth")),
                    EndDayMonth = ParseDate(Get("endDayMonth")),
                };
                if (s.StartSingleDate.HasValue)
                {
                    s.EndSingleDate ??= s.StartSingleDate;
                    s.StartSeriesDate = s.EndSeriesDate = null;
                    s.StartWeekDay = null;
                    s.StartMonthDay = null;
                    s.StartDayMonth = s.EndDayMonth = null;
                    if (s.EndSingleDate < s.StartSingleDate)
                        return "endSingleDate before startSingleDate";
                }
                else if (s.StartWeekDay.HasValue)
                {
                    if (s.StartWeekDay < 1 || s.StartWeekDay > 7)
                        return "startWeekDay must be 1..7";
                    s.StartMonthDay = null;
                    s.StartDayMonth = s.EndDayMonth = null;
                }
                else if (s.StartMonthDay.HasValue)
                {
                    if (s.StartMonthDay < 1 || s.StartMonthDay > 31)
                        return "startMonthDay must be 1..31";
                    s.StartDayMonth = s.EndDayMonth = null;
                }
                else if (s.StartDayMonth.HasValue)
                {
                    s.EndDayMonth ??= s.StartDayMonth;
                    if (s.EndDayMonth < s.StartDayMonth)
                        return "endDayMonth before startDayMonth";
                }
                else
                {
                    return "no date: startSingleDate, startWeekDay, startMonthDay or startDayMonth needed";
                }
                if (s.StartSeriesDate.HasValue && s.EndSeriesDate < s.StartSeriesDate)
                    return "endSeriesDate before startSeriesDate";
                if (s.StartTime.HasValue != s.EndTime.HasValue)
                    return "startTime and endTime go together";

                Reason = s.Reason;
                StartTime = s.StartTime;
                EndTime = s.EndTime;
                StartSingleDate = s.StartSingleDate;
                EndSingleDate = s.EndSingleDate;
                StartSeriesDate = s.StartSeriesDate;
                EndSeriesDate = s.EndSeriesDate;
                StartWeekDay = s.StartWeekDay;
                StartMonthDay = s.StartMonthDay;
                StartDayMonth = s.StartDayMonth;
                EndDayMonth = s.EndDayMonth;
                return null;
            }
            catch (FormatException e)
            {
                return e.Message;
            }
            catch (OverflowException e)
            {
                return e.Message;
            }
        }

        private static DateTime? ParseDate(string value) =>
            value == null ? null : DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.None);

        /// <summary>Day span of one occurrence (single and annual dates may cover several days).</summary>
        private int SpanDays => IsDaily ? 0 : IsSingle
            ? (EndSingleDate.Value - StartSingleDate.Value).Days
            : StartDayMonth.HasValue ? (EndDayMonth.Value - StartDayMonth.Value).Days : 0;

        private bool StartsOn(DateTime day)
        {
            if (IsSingle)
                return IsDaily ? day >= StartSingleDate.Value.Date && day <= EndSingleDate.Value.Date : day == StartSingleDate.Value.Date;
            if (StartSeriesDate.HasValue && day < StartSeriesDate.Value.Date)
                return false;
            if (EndSeriesDate.HasValue && day > EndSeriesDate.Value.Date)
                return false;
            if (StartWeekDay.HasValue)
                return (int)day.DayOfWeek + 1 == StartWeekDay.Value;
            if (StartMonthDay.HasValue)
                return day.Day == StartMonthDay.Value;
            return day.Month == StartDayMonth.Value.Month && day.Day == StartDayMonth.Value.Day;
        }

        /// <summary>Key of the occurrence that starts on day (the series id for a single date's first day).</summary>
        public Guid OccurrenceId(DateTime day)
        {
            if (IsSingle && day.Date == StartSingleDate.Value.Date)
                return Id;
            var bytes = Id.ToByteArray().Concat(BitConverter.GetBytes(day.Date.Ticks)).ToArray();
            return new Guid(MD5.HashData(bytes));
        }

        /// <summary>The occurrences that overlap [from, to].</summary>
        public IEnumerable<(DateTime Day, InstructorDate Date)> Occurrences(DateTime from, DateTime to)
        {
            for (var day = from.Date.AddDays(-SpanDays); day <= to.Date; day = day.AddDays(1))
            {
                if (!StartsOn(day))
                    continue;
                var date = Occurrence(day);
                if (date.Begin <= to && date.End >= from)
                    yield return (day, date);
            }
        }

        /// <summary>The occurrence starting on day, or null when the date has none that day.</summary>
        public InstructorDate OccurrenceOn(DateTime day) => StartsOn(day.Date) ? Occurrence(day.Date) : null;

        private InstructorDate Occurrence(DateTime day)
        {
            var local = DateTime.SpecifyKind(day, DateTimeKind.Local);
            var endDay = local.AddDays(SpanDays);
            return new InstructorDate
            {
                Id = OccurrenceId(day),
                BaseId = Id,
                Description = Reason,
                Begin = local + (StartTime ?? TimeSpan.Zero),
                End = EndTime.HasValue ? endDay + EndTime.Value : endDay.AddDays(1),
                StartTime = StartTime.HasValue ? TimeBase + StartTime.Value : null,
                EndTime = EndTime.HasValue ? TimeBase + EndTime.Value : null,
                InSeries = IsSingle ? 0 : 1,
                StartSingleDate = StartSingleDate,
                EndSingleDate = EndSingleDate,
                StartSeriesDate = StartSeriesDate,
                EndSeriesDate = EndSeriesDate,
                StartWeekDay = StartWeekDay,
                EndWeekDay = StartWeekDay,
                StartMonthDay = StartMonthDay,
                EndMonthDay = StartMonthDay,
                StartDayMonth = StartDayMonth,
                EndDayMonth = EndDayMonth,
            };
        }
    }
}
