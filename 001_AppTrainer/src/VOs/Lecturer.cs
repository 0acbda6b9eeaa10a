/*
 * Holds a lecturer's key and name parts as read from JSON and joins them into one display name.
 */
using System;
using Newtonsoft.Json;

namespace AppTrainer.VOs
{
    public class Lecturer
    {
        [JsonProperty("id")]
        public Guid Key { get; set; }

        [JsonProperty("instructorTitle")]
        public string LecturerTitle { get; set; }

        [JsonProperty("instructorPrename")]
        public string LecturerPrename { get; set; }

        [JsonProperty("instructorSurname")]
        public string LecturerSurname { get; set; }

        /// <summary>
        /// Appends title, prename and surname in that order, skipping null or empty parts. Title A
        /// with surname B gives "A B", and with no surname a trailing space remains.
        /// </summary>
        public string LecturerName
        {
            get
            {
                string st = string.Empty;
                if (!string.IsNullOrEmpty(LecturerTitle)) st = LecturerTitle + " ";
                if (!string.IsNullOrEmpty(LecturerPrename)) st = st + LecturerPrename + " ";
                if (!string.IsNullOrEmpty(LecturerSurname)) st = st + LecturerSurname;

                return st;
            }
        }
    }
}
