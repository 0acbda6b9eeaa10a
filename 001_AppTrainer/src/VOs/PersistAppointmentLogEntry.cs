/*
 * Pairs an appointment with the time its log entry was created.
 */
using System;

namespace AppTrainer.VOs
{
    public class PersistAppointmentLogEntry
    {
        public DateTime Created { get; set; }
        public AppointmentBase Appointment { get; set; }
    }
}
