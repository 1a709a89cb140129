namespace AsyncHandlerManager.RMQProvider.Constants
{
    /// <summary>
    /// Same text as QueueNamePrefix.DeadLetter, so both names share one prefix.
    /// </summary>
    public static class ExchangeNamePrefix
    {
        /// <summary>
        /// شناساگر ایکسچنج‌های دلیت لیتر
        /// </summary>
        public const string DeadLetter = "DeadLetter";
    }
}
