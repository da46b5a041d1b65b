// Stands in for the host program's task utilities.
using System;
using System.Threading.Tasks;

namespace Brimerel.Xcalibur.Service.Utilities
{
    public static class AsyncUtilities
    {
        /// <summary>
        /// Lets the task run without waiting for it; its exception goes to the handler, and
        /// onCompleted, where given, runs after it succeeds.
        /// </summary>
        public static async void FireAndForget(Task task, Action<Exception> onException, bool continueOnCapturedContext, Action onCompleted)
        {
            try
            {
                await task.ConfigureAwait(continueOnCapturedContext);
                onCompleted?.Invoke();
            }
            catch (Exception ex)
            {
                onException?.Invoke(ex);
            }
        }
    }
}
