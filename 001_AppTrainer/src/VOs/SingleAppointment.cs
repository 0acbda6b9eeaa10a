using System;
using AppTrainer.Localization;
using Newtonsoft.Json;

namespace AppTrainer.VOs
{
    /// <summary>
    /// Single appointment with institution, facility, room, participant and course.
    /// </summary>
    public class SingleAppointment : AppointmentBase
    {
        [JsonProperty("institutionId")]
        public Guid? InstitutionId { get; set; }

        [JsonProperty("institutionDescription")]
        public string InstitutionDescription { get; set; }

        [JsonProperty("facilityDescription")]
        public string FacilityDescription { get; set; }

        [JsonProperty("roomDescription")]
        public string RoomDescription { get; set; }

        [JsonProperty("participantId")]
        public string ParticipantId { get; set; }

        [JsonProperty("participantName")]
        public string ParticipantName { get; set; }

        [JsonProperty("courseDescription")]
        public string CourseDescription { get; set; }

        /// <summary>
        /// The description, or the localized group name when there is none.
        /// </summary>
        public string DescriptionString => string.IsNullOrEmpty(this.Description) ? AppResources.AppointmentTypeSingleAppointmentGroup : this.Description;

        public string SubsubjectString => this.CourseDescription ?? string.Empty;
    }
}
