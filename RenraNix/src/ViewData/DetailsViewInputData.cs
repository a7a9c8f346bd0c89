/*
 * Carries what a caller passes when opening the time-entry details view: the entries, the titles,
 * which fields are readonly, modal display, and a callback that receives a DialogResult wrapping
 * DetailsViewOutputData on close.
 */
using System;
using System.Collections.Generic;
using Garlelio.Shared.Model;
using RenraNix.Handlers;
using RenraNix.View;
using RenraNix.View.Modals.Base;

namespace RenraNix.ViewData;

public class DetailsViewInputData
{
    public System.Windows.Window CallerWindow { get; set; }

    public bool DateIsReadonly { get; set; }

    public string DefaultDescription { get; set; }

    public bool DescriptionIsReadonly { get; set; }

    public bool EndTimeIsReadonly { get; set; }

    public List<TimeEntry> InputEntries { get; set; }

    /// <summary>
    /// True only for the two edit reasons, an existing entry and a running entry. Every other
    /// opening reason yields false.
    /// </summary>
    public bool IsEditExistingEntry => OpeningReason is DetailsWindowOpeningReason.EDIT_EXISTING_ENTRY or DetailsWindowOpeningReason.EDIT_RUNNING_ENTRY;

    public Action<DialogResult<DetailsViewOutputData>> OnDetailsClosed { get; set; }

    public DetailsWindowOpeningReason OpeningReason { get; set; }

    public bool OverrideCloseDetailsMethod { get; set; }

    /// <summary>
    /// Starts true, while every other flag here starts false.
    /// </summary>
    public bool SaveButtonValidationEnabled { get; set; } = true;

    public bool SendTimeEntryToServerOnSave { get; set; }

    public bool SetDefaultProject { get; set; }

    public bool ShowDetailsAsModal { get; set; }

    public bool StartTimeIsReadonly { get; set; }

    public string Subtitle { get; set; }

    public string Title { get; set; }

    public int? TotalEntriesCount { get; set; }
}
