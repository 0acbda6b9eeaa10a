/*
 * Plain holder for a notification's title, content and type text.
 */
namespace AppTrainer.VOs
{
    public class InstantNotification
    {
        public string Title { get; set; }

        public string Content { get; set; }

        public string Type { get; set; }
    }
}
