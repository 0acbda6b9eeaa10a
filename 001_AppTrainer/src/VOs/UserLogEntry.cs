namespace AppTrainer.VOs
{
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
