/*
 * Platform hook for reading and setting screen brightness as a float factor.
 */
namespace AppTrainer.Interfaces
{
    public interface IBrightnessService
    {
        void SetBrightness(float factor);
        float GetBrightness();
    }
}
