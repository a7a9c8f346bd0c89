/*
 * Picks the style for a DataGrid column header, and gives a header whose item is a CheckBox its
 * own style.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace RenraNix.StyleSelectors;

public class ATDataGridHeaderStyleSelector : StyleSelector
{
    #region public Properties

    public Style DefaultHeaderStyle { get; set; }

    public Style FirstColumnHeaderStyle { get; set; }

    #endregion

    #region public Methods and Operators

    public override Style SelectStyle(object item, DependencyObject container)
    {
        if (container is DataGridColumnHeader && item is CheckBox)
        {
            // If FirstColumnHeaderStyle is unset, the CheckBox header falls back to the default
            // style.
            return FirstColumnHeaderStyle ?? DefaultHeaderStyle;
        }
        return DefaultHeaderStyle;
    }

    #endregion
}
