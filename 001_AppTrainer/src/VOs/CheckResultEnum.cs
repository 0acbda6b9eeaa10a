namespace AppTrainer.VOs
{
    /// <summary>
    /// Values of CheckResult.Result; 0 means success.
    /// </summary>
    public static class CheckResultEnum
    {
        public const int Success = 0;
    }
}
