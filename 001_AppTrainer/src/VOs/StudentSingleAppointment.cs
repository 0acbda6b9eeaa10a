namespace AppTrainer.VOs
{
    /// <summary>
    /// Participant of a single appointment.
    /// </summary>
    public class StudentSingleAppointment : StudentBase
    {
    }
}
