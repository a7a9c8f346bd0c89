/*
 * Drives a modal that asks the user to verify their email address and offers no OK path. Its text
 * has two states set by VerifyYourEmailIsVisible, which starts true; sending the verification
 * email sets it to false, and the notifications raised then switch Heading and MessageText to the
 * inbox wording. The change-email command opens the frontend's user settings page. The constructor
 * fills the shared CurrentUser from local data when it is unset, because MessageText reads its
 * email.
 */
using RenraNix.Commands;
using RenraNix.View.Modals.Base;
using RenraNix.ViewModels.Base;
using RenraNix.ViewModels.Interfaces;
using RenraNix.Handlers.Interfaces;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Services;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using RenraNix.Localization;

namespace RenraNix.ViewModels
{
    public class AccountVerificationViewModel : ModalViewModelBase<bool>
    {
        private readonly IAccountVerificationHandler _accountVerificationHandler;

        private ICommand _changeEmailCommand;
        private ICommand _sendVerificationEmailCommand;

        private bool _verifyYourEmailIsVisible;

        public AccountVerificationViewModel(
            ITimeTrackerViewModel timeTrackerViewModel,
            IAccountVerificationHandler accountVerificationHandler,
            ILocalDataHandler localDataHandler)
        {
            _accountVerificationHandler = accountVerificationHandler;
            TimeTrackerViewModel = timeTrackerViewModel;

            // MessageText reads CurrentUser.email, so the shared user has to exist before the view
            // binds; a user that is already set is left as it is.
            if (ViewModelBase.CurrentUser == null)
            {
                ViewModelBase.CurrentUser = localDataHandler.DataContainer.User;
            }

            VerifyYourEmailIsVisible = true;
        }

        /// <summary>
        /// Each command is created on first access and then cached in its backing field.
        /// </summary>
        public ICommand ChangeEmailCommand => _changeEmailCommand ??= new RelayCommand(_ =>
        {
            ChangeEmail();
        });

        public ICommand SendVerificationEmailCommand => _sendVerificationEmailCommand ??= new RelayCommand(_ =>
        {
            SendVerificationEmail();
        });

        public string Heading => VerifyYourEmailIsVisible
            ? LocalizationStrings.VerifyYourEmailModal
            : LocalizationStrings.CheckYourInbox;

        public string MessageText => VerifyYourEmailIsVisible
            ? string.Format(LocalizationStrings.YouMustVerifyYourEmailAddress, ViewModelBase.CurrentUser.email)
            : string.Format(LocalizationStrings.VerificationEmailSent, ViewModelBase.CurrentUser.email);

        public ITimeTrackerViewModel TimeTrackerViewModel { get; }

        public bool VerifyYourEmailIsVisible
        {
            get => _verifyYourEmailIsVisible;
            set
            {
                if (value == _verifyYourEmailIsVisible) return;
                _verifyYourEmailIsVisible = value;
                OnPropertyChanged(nameof(VerifyYourEmailIsVisible));
                // Heading and MessageText are computed from this flag and raise no notifications
                // of their own, so bound text only updates because they are announced here.
                OnPropertyChanged(nameof(Heading));
                OnPropertyChanged(nameof(MessageText));
            }
        }

        protected override Task<DialogResult<bool>> GetOkModalResult()
        {
            // This view intentionally doesn't allow "OK" flow.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Keeps the OK button disabled, which matches GetOkModalResult throwing.
        /// </summary>
        protected override bool IsOkButtonEnabled() => false;

        private static void ChangeEmail()
        {
            NetworkService.OpenUrl(ViewModelBase.Boot.Frontend + "/user/settings");
        }

        private void SendVerificationEmail()
        {
            // The send is skipped when no handler was injected; the flag change that follows
            // switches the text to the sent message.
            _accountVerificationHandler?.SendVerificationEmail();
            VerifyYourEmailIsVisible = false;
        }
    }
}
