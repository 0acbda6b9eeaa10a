/*
 * Holds course and group names with two optional content texts from JSON. Content1 and Content2
 * expose the texts so that a lone text always shows in the first slot and never twice.
 */
using Newtonsoft.Json;

namespace AppTrainer.VOs
{
    public class Content
    {
        [JsonProperty("course")]
        public string Course { get; set; }

        [JsonProperty("group")]
        public string Group { get; set; }

        // response fields are not always available
        [JsonProperty("content1")]
        public string content1 { get; set; }
        /// <summary>
        /// Falls back to content2 when content1 is empty, and to "-" when both are empty. For
        /// example, content1 empty with content2 "B" gives "B".
        /// </summary>
        public string Content1
        {
            get
            {
                if (string.IsNullOrEmpty(this.content1) && string.IsNullOrEmpty(this.content2))
                {
                    return "-";
                }
                else if (string.IsNullOrEmpty(this.content1) && !string.IsNullOrEmpty(this.content2))
                {
                    return this.content2;
                }
                else
                {
                    return this.content1;
                }
            }
        }

        // response fields are not always available
        [JsonProperty("content2")]
        public string content2 { get; set; }
        /// <summary>
        /// Returns "" when content2 is empty or has already moved up into Content1. With both texts
        /// set it returns content2, so "A" and "B" show as "A" then "B".
        /// </summary>
        public string Content2
        {
            get
            {
                if (string.IsNullOrEmpty(this.content2) || (string.IsNullOrEmpty(this.content1) && !string.IsNullOrEmpty(this.content2)))
                {
                    return "";
                }
                else
                {
                    return this.content2;
                }
            }
        }

        public override string ToString()
        {
            return base.ToString();
        }

    }
}
