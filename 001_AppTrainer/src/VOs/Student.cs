using System;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace AppTrainer.VOs
{
    /// <summary>
    /// Participant of an event with attendance data; Key is the event-student id.
    /// </summary>
    public class Student : StudentBase
    {
        [JsonProperty("studentId")]
        public Guid StudentId { get; set; }

        [JsonProperty("absenceInMinutes")]
        public int? StudentAbsenceInMinutes { get; set; }

        [JsonProperty("remark")]
        public string StudentRemark { get; set; }

        [JsonProperty("participationConfirmed")]
        public bool? StudentParticipationConfirmed { get; set; }

        /// <summary>
        /// Green when participation is confirmed, orange with an absence, otherwise transparent.
        /// </summary>
        public Color StatusColor => StudentParticipationConfirmed == true ? Color.Green : StudentAbsenceInMinutes > 0 ? Color.Orange : Color.Transparent;

        public Student Clone()
        {
            return (Student)MemberwiseClone();
        }
    }
}
