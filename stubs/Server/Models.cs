// Stand-in for the trainer web service: the objects it stores and sends. Property names become the
// camelCase JSON names of the protocol (notes/data-layer.md sections 7 and 8). [Internal] members
// come from seed.json and are kept server-side; they are never written into a response.
using System.Text.Json.Serialization.Metadata;

namespace AppTrainer.Server
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class InternalAttribute : Attribute
    {
        /// <summary>JSON modifier for responses: leaves out every [Internal] property.</summary>
        public static void Hide(JsonTypeInfo typeInfo)
        {
            foreach (var property in typeInfo.Properties)
            {
                if (property.AttributeProvider?.IsDefined(typeof(InternalAttribute), true) == true)
                {
                    property.ShouldSerialize = (_, _) => false;
                }
            }
        }
    }

    public class User
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string Eskey { get; set; }
        public string ContactId { get; set; }
        public bool ActiveDirectory { get; set; }
        public bool PasswordChangeNeeded { get; set; }
    }

    public class Contact
    {
        public string Id { get; set; }
        public string Department { get; set; }
        public string Title { get; set; }
        public string Prename { get; set; }
        public string Surname { get; set; }
        public string TitlePostponed { get; set; }
        public string Phone { get; set; }
        public string EMail { get; set; }
        public string Zip { get; set; }
        public string City { get; set; }
        public string Street { get; set; }
        public string Country { get; set; }
        public string Acronym { get; set; }
        /// <summary>Base64 picture in the seed; kept in TrainerStore.Images at run time.</summary>
        [Internal]
        public string Picture { get; set; }
    }

    public class Facility
    {
        public string Id { get; set; }
        public string LinkedSubstitutionId { get; set; }
        public string Street { get; set; }
        public string Zip { get; set; }
        public string City { get; set; }
        public string Phone { get; set; }
        public string Country { get; set; }
        public string EMail { get; set; }
        public string Homepage { get; set; }
    }

    public class Options
    {
        public bool ChangeEvents { get; set; }
        public bool InstructorCategory { get; set; }
        public bool ShowEventCode { get; set; }
        public bool ProfileImageChangeable { get; set; }
        public int PushBehavior { get; set; }
        public int InstructorDatesPeriodWeeks { get; set; }
        public int UnconfirmedEventsPeriodWeeks { get; set; }
    }

    /// <summary>
    /// An appointment with a time span. The seed gives "at"/"until" relative to today as
    /// "DAYS HH:mm" (e.g. "-3 09:00"); Begin/End are set from them at start. Owners are the
    /// contact ids that see it (for events: the lecturers, the first one is the event's lecturer).
    /// </summary>
    public abstract class Dated
    {
        public Guid Id { get; set; }
        public string Description { get; set; }
        public DateTime Begin { get; set; }
        public DateTime End { get; set; }
        [Internal]
        public string At { get; set; }
        [Internal]
        public string Until { get; set; }
        [Internal]
        public List<string> Owners { get; set; } = new List<string>();
    }

    public class Event : Dated
    {
        public Guid LecturerId { get; set; }
        public string LecturerTitle { get; set; }
        public string LecturerPrename { get; set; }
        public string LecturerSurname { get; set; }
        public int EventStatus { get; set; }
        public int LecturerStatus { get; set; }
        public bool TipAvailable { get; set; }
        public string Tip { get; set; }
        public string Kind { get; set; }
        public string Room { get; set; }
        public string Content1 { get; set; }
        public string Content2 { get; set; }
        public string Group { get; set; }
        public long NumberOfGroups { get; set; }
        [Internal]
        public List<Student> Students { get; set; } = new List<Student>();
        [Internal]
        public List<Content> Contents { get; set; } = new List<Content>();
        [Internal]
        public List<Resource> Resources { get; set; } = new List<Resource>();
    }

    public class SingleAppointment : Dated
    {
        public string InstitutionId { get; set; }
        public string InstitutionDescription { get; set; }
        public string FacilityDescription { get; set; }
        public string RoomDescription { get; set; }
        public string ParticipantId { get; set; }
        public string ParticipantName { get; set; }
        public string CourseDescription { get; set; }
        [Internal]
        public List<Student> Students { get; set; } = new List<Student>();
    }

    public class PracticalTrainingUnit : Dated
    {
        public string TypeDescription { get; set; }
        public string TypeDescr { get; set; }
        public string CourseDescription { get; set; }
        public string FacilityDescription { get; set; }
        public string Content { get; set; }
        public Guid? StudentId { get; set; }
        public string StudentName { get; set; }
        public string StudentPrename { get; set; }
        public string StudentSurname { get; set; }
        public string Field { get; set; }
        public string Assessment { get; set; }
        public int? Mark { get; set; }
        public int? Points { get; set; }
    }

    /// <summary>
    /// A participant of an event (Student) or of a single appointment (StudentSingleAppointment,
    /// same names without the attendance fields). Id is the eventStudentId, StudentId the contact.
    /// </summary>
    public class Student
    {
        public Guid Id { get; set; }
        public Guid StudentId { get; set; }
        public string StudentName { get; set; }
        public int? AbsenceInMinutes { get; set; }
        public string Remark { get; set; }
        public bool? ParticipationConfirmed { get; set; }
        public byte[] ProfileImage { get; set; }
    }

    public class Content
    {
        public string Course { get; set; }
        public string Group { get; set; }
        public string Content1 { get; set; }
        public string Content2 { get; set; }
    }

    public class Resource
    {
        public Guid Id { get; set; }
        public string Kind { get; set; }
        public string Name { get; set; }
    }

    public class Lecturer
    {
        public Guid Id { get; set; }
        public string InstructorTitle { get; set; }
        public string InstructorPrename { get; set; }
        public string InstructorSurname { get; set; }
    }

    public class CheckResult
    {
        public string Text { get; set; }
        public int Result { get; set; }
    }

    public class Message
    {
        public string Id { get; set; }
        public string Subject { get; set; }
        public string Content { get; set; }
        public Guid? SenderId { get; set; }
        public string SenderName { get; set; }
        public bool IsRead { get; set; }
        public bool HasAttachment { get; set; }
        public bool IsPublic { get; set; }
        public DateTime DateCreation { get; set; }
        public DateTime LastModified { get; set; }
        public List<MessageAttachment> Attachments { get; set; } = new List<MessageAttachment>();
        [Internal]
        public string At { get; set; }
        /// <summary>Contact ids that receive it (a public message goes to everyone).</summary>
        [Internal]
        public List<string> Owners { get; set; } = new List<string>();

        public Message CopyFor(bool read)
        {
            var copy = (Message)MemberwiseClone();
            copy.IsRead = read;
            return copy;
        }
    }

    public class MessageAttachment
    {
        public string FileSystemId { get; set; }
        public string FileName { get; set; }
        public long Size { get; set; }
        /// <summary>SHA-256 of the file as lower-case hex.</summary>
        public string Checksum { get; set; }
        /// <summary>Seed: file path relative to seed.json.</summary>
        [Internal]
        public string File { get; set; }
        [Internal]
        public byte[] Bytes { get; set; }
    }

    /// <summary>
    /// Instructor date as sent (notes/data-layer.md section 7). Built per occurrence from an
    /// InstructorSeries.
    /// </summary>
    public class InstructorDate
    {
        public Guid Id { get; set; }
        public string Description { get; set; }
        public DateTime Begin { get; set; }
        public DateTime End { get; set; }
        public Guid BaseId { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public byte? StartWeekDay { get; set; }
        public byte? EndWeekDay { get; set; }
        public short? StartMonthDay { get; set; }
        public short? EndMonthDay { get; set; }
        public int? InSeries { get; set; }
        public DateTime? StartDayMonth { get; set; }
        public DateTime? EndDayMonth { get; set; }
        public DateTime? StartSingleDate { get; set; }
        public DateTime? EndSingleDate { get; set; }
        public DateTime? StartSeriesDate { get; set; }
        public DateTime? EndSeriesDate { get; set; }
    }

    /// <summary>Seed entry of an instructor date: owner contact and the popup's form keys.</summary>
    public class InstructorDateSeed
    {
        public Guid Id { get; set; }
        public string Owner { get; set; }
        public Dictionary<string, string> Form { get; set; }
    }
}
