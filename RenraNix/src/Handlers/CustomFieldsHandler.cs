/*
 * Builds custom-field input controls for a time entry, fills them, places them in a panel, and
 * turns their state into request data. Workspace field definitions are fetched into
 * WorkspaceCustomFields, but only when online and on a pro plan. SetupCustomFieldsForEntry then
 * rebuilds the shared _currentCustomFieldControls list on the UI dispatcher and copies its
 * contents into the entry's customFieldValues. The async render path does the same, then places
 * the controls in a panel and sets the panel's visibility. Validation, the missing-names lookup
 * and GetModifiedCustomFields all read that same list, so they reflect the most recent setup call.
 */
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Model;
using Garlelio.Shared.Model.TimeEntryPutRequests;
using RenraNix.Controls.Base;
using RenraNix.Controls.CustomFields;
using RenraNix.DispatcherWrapper;
using RenraNix.Extensions;
using RenraNix.Handlers.Base;
using RenraNix.Handlers.Interfaces;
using RenraNix.ViewModels.Base;
using RenraNix.ViewModels.CustomFields;
using RenraNix.ViewModels.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace RenraNix.Handlers;

public class CustomFieldsHandler : RenraNixHandlerBase, ICustomFieldsHandler
{
	private readonly IUserHandler _userHandler;
	private readonly IHttpErrorHandler _httpErrorHandler;
	private readonly ILocalDataHandler _localDataHandler;
	private readonly IDispatcherWrapper _dispatcherWrapper;
	/// <summary>
	/// Controls of these types keep their own Type as the field type when values are populated; see
	/// GetCustomFieldType.
	/// </summary>
	private readonly static string[] CF_EXEPTIONS = new string[3] { "TXT", "LINK", "NUMBER" };
	/// <summary>
	/// Created once in the constructor and readonly, so it is cleared and refilled on each setup
	/// rather than replaced.
	/// </summary>
	private readonly List<ICustomFieldControl> _currentCustomFieldControls;

	public CustomFieldsHandler(IUserHandler userHandler, IHttpErrorHandler httpErrorHandler, ILocalDataHandler localDataHandler, IDispatcherWrapper dispatcherWrapper) : base(userHandler)
	{
		_userHandler = userHandler;
		_httpErrorHandler = httpErrorHandler;
		_localDataHandler = localDataHandler;
		_dispatcherWrapper = dispatcherWrapper;
		_currentCustomFieldControls = new List<ICustomFieldControl>();
	}

	/// <summary>
	/// Set on every SetupCustomFieldsForEntry call, to an empty string for a null entry, even when
	/// no controls are built.
	/// </summary>
	public string CurrentTimeEntryId { get; private set; }

	/// <summary>
	/// Stays null until LoadWorkspaceCustomFieldsFromServerAsync completes, and while it is null
	/// setup does nothing.
	/// </summary>
	public List<CustomField> WorkspaceCustomFields { get; set; }

	public bool AreCurrentCustomFieldControlsValid(
	)
	{
		// An empty list counts as valid, so an entry with no custom fields passes; otherwise every
		// control must report IsValid.
		if (_currentCustomFieldControls != null && _currentCustomFieldControls.Count != 0)
		{
			return !_currentCustomFieldControls.Any((ICustomFieldControl x) => !x.IsValid);
		}
		return true;
	}

	/// <summary>
	/// Invalid controls are treated as unpopulated fields, and their ids are matched against
	/// WorkspaceCustomFields to get names. Example: control A is valid and control B is invalid,
	/// with definitions A "Client" and B "Region"; the result is ["Region"]. Names come back in
	/// workspace-definition order.
	/// </summary>
	public List<string> GetRequiredCustomFieldNamesThatAreNotPopulated(
	)
	{
		List<ICustomFieldControl> currentCustomFieldControls = _currentCustomFieldControls;
		if (currentCustomFieldControls == null || currentCustomFieldControls.Count <= 0)
		{
			return new List<string>();
		}
		IEnumerable<string> notPopulatedCustomFieldsIds = from x in _currentCustomFieldControls.Where((ICustomFieldControl x) => !x.IsValid)
			select x.Id;
		if (notPopulatedCustomFieldsIds == null || !notPopulatedCustomFieldsIds.Any())
		{
			return new List<string>();
		}
		IEnumerable<CustomField> source = from x in WorkspaceCustomFields
			where notPopulatedCustomFieldsIds.Contains(x.id)
			select x;
		return (from x in source
			select x.name)?.ToList();
	}

	public Task LoadWorkspaceCustomFieldsFromServerAndSetupRunningEntryAsync(
		TimeEntry? currentTimeEntry,
		Workspace? activeWorkspace,
		bool isStarted,
		bool isOffline
	)
	{
		// Returns at once when offline, without a workspace, or when the workspace is not on the
		// pro plan; WorkspaceCustomFields then keeps its previous value.
		if (isOffline || activeWorkspace == null || !activeWorkspace.IsOnProPlan())
		{
			return Task.CompletedTask;
		}

		return PerformHandlerActionWithoutResultAsync(async () =>
		{
			await LoadWorkspaceCustomFieldsFromServerAsync();
			// Setup runs only after the fetch completes, so the new definitions drive the
			// controls; it is done only for started entries.
			if (isStarted && currentTimeEntry != null)
			{
				SetupCustomFieldsForEntry(currentTimeEntry);
			}
		});
	}

	public Task LoadWorkspaceCustomFieldsFromServerAsync()
	{
		return PerformHandlerActionWithoutResultAsync(async () =>
		{
			// Reads the static active workspace rather than a caller-supplied one, and the result
			// replaces the list wholesale.
			List<CustomField> value = await _userHandler.GetWorkspaceCustomFields(ViewModelBase.ActiveWorkspace?.id,
				ViewModelBase.CreateDefaultApiConfigData(_httpErrorHandler));
			WorkspaceCustomFields = value;
		});
	}

	public void PopulateCustomFieldValuesForEntry(TimeEntry timeEntry, IEnumerable<ICustomFieldControl> customFieldControls)
	{
		try
		{
			if (timeEntry == null || customFieldControls == null)
			{
				return;
			}

			// Existing values are discarded, so only controls whose id matches a workspace
			// definition end up in the entry.
			timeEntry.customFieldValues = [];
			foreach (ICustomFieldControl customFieldControl in customFieldControls)
			{
				CustomField customField = WorkspaceCustomFields?.FirstOrDefault((CustomField cf) => cf.id == customFieldControl.Id);
				if (customField != null)
				{
					CustomFieldValue customFieldValue = new CustomFieldValue();
					// This writes into the shared workspace definition: a TXT, LINK or NUMBER
					// control's Type overwrites customField.type.
					customField.type = GetCustomFieldType(customField, customFieldControl);
					// The value type string comes from the control type, for example NUMBER
					// becomes "double".
					customFieldValue.type = GetCustomFieldValueType(customFieldControl.Type);
					customFieldValue.value = customFieldControl.Content;
					customFieldValue.isRequired = customField.required;
					CustomFieldRequest item = new CustomFieldRequest
					{
						customFieldId = customField.id,
						name = customField.name,
						sourceType = "TIMEENTRY",
						timeEntryId = timeEntry.id,
						type = customField.type,
						value = customFieldValue
					};
					timeEntry.customFieldValues.Add(item);
				}
			}
		}
		catch (Exception ex)
		{
			// Errors are logged and swallowed, so the entry may keep a partially built list.
			GarlelioLogger.AddError(ex);
		}
	}

	/// <summary>
	/// The finally block sets visibility even when setup or rendering throws; the panel is Visible
	/// only when at least one control exists. With no controls, rendering leaves the old children
	/// in place, but the panel is collapsed.
	/// </summary>
	public async Task SetupAndRenderCustomFieldsForEntryAsync(TimeEntry entry, Panel cfHostPanel)
	{
		try
		{
			SetupCustomFieldsForEntry(entry);
			await RenderCustomFieldsAsync(cfHostPanel, _currentCustomFieldControls, _dispatcherWrapper);
		}
		finally
		{
			await _dispatcherWrapper.InvokeAsync(Application.Current, delegate
			{
				cfHostPanel.Visibility = ((_currentCustomFieldControls != null && _currentCustomFieldControls.Count > 0) ? Visibility.Visible : Visibility.Collapsed);
			});
		}
	}

	public void SetupCustomFieldsForEntry(TimeEntry? entry)
	{
		// The id is recorded before the guard, so passing a null entry still clears it.
		CurrentTimeEntryId = entry == null ? string.Empty : entry.id;
		if (entry == null || WorkspaceCustomFields == null)
		{
			return;
		}

		// Generation and population run together on the UI thread, and population reads the
		// freshly generated list.
		_dispatcherWrapper.Invoke(Application.Current, delegate
		{
			GenerateCustomFieldControls(entry);
			PopulateCustomFieldValuesForEntry(entry, _currentCustomFieldControls);
		});
	}

	/// <summary>
	/// Only controls whose IsFieldChanged(entry) returns true produce a request, and the value is
	/// converted by control Type. Example: NUMBER with empty content gives null, MULTI_SELECT with
	/// "a|b" gives ["a","b"], and CHECKBOX with empty content gives false. Types not listed leave
	/// the value unset.
	/// </summary>
	public List<CustomFieldsRequest> GetModifiedCustomFields(TimeEntry? entry)
	{
		List<CustomFieldsRequest> list = new List<CustomFieldsRequest>();
		if (_currentCustomFieldControls == null || _currentCustomFieldControls.Count <= 0)
		{
			return list;
		}
		foreach (ICustomFieldControl item in _currentCustomFieldControls.Where((ICustomFieldControl x) => x.IsFieldChanged(entry)))
		{
			CustomFieldsRequest request = new CustomFieldsRequest
			{
				customFieldId = item.Id
			};
			switch (item.Type)
			{
				case "TXT":
				case "LINK":
                    request.value = item.Content;
                    break;
                case "SINGLE_SELECT":
                    request.value = (string.IsNullOrWhiteSpace(item.Content) ? null : item.Content);
                    break;
                case "NUMBER":
                    if (!string.IsNullOrWhiteSpace(item.Content))
                    {
                        // Content is parsed using the app-wide NumberFormat, the same format the
                        // control's text is expected to use.
                        request.value = NumberFormatUtil.ToDouble(item.Content, ViewModelBase.NumberFormat);
                    }
                    else
                    {
                        request.value = null;
                    }
                    break;
                case "CHECKBOX":
                    // Non-empty content must parse as a boolean; an empty checkbox is sent as
                    // false, not null.
                    request.value = ((!string.IsNullOrWhiteSpace(item.Content)) ? bool.Parse(item.Content) : false);
                    break;
                case "MULTI_SELECT":
                    // Multi-select content holds the chosen options joined by '|'.
                    request.value = ((!string.IsNullOrWhiteSpace(item.Content)) ? item.Content.Split('|') : Array.Empty<string>());
                    break;
            }
			list.Add(request);
		}
		return list;
	}

	/// <summary>
	/// For non-admin users, each value whose field is flagged onlyAdminCanEdit is recomputed by
	/// GetContent. When editing, GetContent receives the saved entry's value for that field; for a
	/// new entry it receives null. Admins, a missing view model or input data, or missing values
	/// leave everything untouched.
	/// </summary>
	public void ResetCustomFieldValuesForNonAdminUser(IDetailsViewModel detailsViewModel)
	{
		if (ViewModelBase.CurrentUser?.isAdmin == true || detailsViewModel == null || detailsViewModel.InputData == null || detailsViewModel.Entry?.customFieldValues == null)
		{
			return;
		}
		// The saved entry is looked up by id in the locally cached time entries, and only when
		// editing an existing entry.
		TimeEntry existingEntry = (detailsViewModel.InputData.IsEditExistingEntry ? _localDataHandler.DataContainer.Data.timeEntriesList.FirstOrDefault((TimeEntry x) => x.id == detailsViewModel.Entry.id) : (null));
		for (int i = 0; i < detailsViewModel.Entry.customFieldValues.Count; i++)
		{
			CustomField workspaceCustomField = WorkspaceCustomFields?.FirstOrDefault((CustomField x) => x.id == detailsViewModel.Entry.customFieldValues[i].customFieldId);
			// Values with a null value object are skipped, because only the inner value is
			// overwritten.
			if (workspaceCustomField != null && workspaceCustomField.onlyAdminCanEdit && detailsViewModel.Entry.customFieldValues[i].value != null)
			{
				detailsViewModel.Entry.customFieldValues[i].value.value = CustomFieldViewModelBase.GetContent(workspaceCustomField, (existingEntry != null) ? existingEntry.customFieldValues?.FirstOrDefault((CustomFieldRequest x) => x.customFieldId == workspaceCustomField.id) : null, detailsViewModel.Entry);
			}
		}
	}

	private void GenerateCustomFieldControls(TimeEntry timeEntry)
	{
		// The list is cleared first, so any early return below leaves no controls.
		_currentCustomFieldControls?.Clear();
		bool? flag = ViewModelBase.ActiveWorkspace?.IsOnProPlan();
		if (WorkspaceCustomFields == null || timeEntry == null || WorkspaceCustomFields.Count == 0 || flag != true)
		{
			return;
		}
		List<CustomField> list = new List<CustomField>();
		// Collects fields whose per-project default is marked VISIBLE (case-insensitive) for the
		// entry's project.
		if (timeEntry.project != null)
		{
			// Prefers project.id and falls back to projectId when that id is null or empty.
			string projectId = (string.IsNullOrEmpty(timeEntry.project?.id) ? timeEntry.projectId : timeEntry.project?.id);
			foreach (CustomField workspaceCustomField in WorkspaceCustomFields)
			{
				if (workspaceCustomField.projectDefaultValues != null && workspaceCustomField.projectDefaultValues?.FirstOrDefault((ProjectDefaultValue projDefValue) => projDefValue.projectId == projectId && string.Equals(projDefValue.status, "VISIBLE", StringComparison.OrdinalIgnoreCase)) != null)
				{
					list.Add(workspaceCustomField);
				}
			}
		}
		List<CustomField> list2 = (from f in WorkspaceCustomFields
			where string.Equals(f.status, "VISIBLE", StringComparison.OrdinalIgnoreCase)
			select f).ToList();
		// Merging by id means a field that is both workspace-visible and project-visible produces
		// a single control.
		Dictionary<string, CustomField> dictionary = new Dictionary<string, CustomField>();
		if (list2.Count > 0)
		{
			foreach (CustomField item in list2)
			{
				dictionary[item.id] = item;
			}
		}
		if (list.Count > 0)
		{
			foreach (CustomField item2 in list)
			{
				dictionary[item2.id] = item2;
			}
		}
		foreach (CustomField value in dictionary.Values)
		{
			// Field types with no mapping yield null and are dropped, as are controls reporting
			// FieldVisible false.
			ICustomFieldControl control = GetControl(value, timeEntry, _dispatcherWrapper);
			if (control != null && control.FieldVisible)
			{
				_currentCustomFieldControls?.Add(control);
			}
		}
	}

	/// <summary>
	/// Construction runs on the UI dispatcher. The entry's first existing value with a matching
	/// field id is passed in, so the control starts with that value. Unknown types yield null; a
	/// constructor exception also yields null and is logged with the entry's description and id.
	/// </summary>
	internal static ICustomFieldControl GetControl(CustomField customField, TimeEntry timeEntry, IDispatcherWrapper dispatcherWrapper)
	{
		return dispatcherWrapper.Invoke<ICustomFieldControl>(Application.Current, delegate
		{
			try
			{
				CustomFieldRequest customFieldValue = null;
				if (timeEntry.customFieldValues != null)
				{
					customFieldValue = timeEntry.customFieldValues?.FirstOrDefault((CustomFieldRequest f) => f.customFieldId == customField.id);
				}
				return customField.type switch
				{
					"TXT" => new TextCustomField(customField, customFieldValue, timeEntry), 
					"LINK" => new LinkCustomField(customField, customFieldValue, timeEntry), 
					"NUMBER" => new NumericCustomField(customField, customFieldValue, timeEntry), 
					"DROPDOWN_SINGLE" => new SingleSelectCustomField(customField, customFieldValue, timeEntry), 
					"DROPDOWN_MULTIPLE" => new MultiSelectCustomField(customField, customFieldValue, timeEntry), 
					"CHECKBOX" => new CheckCustomField(customField, customFieldValue, timeEntry), 
					_ => null, 
				};
			}
			catch (Exception ex)
			{
				GarlelioLogger.AddError(ex, "GetControl failed for entry with description " + timeEntry?.description + " and id " + timeEntry?.id);
				return null;
			}
		});
	}

	/// <summary>
	/// Collects only the panel children that implement ICustomFieldControl. A null dispatcher
	/// wrapper, a null panel or an empty panel gives an empty sequence.
	/// </summary>
	internal static Task<IEnumerable<ICustomFieldControl>> GetCustomFieldControlsFromPanelAsync(Panel panel, IDispatcherWrapper dispatcherWrapper)
	{
		if (dispatcherWrapper == null)
		{
			return Task.FromResult(Enumerable.Empty<ICustomFieldControl>());
		}

		return dispatcherWrapper.InvokeAsync(Application.Current, async delegate
		{
			if (panel?.Children == null || panel.Children.Count == 0)
			{
				return Enumerable.Empty<ICustomFieldControl>();
			}
			List<ICustomFieldControl> list = new List<ICustomFieldControl>();
			foreach (object item in panel.Children)
			{
				ICustomFieldControl customFieldControl = item as ICustomFieldControl;
				if (customFieldControl != null)
				{
					list.Add(customFieldControl);
				}
			}
			return (IEnumerable<ICustomFieldControl>)list;
		});
	}

	/// <summary>
	/// Example: ctrl.Type "NUMBER" returns "NUMBER", while ctrl.Type "SINGLE_SELECT" returns
	/// whatever cf.type holds.
	/// </summary>
	internal static string GetCustomFieldType(CustomField cf, ICustomFieldControl ctrl)
	{
		if (!CF_EXEPTIONS.Contains<string>(ctrl.Type))
		{
			return cf.type;
		}

		return ctrl.Type;
	}

	/// <summary>
	/// Unlisted inputs pass through unchanged, for example "DROPDOWN_SINGLE" stays
	/// "DROPDOWN_SINGLE".
	/// </summary>
	internal static string GetCustomFieldValueType(string input)
	{
		return input switch
		{
			"TXT" => "string", 
			"LINK" => "string", 
			"NUMBER" => "double", 
			"CHECKBOX" => "bool", 
			"SINGLE_SELECT" => "string", 
			"MULTI_SELECT" => "multiselect", 
			_ => input, 
		};
	}

	/// <summary>
	/// Returns true as soon as any value on the entry refers to a definition marked required,
	/// checking each field id once. Required fields that have no entry in customFieldValues are not
	/// counted.
	/// </summary>
	internal static bool IsAnyCustomFieldRequired(TimeEntry? entry, IList<CustomField> allCustomFields)
	{
		if (entry == null || entry.customFieldValues == null || entry.customFieldValues.Count == 0 || allCustomFields == null || allCustomFields.Count == 0)
		{
			return false;
		}
		foreach (CustomFieldRequest customFieldRequest in entry.customFieldValues.DistinctBy((CustomFieldRequest x) => x.customFieldId))
		{
			CustomField customField = allCustomFields.FirstOrDefault((CustomField x) => x.id == customFieldRequest.customFieldId);
			if (customField != null && customField.required)
			{
				return true;
			}
		}
		return false;
	}

	internal static Task RenderCustomFieldsAsync(Panel cfHostPanel, IEnumerable<ICustomFieldControl> cfControls, IDispatcherWrapper dispatcherWrapper)
	{
		return dispatcherWrapper.InvokeAsync(Application.Current, delegate
		{
			// Children are replaced only when at least one control is given; a null or empty
			// sequence leaves the panel's existing children.
			if (cfControls != null && cfHostPanel != null && cfControls.Any())
			{
				try
				{
					cfHostPanel.Children.Clear();
					foreach (ICustomFieldControl cfControl in cfControls)
					{
						if (cfControl != null && cfControl.FieldVisible)
						{
							// Each control is cast to FrameworkElement; a failed cast is caught
							// and logged, and children added before it stay in the panel.
							FrameworkElement frameworkElement = (FrameworkElement)cfControl;
							// Adds 5 units of spacing above and below each control.
							frameworkElement.Margin = new Thickness(0.0, 5.0, 0.0, 5.0);
							cfHostPanel.Children.Add(frameworkElement);
						}
					}
				}
				catch (Exception ex)
				{
					GarlelioLogger.AddError(ex, "RenderCustomFields failed");
				}
			}
		});
	}
}
