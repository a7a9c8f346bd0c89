namespace RenraNix.Controls;

/// <summary>
/// Account pages a hyperlink in the preferences opens.
/// </summary>
public enum RedirectTarget
{
    AccountSettings,
    CakeAccount,
    RemoveAccount
}
