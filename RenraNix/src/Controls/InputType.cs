namespace RenraNix.Controls;

/// <summary>
/// What a NumberBox edits: a whole or decimal number in Value, or in DateValue a time whose arrows
/// step by a minute or an hour, or a duration.
/// </summary>
public enum InputType
{
    Number,
    Decimal,
    Minute,
    Hour,
    Duration
}
