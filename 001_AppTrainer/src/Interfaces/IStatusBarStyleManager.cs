/*
 * Platform hook for a colored status bar (given a hex color) or a white one.
 */
namespace AppTrainer.Interfaces
{
    public interface IStatusBarStyleManager
    {
        void SetColoredStatusBar(string hexColor);
        void SetWhiteStatusBar();
    }
}
