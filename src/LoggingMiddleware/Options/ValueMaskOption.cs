using LoggingMiddleware.Enums;

namespace LoggingMiddleware.Options
{
    internal class ValueMaskOption
    {
        /// <summary>
        /// URL for exclusion
        /// </summary>
        public string Url { get; set; }
        /// <summary>
        /// Depending on the ExcludeParam key, this is a header or query name, a body JSONPath, or a
        /// path substring.
        /// </summary>
        public string Value { get; set; }
        /// <summary>
        /// What to do with the excluded value
        /// </summary>
        public ExcludeAction ExcludeAction { get; set; }
        /// <summary>
        /// Value to be used in the excluded value place
        /// </summary>
        public string Mask { get; set; } = string.Empty;
    }
}
