namespace RenraNix.Controls.ComboBoxes
{
    /// <summary>
    /// Single: a chosen item becomes the selected item. Multiple: the owner keeps the choices and
    /// the selected item stays as it is.
    /// </summary>
    public enum ComboBoxSelectionMode
    {
        SINGLE,
        MULTIPLE
    }
}
