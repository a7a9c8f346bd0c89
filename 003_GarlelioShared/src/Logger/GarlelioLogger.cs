namespace Garlelio.Shared.Logger
{
    /// <summary>
    /// Static facade; every call is a no-op until ConfigureLogger has set a logger.
    /// </summary>
    public static class GarlelioLogger
    {
        private static ICustomLogger? _customLogger;

        public static void ConfigureLogger(ICustomLogger customLogger)
        {
            // The previous logger is disposed before the new one is set, so only one queue worker
            // stays alive.
            _customLogger?.Dispose();
            _customLogger = null;
            _customLogger = customLogger;
        }

        public static void AddCritical(Exception ex, string? message = null)
        {
            _customLogger?.AddCritical(ex, message);
        }

        public static void AddError(Exception ex, string? message = null)
        {
            _customLogger?.AddError(ex, message);
        }

        public static void AddWarning(string warning)
        {
            _customLogger?.AddWarning(warning);
        }

        public static void AddInfo(string info)
        {
            _customLogger?.AddInfo(info);
        }

        public static void AddDebug(string debugInfo)
        {
            _customLogger?.AddDebug(debugInfo);
        }

        public static void AddTrace(string trace)
        {
            _customLogger?.AddTrace(trace);
        }
    }
}
