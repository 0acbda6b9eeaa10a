/*
 * Platform hook for showing a message as a long or short alert.
 */
namespace AppTrainer.Interfaces
{
    public interface IMessage
    {
		void LongAlert(string message);
        void ShortAlert(string message);
    }
}
