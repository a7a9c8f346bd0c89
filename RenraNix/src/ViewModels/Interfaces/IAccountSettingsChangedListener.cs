/*
 * Lets a listener be told which AccountSettingField changed.
 */
using Garlelio.Shared.Enums;

namespace RenraNix.ViewModels.Interfaces
{
    public interface IAccountSettingsChangedListener
    {
       void OnAccountSettingChanged (AccountSettingField accountSettingField);
    }
}
