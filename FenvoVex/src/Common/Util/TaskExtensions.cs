using System;
using System.Threading.Tasks;

namespace FenvoVex.Common.Util
{
    public static class TaskExtensions
    {
        /// <summary>
        /// The task's result, or a TimeoutException when it has not finished within the timeout
        /// (the task itself is not cancelled).
        /// </summary>
        public static Task<T> TimeoutAfter<T>(this Task<T> task, TimeSpan timeout)
        {
            return task.WaitAsync(timeout);
        }
    }
}
