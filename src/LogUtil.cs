using Serilog;

namespace GifClient
{
    /// <summary>
    /// 日志，写到 Documents/Gifify/logs
    /// </summary>
    public static class LogUtil
    {
        private static readonly ILogger logger = new LoggerConfiguration()
            .WriteTo.File(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Gifify", "logs", "log.txt"), rollingInterval: RollingInterval.Day)
            .CreateLogger();

        public static void Error(string message) => logger.Error(message);

        public static void Error(Exception exception, string message) => logger.Error(exception, message);

        public static void Information(string message) => logger.Information(message);
    }
}
