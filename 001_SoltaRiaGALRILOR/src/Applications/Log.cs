using NLog;

namespace SoltaRia.GALRILOR.Applications
{
    /// <summary>
    /// The program's one logger (NLog; targets come from NLog.config when present).
    /// </summary>
    public static class Log
    {
        public static Logger Logger { get; } = LogManager.GetLogger("GALRILOR");
    }
}

namespace SoltaRia.GALRILOR.Logging
{
}
