// Stand-in for NetSparkleUpdater.Interfaces.ILogger (not served here): where the updater writes its log.
namespace NetSparkleUpdater.Interfaces;

public interface ILogger
{
    /// <summary>
    /// The message is a composite format string for the arguments.
    /// </summary>
    void PrintMessage(string message, params object[] arguments);
}
