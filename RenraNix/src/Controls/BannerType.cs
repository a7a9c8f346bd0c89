namespace RenraNix.Controls;

/// <summary>
/// What a banner tells the user; it sets the banner's colour and icon.
/// </summary>
public enum BannerType
{
    INFO,
    SUCCESS,
    WARNING,
    ERROR
}
