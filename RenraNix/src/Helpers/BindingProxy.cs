/*
 * A Freezable that holds one arbitrary Data value, so it can be placed in resources and let
 * elements outside the visual tree bind through it.
 */
namespace RenraNix.Helpers
{
    using System.Windows;

public class BindingProxy : Freezable
{
    #region Overrides of Freezable

    /// <summary>
    /// Freezable needs this factory for cloning; it returns an empty proxy.
    /// </summary>
    protected override Freezable CreateInstanceCore()
    {
        return new BindingProxy();
    }

    #endregion

    public object Data
    {
        get => GetValue(DataProperty);
        set => SetValue(DataProperty, value);
    }

    public static readonly System.Windows.DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy), new UIPropertyMetadata(null));
}
}
