/*
 * Turns an incoming push record into a local notification while refreshing cached data.
 * Synchronize switches on the push type: for messages it fetches them, lets the data manager
 * persist and compare the message log, and reloads the message list when notification text comes
 * back. For calendar it either builds a fixed test notification or parses a from/to range, then
 * fetches and persists the appointments in that range and reloads the calendar view. Any other
 * type, or any payload that fails to parse, yields the empty notification object created at the
 * start, not null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using AppTrainer.DataController;
using AppTrainer.Localization;
using AppTrainer.VOs;

namespace AppTrainer.Helpers
{
    public class PushHelper
    {
        public async Task<InstantNotification> Synchronize(PushData pushData)
        {
            InstantNotification result = new InstantNotification();

            switch (pushData.Type)
            {
                case "messages":
                    IEnumerable<Message> messages = await DataManagerComp.Instance.GetMessages(true).GetAwaiter();
                    result = await DataManagerComp.Instance.CheckPersistMessageLog(messages, true);

                    // CheckPersistMessageLog may return null or a notification with empty Content;
                    // only non-empty text triggers the UI reload, so the list is redrawn only when
                    // there is something to announce.
                    if(result != null && !(string.IsNullOrEmpty(result.Content)))
                        DataUiManager.Instance.LoadMessages(false, true);

                    break;

                case "calendar":
                    if (string.Equals(pushData.Payload, "Test"))
                    {
                        result = new InstantNotification
                        {
                            Type = "test"
                        };

                        result.Title = AppResources.TestPushTitle;
                        result.Content = AppResources.TestPushContent;
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(pushData.Payload))
                        {
                            break;
                        }

                        var payload = pushData.Payload.Split(',');

                        // The payload must be exactly "from:<date>,to:<date>"; more or fewer
                        // commas, swapped order or missing prefixes end the switch with the empty
                        // default result.
                        if (payload.Count() != 2 || !payload[0].StartsWith("from:") || !payload[1].StartsWith("to:"))
                            break;

                        // Only the text between the first and second colon is kept, so each date
                        // value must itself contain no colon.
                        var from = payload[0].Split(':')[1].Trim();
                        var to = payload[1].Split(':')[1].Trim();

                        DateTime fromDate, toDate;

                        if (!DateTime.TryParse(from, out fromDate) || !DateTime.TryParse(to, out toDate))
                            break;

                        string fromIso = DateFormater.ToIso8601String(fromDate);
                        // The upper bound is stretched to the last millisecond of the to-day: a
                        // to-date at 00:00 of day D becomes D 23:59:59.999, so the whole of that
                        // day falls inside the range.
                        string toIso = DateFormater.ToIso8601String(toDate.AddDays(1).AddMilliseconds(-1));

                        var entities = await DataManagerComp.Instance.GetCalendarAppointments(fromIso, toIso, true).Result.GetAwaiter();
                        result = await DataManagerComp.Instance.CheckPersistAppointmentLog(entities, fromIso, toIso, true);

                        if(result != null && !(string.IsNullOrEmpty(result.Content)))
                        {
                            DataUiManager.Instance.LoadCalendarAppointments(fromIso, toIso, true, true);
                        }

                        break;
                    }

                    break;
            }

            // Every branch, including the early breaks, waits 250 ms before the result is
            // returned.
            await Task.Delay(250);

            return result;
        }
    }
}
