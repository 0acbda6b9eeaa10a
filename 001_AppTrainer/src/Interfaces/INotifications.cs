/*
 * Platform hook reporting whether notifications are registered.
 */
namespace AppTrainer.Interfaces
{
    public interface INotifications
    {
        bool registeredForNotifications();
    }
}
