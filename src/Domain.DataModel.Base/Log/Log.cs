// A line of the app's log (the LOGTABLE row): its level and whether the app (AppShell) or the payment SDK (MelveDex) wrote it.
using System;

namespace LSRetail.Omni.Domain.DataModel.Base.Log
{
    public enum LogLevel
    {
        Verbose = 0,
        Debug = 1,
        AdditionalInfo = 2,
        Information = 3,
        Error = 4
    }

    public enum LogType
    {
        AppShell = 0,
        MelveDex = 1
    }

    public class Log
    {
        public int Id { get; set; }
        public LogLevel LogLevel { get; set; }
        public LogType LogType { get; set; }
        public string Message { get; set; }
        public string Stacktrace { get; set; }
        public DateTime TimeStamp { get; set; }
    }
}
