/*
 * Models a multi-select custom field as checkable ComboItems built from the field's allowed
 * values. Initialize checks the items named in the first available source: the time entry's value,
 * then the project default, then the workspace default, each a '|'-separated list. It then builds
 * the comma-joined Title, applies base metadata, records InitialTitle and moves checked items to
 * the top. The SelectionChanged command toggles one item and refreshes Title and IsValid.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Garlelio.Shared.Model;
using RenraNix.Controls.ComboBoxes;
using RenraNix.Localization;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

namespace RenraNix.ViewModels.CustomFields;

public partial class MultiSelectCustomFieldViewModel : CustomFieldViewModelBase
{
    #region Properties

    public ObservableCollection<ComboItem> ComboItems
    {
        get => _comboItems;
        set => SetProperty(ref _comboItems, value);
    }

    public string Id { get; }
    public string InitialTitle { get; private set; }

    public override bool IsValid
    {
        get
        {
            // IsValid's change is raised by SelectionChanged, not by the items when they are
            // checked.
            return !MultiSelectCustomField.required || ComboItems.Any(x => x.IsChecked);
        }
    }

    public CustomField MultiSelectCustomField
    {
        get => _multiSelectCustomField;
        set => SetProperty(ref _multiSelectCustomField, value);
    }

    public string Placeholder => MultiSelectCustomField.required
                                    ? MultiSelectCustomField.placeholder + " " + LocalizationStrings.Required
                                    : MultiSelectCustomField.placeholder;

    public string Title
    {
        get => _title;
        set => SetProperty(ref _title, value);
    }
    #endregion

    #region Fields
    /// <summary>
    /// Set once a source has supplied a selection, so lower-priority defaults are skipped.
    /// </summary>
    private bool _hasValue;
    private CustomField _multiSelectCustomField;
    private ObservableCollection<ComboItem> _comboItems = new ObservableCollection<ComboItem>();
    private string _title;
    #endregion

    #region Constructors

    public MultiSelectCustomFieldViewModel(CustomField multiSelectCustomField, CustomFieldRequest timeEntryValue, TimeEntry timeEntry)
    {
        MultiSelectCustomField = multiSelectCustomField;
        Id = multiSelectCustomField.id;
        // This title is overwritten by RefreshComboBoxTitle during Initialize, which leaves it
        // empty when nothing is checked.
        Title = multiSelectCustomField.placeholder;
        Initialize(timeEntryValue, timeEntry);
    }
    #endregion

    #region Methods
    public void PutCheckedItemsOnTopOfTheList()
    {
        // Builds a new collection so the property raises a change, reusing the same item objects.
        // OrderByDescending is stable, so with A, B, C and only C checked the order becomes C, A,
        // B.
        ComboItems = new ObservableCollection<ComboItem>(_comboItems.OrderByDescending(x => x.IsChecked));
    }

    public void RefreshComboBoxTitle()
    {
        if (ComboItems == null || ComboItems.Count <= 0)
        {
            Title = string.Empty;
            return;
        }

        // Checked names are joined by ", " in collection order, so A and C checked gives "A, C".
        var checkedItems = ComboItems.Where(item => item.IsChecked)?.ToList();
        if (checkedItems is null || checkedItems.Count <= 0)
        {
            Title = string.Empty;
            return;
        }

        var checkItemNames = new StringBuilder();
        for (int i = 0; i < checkedItems.Count; i++)
        {
            checkItemNames.Append(checkedItems[i].Name);
            if (i != checkedItems.Count - 1)
                checkItemNames.Append(", ");
        }

        Title = checkItemNames.ToString();
    }

    private void Initialize(CustomFieldRequest timeEntryValue, TimeEntry timeEntry)
    {
        foreach (var item in MultiSelectCustomField.allowedValues)
        {
            _comboItems.Add(new ComboItem(item, false));
        }

        if (timeEntryValue is not null && timeEntryValue.value is not null)
        {
            // Names that are not allowed values are ignored. For example, "A|X" with allowed
            // values A and B checks only A.
            var selectedValues = timeEntryValue.value.value?.Split('|') ?? Array.Empty<string>();
            foreach (var selectedValue in selectedValues)
            {
                var item = _comboItems?.FirstOrDefault(i => i.Name == selectedValue);
                if (item is not null)
                    item.IsChecked = true;
            }
            // Set whenever the entry's value object exists, even if its text is null, so defaults
            // never apply to an entry that already has a value.
            _hasValue = true;
        }

        if (MultiSelectCustomField.projectDefaultValues?.Count > 0 && timeEntry.project is not null && !_hasValue)
        {
            // Same id choice as the base class, with no check of the project default's status.
            var searchProj = !string.IsNullOrEmpty(timeEntry.project.id) ? timeEntry.project.id : timeEntry.projectId;
            var currentProject = MultiSelectCustomField.projectDefaultValues?.FirstOrDefault(p => p.projectId == searchProj);
            if (currentProject is not null && currentProject.value is not null && !_hasValue && !string.IsNullOrEmpty(currentProject.value.value))
            {
                var selectedValues = currentProject.value.value.Split('|');
                foreach (var selectedValue in selectedValues)
                {
                    var item = _comboItems?.FirstOrDefault(i => i.Name == selectedValue);
                    if (item is not null)
                        item.IsChecked = true;
                }
                _hasValue = true;
            }
        }

        if (MultiSelectCustomField.workspaceDefaultValue is not null && !_hasValue && !string.IsNullOrEmpty(MultiSelectCustomField.workspaceDefaultValue.value))
        {
            var selectedValues = MultiSelectCustomField.workspaceDefaultValue.value.Split('|');
            foreach (var selectedValue in selectedValues)
            {
                var item = _comboItems?.FirstOrDefault(i => i.Name == selectedValue);
                if (item is not null)
                    item.IsChecked = true;
            }
        }

        // Title is built and recorded in InitialTitle before reordering. Stable ordering keeps the
        // checked names in the same relative order, so the title still matches afterwards.
        RefreshComboBoxTitle();
        SetupFieldsEnabledAndVisibility(MultiSelectCustomField, timeEntry);
        InitialTitle = Title;
        PutCheckedItemsOnTopOfTheList();
    }
    #endregion

    #region ICommands
    /// <summary>
    /// The toolkit's generator exposes this as SelectionChangedCommand. Each event flips the
    /// clicked item, and items are not reordered here.
    /// </summary>
    [RelayCommand]
    private void SelectionChanged(ComboBoxSelectionChangedArgs selectionChangedArgs)
    {
        if (selectionChangedArgs.CurrentSelectedItem is not ComboItem comboItem) return;

        comboItem.IsChecked = !comboItem.IsChecked;

        RefreshComboBoxTitle();
        OnPropertyChanged(nameof(IsValid));
    }
    #endregion
}
