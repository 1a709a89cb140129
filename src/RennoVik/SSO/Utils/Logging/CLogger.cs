/*
 * Static logging front end over WriteLogger and ReadLogger. Every write method takes one shared
 * lock. Most pass the calling type found on the stack to WriteLogger.ForContext, then write one
 * entry whose text starts with the ErrorMarkerEnum name, e.g. "Warn disk low". ErrorForLog and
 * InfoForLog instead pass each LoggerModel field to ForContext as a named value and write only the
 * marker. InitLogger and InitLoggerApp register logging on the host builder and the app pipeline,
 * while CloseAndFlush and Read pass straight through.
 */
using RennoVik.SSO.Configuration.Enums;
using DevNet.Logger;
using DevNet.Logger.Application;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;
using Nest;
using System.Diagnostics;

namespace RennoVik.SSO.Utils.Logging
{
    public static class CLogger
    {
        /// <summary>
        /// Shared by every write method, so a ForContext call and the entry after it are never
        /// interleaved with another thread's.
        /// </summary>
        private static readonly object syncRoot = new object();

        public static void InitLogger(this IHostApplicationBuilder webApplicationBuilder)
        {
            webApplicationBuilder.AddDevNetLogging();
        }

        public static void InitLoggerApp(this IApplicationBuilder app)
        {
            app.AddDevNetLoggingApp();
        }

        public static void CloseAndFlush()
        {
            WriteLogger.CloseAndFlush();
        }

        /// <summary>
        /// Only Warn is written at warning level. Info, Proc, Verbose and any other marker are
        /// written at information level, and the marker name tells them apart.
        /// </summary>
        public static void Write(ErrorMarkerEnum markerEnum, string message, params object[] args)
        {
            lock (syncRoot)
            {
                WriteLogger.ForContext(GetCallingType());
                if (markerEnum == ErrorMarkerEnum.Warn)
                {
                    // string.Format runs before logging, so braces in message are placeholders for
                    // args; an index with no matching argument throws FormatException.
                    WriteLogger.Warning(markerEnum.ToString() + " " + string.Format(message, args));
                }
                else
                {
                    WriteLogger.Information(markerEnum.ToString() + " " + string.Format(message, args));
                }
            }
        }

        public static void Information(string message, params object[] args)
        {
            Write(ErrorMarkerEnum.Info, message, args);
        }

        public static void Processing(string message, params object[] args)
        {
            Write(ErrorMarkerEnum.Proc, message, args);
        }

        public static void Warn(string message, params object[] args)
        {
            Write(ErrorMarkerEnum.Warn, message, args);
        }

        public static void Verbose(string message, params object[] args)
        {
            Write(ErrorMarkerEnum.Verbose, message, args);
        }

        public static void Fatal(Exception ex, string message, params object[] args)
        {
            lock (syncRoot)
            {
                WriteLogger.ForContext(GetCallingType());
                // Unlike the other methods, Fatal passes message and args on unformatted and
                // without a marker.
                WriteLogger.Fatal(ex, message, args);
            }
        }

        public static void Error(Exception ex, string message, params object[] args)
        {
            lock (syncRoot)
            {
                WriteLogger.ForContext(GetCallingType());
                // Gives the same "Error " prefix as the other Error overloads.
                WriteLogger.Error(ex, ErrorMarkerEnum.Error + " " + string.Format(message, args));
            }
        }

        public static void Error(string message, params object[] args)
        {
            lock (syncRoot)
            {
                WriteLogger.ForContext(GetCallingType());
                WriteLogger.Error(ErrorMarkerEnum.Error.ToString() + " " + string.Format(message, args));
            }
        }

        /// <summary>
        /// Chosen over the params overload when no args are given. It skips string.Format, so
        /// braces in message are kept as they are.
        /// </summary>
        public static void Error(string message)
        {
            lock (syncRoot)
            {
                WriteLogger.ForContext(GetCallingType());
                WriteLogger.Error(ErrorMarkerEnum.Error.ToString() + " " + message);
            }
        }

        public static void ErrorForLog(LoggerModel model, string schoolId)
        {
            lock (syncRoot)
            {
                // schoolId becomes the property name, with the Info marker as its value, in both
                // the error and info variants.
                WriteLogger.ForContext(schoolId, ErrorMarkerEnum.Info.ToString());
                WriteLogger.ForContext("DateTime", model.DateTime);
                WriteLogger.ForContext("IPAddress", model.IPAddress);
                WriteLogger.ForContext("UserCode", model.UserCode);
                WriteLogger.ForContext("UserRole", model.UserRole);
                WriteLogger.ForContext("Details", model.Details);
                WriteLogger.ForContext("StatusCode", model.StatusCode);
                WriteLogger.ForContext("LogType", model.LogType);
                WriteLogger.ForContext("Action", model.Action);
                WriteLogger.ForContext("Controller", model.Controller);
                // The entry text is just the marker; the details are in the context values set
                // above.
                WriteLogger.Error(ErrorMarkerEnum.Error.ToString());
            }
        }

        /// <summary>
        /// Same as ErrorForLog, but written at information level with the Info marker.
        /// </summary>
        public static void InfoForLog(LoggerModel model, string schoolId)
        {
            lock (syncRoot)
            {
                WriteLogger.ForContext(schoolId, ErrorMarkerEnum.Info.ToString());
                WriteLogger.ForContext("DateTime", model.DateTime);
                WriteLogger.ForContext("IPAddress", model.IPAddress);
                WriteLogger.ForContext("UserCode", model.UserCode);
                WriteLogger.ForContext("UserRole", model.UserRole);
                WriteLogger.ForContext("Details", model.Details);
                WriteLogger.ForContext("StatusCode", model.StatusCode);
                WriteLogger.ForContext("LogType", model.LogType);
                WriteLogger.ForContext("Action", model.Action);
                WriteLogger.ForContext("Controller", model.Controller);
                WriteLogger.Information(ErrorMarkerEnum.Info.ToString());
            }
        }

        /// <summary>
        /// Passes the search filters, sort, page and page size to ReadLogger; page defaults to 1
        /// and page size to 100.
        /// </summary>
        public static LogDataResponse Read(List<Func<QueryContainerDescriptor<object>, QueryContainer>> query, SortDescriptor<object> sortDescriptor, int page = 1, int PageSize = 100)
        {
            return ReadLogger.GetData(query, sortDescriptor, page, PageSize);
        }

        private static Type GetCallingType()
        {
            // Skips this frame and the one that called it, then takes the first frame whose
            // declaring type is outside CLogger. Returns object when no frame has one.
            StackFrame[] frames = new StackTrace(2, fNeedFileInfo: true).GetFrames();
            if (frames != null)
            {
                Type declaringType;
                foreach (StackFrame stackFrame in frames)
                {
                    // Frames whose method has no declaring type are passed over.
                    declaringType = stackFrame.GetMethod().DeclaringType;
                    if (declaringType != null && declaringType != typeof(CLogger))
                    {
                        return declaringType;
                    }
                }
            }

            return typeof(object);
        }
    }
}
