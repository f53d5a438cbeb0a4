// The app's log service: the app's own lines as AppShell logs and the payment SDK's as MelveDex logs, kept when at or
// above the "LogLevelLog" preference. Logging never fails the caller (e.g. before LOGTABLE exists).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using LSPay.Domain;
using LSRetail.Omni.Domain.DataModel.Base.Log;
using LSRetail.Omni.Domain.Services.Base.Logs;
using LSRetail.Omni.Infrastructure.Data.SQLite.Logs;
using SytaNia.Utils;

namespace SytaNia
{
    public class LogService : LSRetail.Omni.Domain.Services.Base.Logs.LogService, ILogService
    {
        // The levels the settings offer, with the names they show.
        private static readonly Dictionary<LogLevel, int> levelNames = new Dictionary<LogLevel, int>
        {
            { LogLevel.Verbose, Resource.String.log_level_verbose },
            { LogLevel.Debug, Resource.String.log_level_debug },
            { LogLevel.AdditionalInfo, Resource.String.menu_log_additional_info },
            { LogLevel.Information, Resource.String.menu_log_information },
            { LogLevel.Error, Resource.String.menu_log_error }
        };

        public LogService(ILogRepository repository) : base(repository)
        {
        }

        /// <summary>
        /// Builds a new service over a new LogRepository on each call and keeps the line as an
        /// AppShell log with no stack trace.
        /// </summary>
        public static void Log(LogLevel level, string message)
        {
            new LogService(new LogRepository()).Keep(level, LogType.AppShell, message, null);
        }

        public static List<string> GetLogLevelStrings(Context context) => levelNames.Values.Select(context.GetString).ToList();

        public static string GetLogLevelString(Context context, LogLevel level) => context.GetString(levelNames[level]);

        /// <summary>
        /// The reverse of GetLogLevelString; a string that matches no level's name makes First
        /// throw InvalidOperationException.
        /// </summary>
        public static LogLevel GetLogLevelType(Context context, string levelString) =>
            levelNames.First(x => context.GetString(x.Value) == levelString).Key;

        void ILogService.Debug(string message)
        {
            Keep(LogLevel.Debug, LogType.MelveDex, message, null);
        }

        void ILogService.Error(string message, Exception exception)
        {
            // With a null exception, the message is followed by a line break and nothing more, and
            // the stack trace is null.
            Keep(LogLevel.Error, LogType.MelveDex, message + Environment.NewLine + exception?.Message, exception?.StackTrace);
        }

        private void Keep(LogLevel level, LogType type, string message, string stacktrace)
        {
            try
            {
                // Compares level numbers with the stored one, which defaults to Debug (1). With
                // the preference at Information (3), Verbose, Debug and AdditionalInfo lines are
                // dropped, and Information and Error lines are kept.
                if (level >= (LogLevel)PreferenceUtils.GetInt(Android.App.Application.Context, "LogLevelLog", (int)LogLevel.Debug))
                {
                    Write(level, type, message, stacktrace);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
