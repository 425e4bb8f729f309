using NLog;
using NLog.Config;
using NLog.Targets;
using SoltaRia.GALRILOR.Applications.Helpers;

namespace SoltaRia.GALRILOR.Applications
{
    /// <summary>
    /// The program's one logger. Without an NLog.config it writes to the log file in the
    /// program's data folder.
    /// </summary>
    public static class Log
    {
        public static Logger Logger { get; } = CreateLogger();

        private static Logger CreateLogger()
        {
            if (LogManager.Configuration == null)
            {
                var config = new LoggingConfiguration();
                config.AddRuleForAllLevels(new FileTarget("file") { FileName = ApplicationConstants.LogPath });
                LogManager.Configuration = config;
            }
            return LogManager.GetLogger("GALRILOR");
        }
    }
}

namespace SoltaRia.GALRILOR.Logging
{
}
