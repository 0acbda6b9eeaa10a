namespace AppTrainer.VOs
{
    /// <summary>
    /// Request codes sent with ChangeEventState (not the display state EventStateEnum).
    /// </summary>
    public enum States
    {
        pending = 0,
        confirmed = 1,
        negotation = 2,
        rejected = 3
    }
}
