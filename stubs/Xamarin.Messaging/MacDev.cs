// Stand-in for the build host's messaging library: the task logging helper LocalUnzip calls.
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;

namespace Xamarin.MacDev.Tasks
{
    public static class LoggingExtensions
    {
        public static void LogTaskProperty(this TaskLoggingHelper log, string propertyName, object value)
            => log.LogMessage(MessageImportance.Low, "  {0}: {1}", propertyName, value);
    }
}
