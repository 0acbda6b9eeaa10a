/*
 * Models a scheduled course session read from JSON: lecturer, status code, room, note and the
 * content and group texts. Computed properties turn these into display text, namely the lecturer
 * name, a status derived from EventStatus and the current time, and short date and time labels.
 * They also build the title and group line that the AppointmentBase(Event) constructor copies into
 * Subject and Subsubject. Equality is redefined over the times, key, description, note and room.
 */
using System;
using AppTrainer.Localization;
using Newtonsoft.Json;

namespace AppTrainer.VOs
{
    /// <summary>
    /// Through AppointmentBase it inherits From, To, Key and Description together with their JSON
    /// names.
    /// </summary>
    public class Event : AppointmentBase
    {
        [JsonProperty("lecturerId")]
        public Guid LecturerId { get; set; }

        [JsonProperty("lecturerTitle")]
        public string LecturerTitle { get; set; }

        [JsonProperty("lecturerPrename")]
        public string LecturerPrename { get; set; }

        [JsonProperty("lecturerSurname")]
        public string LecturerSurname { get; set; }

        /// <summary>
        /// Joins the non-empty title, prename and surname with single spaces. With an empty surname
        /// the result keeps a trailing space, and with all three empty it is an empty string.
        /// </summary>
        public string LecturerDisplayname
        {
            get
            {
                var result = string.Empty;
                if (!string.IsNullOrEmpty(this.LecturerTitle))
                {
                    result = this.LecturerTitle + " ";
                }

                if (!string.IsNullOrEmpty(this.LecturerPrename))
                {
                    result += this.LecturerPrename + " ";
                }

                if (!string.IsNullOrEmpty(this.LecturerSurname))
                {
                    result += this.LecturerSurname;
                }
                return result;
            }
        }

        /// <summary>
        /// Raw status code. EventState reads 0, 1 and 3 specially and treats any other value as
        /// questionable.
        /// </summary>
        [JsonProperty("eventStatus")]
        public int EventStatus { get; set; }

        /// <summary>
        /// Recomputed on every read from EventStatus and DateTime.Now. Once the start has passed,
        /// status 0 turns from scheduled to unconfirmed and status 3 from canceled to suspended.
        /// JsonIgnore keeps the property out of JSON.
        /// </summary>
        [JsonIgnore]
        public EventState EventState
        {
            get
            {
                var result = new EventState();

                // Seminar unconfirmed
                if (this.EventStatus == 0 && this.From < DateTime.Now)
                {
                    result.Type = EventStateEnum.Unconfirmed;
                    result.Description = AppResources.unconfirmed;
                }
                // Seminar scheduled
                else if (this.EventStatus == 0 && this.From >= DateTime.Now)
                {
                    result.Type = EventStateEnum.Scheduled;
                    result.Description = AppResources.scheduled;
                }
                // Seminar confirmed
                else if (this.EventStatus == 1)
                {
                    result.Type = EventStateEnum.Confirmed;
                    result.Description = AppResources.confirmed;
                }
                // Seminar suspended
                else if (this.EventStatus == 3 && this.From < DateTime.Now)
                {
                    result.Type = EventStateEnum.Suspended;
                    result.Description = AppResources.suspended;
                }
                // Seminar canceled
                else if (this.EventStatus == 3 && this.From >= DateTime.Now)
                {
                    result.Type = EventStateEnum.Canceled;
                    result.Description = AppResources.canceled;
                }
                else
                {
                    // Reached by status 2 and by any code other than 0, 1 and 3.
                    result.Type = EventStateEnum.Questionable;
                    result.Description = AppResources.questionable;
                }

                return result;
            }
        }

        [JsonProperty("lecturerStatus")]
        public int LecturerStatus { get; set; }

        /// <summary>
        /// The JSON fields "tipAvailable" and "tip" fill NoteAvailable and NoteLecturer.
        /// </summary>
        [JsonProperty("tipAvailable")]
        public bool NoteAvailable { get; set; }

        [JsonProperty("tip")]
        public string NoteLecturer { get; set; }

        [JsonProperty("kind")]
        public string CourseKind { get; set; }

        [JsonProperty("room")]
        public string RoomDescription { get; set; }

        /// <summary>
        /// Raw JSON texts; DescriptionString treats null, empty and a single space as absent.
        /// </summary>
        [JsonProperty("content1")]
        public string Content1 { get; set; }

        [JsonProperty("content2")]
        public string Content2 { get; set; }

        [JsonProperty("group")]
        public string GroupName { get; set; }

        /// <summary>
        /// Counts every group including GroupName; SubsubjectString shows the others as additional
        /// groups.
        /// </summary>
        [JsonProperty("numberOfGroups")]
        public long NumberOfGroups { get; set; }


        /// <summary>
        /// From 09:00 to 10:30 gives 90; the value is negative if To precedes From.
        /// </summary>
        public double DurationInMinutes => (this.To - this.From).TotalMinutes;

        /// <summary>
        /// Content2 takes precedence over Content1, and the Description follows in parentheses when
        /// present: Content2 "A" with Description "B" gives "A (B)". Without usable content the
        /// Description stands alone. With nothing at all, the localized event group name is used.
        /// </summary>
        public string DescriptionString
        {
            get
            {
                var title = AppResources.AppointmentTypeEventGroup;
                if (!string.IsNullOrEmpty(this.Description))
                {
                    if (!string.IsNullOrEmpty(this.Content2) && Content2 != " ")
                    {
                        title = Content2 + " (" + this.Description + ")";
                    }
                    else if (!string.IsNullOrEmpty(this.Content1) && Content1 != " ")
                    {
                        title = Content1 + " (" + this.Description + ")";
                    }
                    else
                    {
                        title = this.Description;
                    }
                }
                else if (!string.IsNullOrEmpty(this.Content2) && Content2 != " ")
                {
                    title = this.Content2;
                }
                else if (!string.IsNullOrEmpty(this.Content1) && Content1 != " ")
                {
                    title = this.Content1;
                }
                return title;
            }
        }

        /// <summary>
        /// Empty when GroupName is empty. NumberOfGroups 2 gives the group name plus " + 1 " and
        /// the singular resource, and 3 gives " + 2 " with the plural. With 0 or 1 only the group
        /// name remains.
        /// </summary>
        public string SubsubjectString
        {
            get
            {
                var title = string.Empty;
                if (!string.IsNullOrEmpty(this.GroupName))
                {
                    title = this.GroupName;
                    if (this.NumberOfGroups == 2)
                    {
                        title = title + " + " + (this.NumberOfGroups - 1).ToString() + " " + AppResources.additional_group;
                    }

                    if (this.NumberOfGroups > 2)
                    {
                        title = title + " + " + (this.NumberOfGroups - 1).ToString() + " " + AppResources.additional_groups;
                    }
                }

                return title;
            }
        }

        /// <summary>
        /// Start and end in the culture's short time format. The empty setter discards assignments,
        /// so the text always follows From and To.
        /// </summary>
        public string Time
        {
            get => DateFormater.GetTime(this.From) + " - " + DateFormater.GetTime(this.To);
            set { }
        }

        /// <summary>
        /// Uses only From: day and month in the dotted or slashed form chosen by culture, then the
        /// abbreviated day name in parentheses, following the pattern "dd.MM. (ddd)".
        /// </summary>
        public string Date
        {
            get
            {
                string day;

                string currentCulture = System.Threading.Thread.CurrentThread.CurrentCulture.Name;
                if (currentCulture.StartsWith("de-"))
                {
                    day = this.From.ToString("dd.MM.");
                }
                else
                {
                    day = this.From.ToString("dd/MM");
                }

                return day + " (" + this.From.ToString("ddd") + ")";
            }
            set { }
        }

        /// <summary>
        /// Compares this Event with another Event for equality on the basis of:
        /// From (DateTime)
        /// To (DateTime)
        /// Description (string)
        /// Key (Guid)
        /// NoteAvailable (bool)
        /// NoteLecturer (string)
        /// RoomDescription (string)
        /// </summary>
        /// <param name="other">The other Object to compare with</param>
        /// <returns></returns>
        public bool Equals(Event other)
        {
            if (other == null)
                return false;
            // Unlike the base comparison, Data is not compared, while the note flag, note text and
            // room are; times again compare in UTC.
            return (Equals(this.From.ToUniversalTime(), other.From.ToUniversalTime()) &&
                    Equals(this.To.ToUniversalTime(), other.To.ToUniversalTime()) &&
                    string.Equals(this.Description, other.Description) &&
                    Equals(this.Key, other.Key) &&
                    Equals(this.NoteAvailable, other.NoteAvailable) &&
                    string.Equals(this.NoteLecturer, other.NoteLecturer) &&
                    string.Equals(this.RoomDescription, other.RoomDescription));
        }

        /// <summary>
        /// Simple Equality defined via the Equals (Event other) method
        /// </summary>
        /// <param name="obj">The object to compare this item to</param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            if (obj is null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // Calls made through IEquatable<AppointmentBase> reach the base Equals rather than
            // this override or the Event overload.
            if (obj.GetType() != GetType())
                return false;
            return Equals(obj as Event);
        }

        /// <summary>
        /// The hash is built from the compared fields.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                // Multiplies by 31 and adds each of the seven fields that Equals compares, with
                // null strings counting as 0; unchecked allows wraparound.
                var hash = 17;
                hash = hash * 31 + this.From.ToUniversalTime().GetHashCode();
                hash = hash * 31 + this.To.ToUniversalTime().GetHashCode();
                hash = hash * 31 + (this.Description?.GetHashCode() ?? 0);
                hash = hash * 31 + this.Key.GetHashCode();
                hash = hash * 31 + this.NoteAvailable.GetHashCode();
                hash = hash * 31 + (this.NoteLecturer?.GetHashCode() ?? 0);
                hash = hash * 31 + (this.RoomDescription?.GetHashCode() ?? 0);
                return hash;
            }
        }

        public override string ToString()
        {
            return base.ToString();
        }
    }
}
