/*
 * Bundles a time entry to send with its error handler, an optional ready-made request and a
 * force-timer flag.
 */
using System;
using Garlelio.Shared.Handlers.Interfaces;

namespace Garlelio.Shared.Model.Config
{
    public class SendEntryConfig
    {
        public SendEntryConfig(TimeEntry timeEntry, IHttpErrorHandler httpErrorHandler, bool forceTimer = false, TimeEntryRequest predefinedTimeEntryRequest = null)
        {
            // A null entry fails here with ArgumentNullException, while the other arguments may be
            // null.
            ArgumentNullException.ThrowIfNull(timeEntry, nameof(timeEntry));

            TimeEntry = timeEntry;
            PredefinedTimeEntryRequest = predefinedTimeEntryRequest;
            HttpErrorHandler = httpErrorHandler;
            ForceTimer = forceTimer;
        }

        public TimeEntry TimeEntry { get; set; }
        public TimeEntryRequest PredefinedTimeEntryRequest { get; set; }
        public IHttpErrorHandler HttpErrorHandler { get; set; }
        public bool ForceTimer { get; set; }
        /// <summary>
        /// Not set by the constructor, so it stays false unless assigned afterwards.
        /// </summary>
        public bool FromShutdownEvent { get; set; }
    }
}
