/*
 * One checkable option of a multi-select field. The toolkit generates notifying Name and IsChecked
 * properties, and ToString returns Name for display.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace RenraNix.ViewModels.CustomFields;

public partial class ComboItem : ObservableObject
{
    [ObservableProperty]
    private bool _isChecked;

    [ObservableProperty]
    private string _name;

    public ComboItem(string name, bool isChecked)
    {
        Name = name;
        IsChecked = isChecked;
    }

    #region Methods

    public override string ToString() => Name;
    #endregion
}
