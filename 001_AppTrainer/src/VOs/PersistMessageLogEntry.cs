/*
 * Pairs a message with the time its log entry was created.
 */
using System;

namespace AppTrainer.VOs
{
    public class PersistMessageLogEntry
    {
        public DateTime Created { get; set; }
        public Message Message { get; set; }
    }
}
