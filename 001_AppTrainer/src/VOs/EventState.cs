/*
 * Pairs an EventStateEnum value with its display text. A new instance starts as Undefined, and
 * Event.EventState fills both fields.
 */
namespace AppTrainer.VOs
{
    public class EventState
    {
        public EventState()
        {
            // set undefined state
            this.Type = EventStateEnum.Undefined;
            this.Description = string.Empty;
        }

        public EventStateEnum Type { get; set; }

        public string Description { get; set; }
    }
}
