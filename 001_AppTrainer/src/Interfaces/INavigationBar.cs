/*
 * Platform hook that turns the navigation back button on or off.
 */
namespace AppTrainer.Interfaces
{
    public interface INavigationBar
    {
        void EnableNavigationBackButton(bool enable);
    }
}
