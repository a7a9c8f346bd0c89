/*
 * Declares saving analytics events by module, feature and event name, sending them to the server,
 * and deleting them all.
 */
using System.Threading.Tasks;

namespace RenraNix.Handlers.Interfaces
{
    public interface IDataAnalyticsHandler
    {
        Task DeleteAllDataAnalyticsAsync ();
        void SaveSingleDataAnalytics (string moduleName, string featureName, string eventName);
        Task SendDataAnalyticsToServer ();
    }
}
