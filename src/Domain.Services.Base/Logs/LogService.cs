// Writing and reading the app's log through a log repository.
using System.Collections.Generic;
using System.Threading.Tasks;
using LSRetail.Omni.Domain.DataModel.Base.Log;

namespace LSRetail.Omni.Domain.Services.Base.Logs
{
    public interface ILogRepository
    {
        void Add(Log log);
        List<Log> Get(LogLevel level, LogType type);
    }

    public class LogService
    {
        private readonly ILogRepository repository;

        public LogService(ILogRepository repository)
        {
            this.repository = repository;
        }

        public void Write(LogLevel level, LogType type, string message, string stacktrace = null)
        {
            repository.Add(new Log { LogLevel = level, LogType = type, Message = message, Stacktrace = stacktrace });
        }

        // The logs of this type at or above the level, newest first.
        public Task<List<Log>> GetAsync(LogLevel level, LogType type)
        {
            return Task.Run(() => repository.Get(level, type));
        }
    }
}
