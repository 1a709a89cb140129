/*
 * Fields of one log record for CLogger.ErrorForLog or InfoForLog. DateTime holds the UTC time the
 * object was created unless it is overwritten.
 */
using System;

namespace RennoVik.SSO.Utils.Logging
{
    public class LoggerModel
    {
        public string IPAddress { get; set; }
        public string UserCode { get; set; }
        public string UserRole { get; set; }
        public string Details { get; set; }
        public string StatusCode { get; set; }
        public string LogType { get; set; }
        public string Controller { get; set; }
        public string Action { get; set; }
        public DateTime DateTime { get; set; } = DateTime.UtcNow;
    }
}
