namespace RenraNix.Helpers
{
    /// <summary>
    /// An avatar's background colour: the index into the project colour lists, or Auto to take it
    /// from the initials.
    /// </summary>
    public enum AvatarColor
    {
        Auto = -1
    }
}
