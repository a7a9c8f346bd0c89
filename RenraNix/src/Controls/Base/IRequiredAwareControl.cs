namespace RenraNix.Controls.Base;

/// <summary>
/// An input control that knows whether a value is required in it.
/// </summary>
public interface IRequiredAwareControl
{
    bool IsRequired { get; set; }
}
