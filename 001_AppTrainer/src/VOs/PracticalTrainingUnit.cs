using System;
using AppTrainer.Localization;
using Newtonsoft.Json;

namespace AppTrainer.VOs
{
    /// <summary>
    /// Practical training unit of one student, with its assessment, mark and points.
    /// </summary>
    public class PracticalTrainingUnit : AppointmentBase
    {
        [JsonProperty("content")]
        public string Content { get; set; }

        [JsonProperty("facilityDescription")]
        public string FacilityDescription { get; set; }

        [JsonProperty("studentId")]
        public Guid? StudentId { get; set; }

        [JsonProperty("studentName")]
        public string StudentName { get; set; }

        [JsonProperty("studentPrename")]
        public string StudentPrename { get; set; }

        [JsonProperty("studentSurname")]
        public string StudentSurname { get; set; }

        [JsonProperty("courseDescription")]
        public string CourseDescription { get; set; }

        [JsonProperty("typeDescription")]
        public string TypeDescription { get; set; }

        /// <summary>
        /// The type's key (e.g. "Praxislernziel"), which the calendar filters by.
        /// </summary>
        [JsonProperty("typeDescr")]
        public string TypeDescr { get; set; }

        [JsonProperty("field")]
        public string Field { get; set; }

        [JsonProperty("assessment")]
        public string Assessment { get; set; }

        [JsonProperty("mark")]
        public decimal? Mark { get; set; }

        [JsonProperty("points")]
        public decimal? Points { get; set; }

        /// <summary>
        /// The description, else the type, else the localized group name.
        /// </summary>
        public string DescriptionString => !string.IsNullOrEmpty(this.Description) ? this.Description : !string.IsNullOrEmpty(this.TypeDescription) ? this.TypeDescription : AppResources.AppointmentTypePracticalTrainingUnitGroup;

        public string SubsubjectString => this.StudentName ?? string.Empty;
    }
}
