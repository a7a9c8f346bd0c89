/*
 * Declares a description cache keyed by tracking mode: store a description, read it back by mode,
 * or clear every cached one.
 */
using Garlelio.Shared.Enums;

namespace RenraNix.Handlers.Interfaces
{
    public interface IDescriptionHandler
    {
        void ResetCachedDescriptions ();
        void CacheDescription (string description, TimeTrackingMode timeTrackingMode);
        string GetCachedDescription (TimeTrackingMode timeTrackingMode);
    }
}
