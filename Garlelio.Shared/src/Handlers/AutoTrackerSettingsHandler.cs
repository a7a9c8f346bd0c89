/*
 * Reads and replaces the stored auto-tracker settings through an injected repository. Reading
 * takes the first stored record. If there is none, or the read throws, it returns a new default
 * instance instead, and a thrown exception is logged first. Saving deletes every stored record
 * before inserting the given one, which is why reading only needs the first record.
 */
using System;
using Garlelio.Shared.Logger;
using System.Linq;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Model;
using Garlelio.Shared.Repositories;
using Garlelio.Shared.Repositories.Base;
using Garlelio.Shared.Repositories.Interfaces;
using Microsoft.Extensions.Logging;

namespace Garlelio.Shared.Handlers
{
    public class AutoTrackerSettingsHandler : IAutoTrackerSettingsHandler
    {
        private IOldRepository<GarlelioAutoTracker> _autoTrackerSettingsRepository;

        public AutoTrackerSettingsHandler(IOldRepository<GarlelioAutoTracker> autoTrackerSettingsRepository)
        {
            _autoTrackerSettingsRepository = autoTrackerSettingsRepository;
        }

        public GarlelioAutoTracker GetSettings()
        {
            try
            {
                var results = _autoTrackerSettingsRepository.GetAll();

                return results.FirstOrDefault() 
                    ?? new GarlelioAutoTracker();
            }
            catch (Exception ex)
            {
                GarlelioLogger.AddToLog(ex);
                return new GarlelioAutoTracker();
            }
        }

        public void SaveSettings(GarlelioAutoTracker garlelioAutoTracker)
        {
            // Unlike GetSettings, this method catches nothing, so an exception from DeleteAll
            // skips the insert and reaches the caller.
            _autoTrackerSettingsRepository.DeleteAll(); // Delete old records
            _autoTrackerSettingsRepository.Insert(garlelioAutoTracker);
        }
    }
}
