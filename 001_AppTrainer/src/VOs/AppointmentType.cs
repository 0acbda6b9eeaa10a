/*
 * Kinds of calendar entry, with None for entries of no kind.
 */
namespace AppTrainer.VOs
{
	public enum AppointmentType
	{
		InstructorDate,
		Event,
		SingleAppointment,
		PracticalTrainingUnit,
		None
	}
}
