/*
 * Chooses whether a separator's line runs across or down its area.
 */
namespace AppTrainer.Controls
{
    public enum SeparatorOrientation { Horizontal, Vertical }
}
