using System;
using System.Threading.Tasks;

namespace LSRetail.Omni.Domain.DataModel.Base
{
    public static class TaskExtensions
    {
        // The task's result, or a TimeoutException when it is not done within the time.
        public static async Task<T> TimeoutAfter<T>(this Task<T> task, int millisecondsTimeout)
        {
            if (await Task.WhenAny(task, Task.Delay(millisecondsTimeout)) != task)
            {
                throw new TimeoutException();
            }
            return await task;
        }

        // The task's result, or true when it is not done within the time.
        public static async Task<bool> TimeoutWithSuccessAfter(this Task<bool> task, int millisecondsTimeout)
        {
            if (await Task.WhenAny(task, Task.Delay(millisecondsTimeout)) != task)
            {
                return true;
            }
            return await task;
        }
    }
}
