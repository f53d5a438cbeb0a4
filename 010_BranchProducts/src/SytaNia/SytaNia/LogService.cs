// The app's log service: the app's own lines as AppShell logs and the payment SDK's as MelveDex logs, kept when at or
// above the "LogLevelLog" preference. Logging never fails the caller (e.g. before LOGTABLE exists).
using System;
using LSPay.Domain;
using LSRetail.Omni.Domain.DataModel.Base.Log;
using LSRetail.Omni.Domain.Services.Base.Logs;
using LSRetail.Omni.Infrastructure.Data.SQLite.Logs;
using SytaNia.Utils;

namespace SytaNia
{
    public class LogService : LSRetail.Omni.Domain.Services.Base.Logs.LogService, ILogService
    {
        public LogService(ILogRepository repository) : base(repository)
        {
        }

        public static void Log(LogLevel level, string message)
        {
            new LogService(new LogRepository()).Keep(level, LogType.AppShell, message, null);
        }

        void ILogService.Debug(string message)
        {
            Keep(LogLevel.Debug, LogType.MelveDex, message, null);
        }

        void ILogService.Error(string message, Exception exception)
        {
            Keep(LogLevel.Error, LogType.MelveDex, message + Environment.NewLine + exception?.Message, exception?.StackTrace);
        }

        private void Keep(LogLevel level, LogType type, string message, string stacktrace)
        {
            try
            {
                if (level >= (LogLevel)PreferenceUtils.GetInt(Android.App.Application.Context, "LogLevelLog", 1))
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
