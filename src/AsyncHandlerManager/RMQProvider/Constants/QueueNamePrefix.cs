namespace AsyncHandlerManager.RMQProvider.Constants
{
    /// <summary>
    /// Same text as ExchangeNamePrefix.DeadLetter, so both names share one prefix.
    /// </summary>
    public static class QueueNamePrefix
    {
        /// <summary>
        /// شناساگر صف‌های دلیت لیتر
        /// </summary>
        public const string DeadLetter = "DeadLetter";
    }
}
