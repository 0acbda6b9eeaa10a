using System;
using System.Linq;
using Newtonsoft.Json;
using Syncfusion.XForms.AvatarView;
using Xamarin.Forms;

namespace AppTrainer.VOs
{
    /// <summary>
    /// Shared part of the participant lists: name, picture and the avatar values derived from them.
    /// </summary>
    public class StudentBase
    {
        [JsonProperty("id")]
        public Guid Key { get; set; }

        [JsonProperty("studentName")]
        public string StudentName { get; set; }

        [JsonProperty("profileImage")]
        public byte[] StudentProfileImage { get; set; }

        [JsonIgnore]
        public ImageSource StudentImage { get; set; }

        private string[] NameParts => (StudentName ?? string.Empty).Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);

        /// <summary>
        /// First letters of the first two name parts, e.g. "Anna Berg" gives "AB".
        /// </summary>
        public string Initials => string.Concat(NameParts.Take(2).Select(p => p.Substring(0, 1)));

        public InitialsType InitialsType => NameParts.Length > 1 ? InitialsType.DoubleCharacter : InitialsType.SingleCharacter;

        /// <summary>
        /// A picture (more than one byte) is shown as custom content, otherwise the initials.
        /// </summary>
        public ContentType AvatarContentType => StudentProfileImage != null && StudentProfileImage.Length > 1 ? ContentType.Custom : ContentType.Initials;
    }
}
