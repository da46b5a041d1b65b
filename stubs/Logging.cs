// Stands in for the host program's logging contract and its logger.
using System;
using System.ComponentModel.Composition;

namespace BrimerelFisher.UXLibrary.Common.Logging
{
    public interface ILogger
    {
        void LogInformation(string message);

        void LogError(string message);

        void LogError(Exception exception);
    }

    /// <summary>
    /// Writes each line to the console.
    /// </summary>
    [Export(typeof(ILogger))]
    public class ConsoleLogger : ILogger
    {
        public void LogInformation(string message) => Console.WriteLine("INFO  " + message);

        public void LogError(string message) => Console.WriteLine("ERROR " + message);

        public void LogError(Exception exception) => LogError(exception.ToString());
    }
}
