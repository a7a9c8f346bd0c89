/*
 * Holds the time entries the details view returns to its caller.
 */
using System.Collections.Generic;
using Garlelio.Shared.Model;

namespace RenraNix.ViewData;

public class DetailsViewOutputData
{
    #region public Properties

    public List<TimeEntry> OutputEntries { get; set; }

    #endregion
}
