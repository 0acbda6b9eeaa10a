/*
 * Platform hook for device layout queries and for opening the settings screen.
 */
namespace AppTrainer.Interfaces
{
    public interface IDeviceSettings
    {
        bool Frameless();
        int SizeCategory();
        void OpenSettings();
    }
}
