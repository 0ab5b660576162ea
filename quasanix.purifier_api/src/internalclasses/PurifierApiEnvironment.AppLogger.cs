using quasanix.msparser;

namespace quasanix.purifier_api.internalclasses
{
    public static partial class PurifierApiEnvironment
    {
        /// <summary>
        /// The application's logger: the same monitor as <see cref="LoggingMonitor"/>.
        /// </summary>
        public static ms_loggingmonitor AppLogger { get { return LoggingMonitor; } }
    }
}
