/*
 * Holds a contact person read from JSON; Displayname builds the name shown for the contact from
 * its parts.
 */
using AppTrainer.Localization;
using Newtonsoft.Json;

namespace AppTrainer.VOs
{
    public class Contact
    {
        [JsonProperty("id")]
        public string Key { get; set; }

        /// <summary>
        /// The JSON field "department" fills Position; further down, "prename" fills Name and
        /// "eMail" fills Mail.
        /// </summary>
        [JsonProperty("department")]
        public string Position { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("prename")]
        public string Name { get; set; }

        [JsonProperty("surname")]
        public string Surname { get; set; }

        [JsonProperty("titlePostponed")]
        public string TitlePostponed { get; set; }

        [JsonProperty("phone")]
        public string Phone { get; set; }

        [JsonProperty("eMail")]
        public string Mail { get; set; }

        [JsonProperty("zip")]
        public string Postalcode { get; set; }

        [JsonProperty("city")]
        public string City { get; set; }

        [JsonProperty("street")]
        public string Street { get; set; }

        [JsonProperty("country")]
        public string Country { get; set; }

        [JsonProperty("acronym")]
        public string Acronym { get; set; }

        /// <summary>
        /// When name and surname are empty, the result falls back to the trimmed Acronym, or to the
        /// localized no-name text if that is empty too. Otherwise the title, name, surname and
        /// postponed title are joined with spaces and trimmed only at the ends, so a missing middle
        /// part leaves a double space. In that case the Acronym is ignored.
        /// </summary>
        public string Displayname
        {
            get
            {
                if (string.IsNullOrEmpty(this.Name) && string.IsNullOrEmpty(this.Surname) && string.IsNullOrEmpty(this.Acronym))
                {
                    return AppResources.settings_no_name;
                }
                else if (string.IsNullOrEmpty(this.Name) && string.IsNullOrEmpty(this.Surname) && !string.IsNullOrEmpty(this.Acronym))
                {
                    return this.Acronym.Trim();
                }
                else
                {
                    return (this.Title + " " + this.Name + " " + this.Surname + " " + this.TitlePostponed).Trim();
                }
            }
        }
    }
}
