using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace AppTrainer.VOs
{
	/// <summary>
	/// A change notice shown in the updates list (new, changed or deleted message or appointment).
	/// </summary>
	public class UserLogEntry
	{
		public UserLogEntryType Type { get; set; }

		public UserLogEntryAction Action { get; set; }

		public string Anchor { get; set; }

		public DateTime AnchorDate { get; set; }

		public DateTime Created { get; set; }

		public bool IsRead { get; set; }

		public string Title { get; set; }

		public Guid RelatedKey { get; set; }

		public Dictionary<string, string> MessagesKeyValue { get; set; } = new Dictionary<string, string>();

		public string Date => DateFormater.GetDateTime(Created);

		/// <summary>Created entries keep their text under the key "new", which is not shown.</summary>
		public string Details => string.Join(Environment.NewLine, MessagesKeyValue.Select(kv => kv.Key == "new" ? kv.Value : string.IsNullOrEmpty(kv.Value) ? kv.Key : kv.Key + Environment.NewLine + kv.Value));

		public string BadgeText => Action.ToString();

		public Color BadgeColor => Color.White;

		public Color BadgeGround => Action == UserLogEntryAction.Created ? Color.Green : Action == UserLogEntryAction.Updated ? Color.Orange : Color.Red;
	}

	/// <summary>
	/// Explicit numbers fix each action and type, so keep them when adding members.
	/// </summary>
	public enum UserLogEntryAction
	{
		Created = 0,
		Updated = 1,
		Deleted = 2
	}

	public enum UserLogEntryType
	{
		Message = 0,
		Operation = 1,
		Event = 2,
		Vacation = 3,
		InstructorDate = 4,
		PracticalTrainingUnit = 5,
		SingleAppointment = 6
	}
}
