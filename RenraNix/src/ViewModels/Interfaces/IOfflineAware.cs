/*
 * Tells a component whether the app is now offline.
 */
namespace RenraNix.ViewModels.Interfaces
{
    public interface IOfflineAware
    {
        void OnOfflineChanged (bool isOffline);
    }
}
