namespace AppTrainer.Controls
{
    /// <summary>
    /// SingleLine draws the line at the start of the separator's area, Center in its middle.
    /// </summary>
    public enum StrokeType { SingleLine, Center }
}
