/*
 * Implements IIdentityLogger with a minimum-level filter: IsEnabled accepts levels at or above the
 * configured threshold, while Log discards every entry it receives.
 */
using Microsoft.IdentityModel.Abstractions;

namespace FenvoVex.MsalClient
{
    public class IdentityLogger : IIdentityLogger
    {
        private EventLogLevel _minLogLevel = EventLogLevel.LogAlways;

        public IdentityLogger(EventLogLevel minLogLevel = EventLogLevel.LogAlways)
        {
            _minLogLevel = minLogLevel;
        }

        public bool IsEnabled(EventLogLevel eventLogLevel)
        {
            return eventLogLevel >= _minLogLevel;
        }

        public void Log(LogEntry entry)
        {
        }
    }
}
