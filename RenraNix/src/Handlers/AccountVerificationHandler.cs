/*
 * Gates the application on e-mail verification of the current user. CheckIfAccountIsVerifiedAsync
 * reads the user's status. An ACTIVE user gets the banner hidden, both timers stopped, the
 * application enabled and the verification modal closed. Any other status gets a blocking due
 * time, which is stored in general settings 30 days after the first check. Before that time a
 * one-shot timer is armed for the remaining span and a banner is shown; after it,
 * ShowAccountVerificationModal disables the application and opens the modal. Sending a mail hides
 * the banner until StartVerificationWaitingTimeTimer's 30 minutes pass, and TimeTrackerViewModel
 * must be assigned before any of this runs.
 */
using Garlelio.Shared.Enums;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Timers;
using RenraNix.DispatcherWrapper;
using RenraNix.Handlers.Interfaces;
using RenraNix.Helpers;
using RenraNix.Localization;
using RenraNix.View.Modals;
using RenraNix.ViewModels;
using RenraNix.ViewModels.Base;
using RenraNix.ViewModels.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace RenraNix.Handlers {
    public class AccountVerificationHandler : IAccountVerificationHandler, ITimeTrackerViewModelAware
    {
        /// <summary>
        /// Assigned from outside through ITimeTrackerViewModelAware rather than the constructor;
        /// every method dereferences it, so it must be set before the first call.
        /// </summary>
        public ITimeTrackerViewModel TimeTrackerViewModel { get; set; }

        private readonly IAppTimer _appBlockingAccountTimer;
        private readonly IAppTimer _sendVerificationEmailTimer;
        private readonly ISettingsHandler _settingsHandler;
        private readonly IUserHandler _userHandler;
        private readonly ILocalDataHandler _localDataHandler;
        private readonly IDispatcherWrapper _dispatcherWrapper;

        public AccountVerificationHandler(IUserHandler userHandler, ISettingsHandler settingsHandler, ILocalDataHandler localDataHandler, IDispatcherWrapper dispatcherWrapper) {
            _settingsHandler = settingsHandler;
            _localDataHandler = localDataHandler;
            _userHandler = userHandler;
            _dispatcherWrapper = dispatcherWrapper;
            // Both timers fire their callback once: the blocking timer opens the verification
            // modal, and the e-mail timer brings back the send banner.
            _appBlockingAccountTimer = new AppTimer(ShowAccountVerificationModal, null, 100) { FireCallbackOnce = true };
            _sendVerificationEmailTimer = new AppTimer(ReturnToSendVerificationEmailBanner, null, 100) { FireCallbackOnce = true };
        }

        public async Task CheckIfAccountIsVerifiedAsync() {
            // With no user or no status there is nothing to decide, so the view model is left as
            // it is.
            if (string.IsNullOrEmpty(ViewModelBase.CurrentUser?.status)) {
                return;
            }

            if (ViewModelBase.CurrentUser.status.Equals("ACTIVE")) {
                TimeTrackerViewModel.VerifyEmailBannerIsVisible = false;
                TimeTrackerViewModel.VerificationEmailIsSent = false;
                _appBlockingAccountTimer?.Stop();
                _sendVerificationEmailTimer?.Stop();
                TimeTrackerViewModel.IsApplicationEnabled = true;
                await GarlelioWindow.CloseRenraNixSafeAsync(GarlelioWindowEnum.ACCOUNT_VERIFICATION_MODAL);

                return;
            }

            // MinValue means no due time has been stored yet. The 30-day grace period starts at
            // the first check of an unverified account and is persisted, so restarting the
            // application does not reset it.
            if (_settingsHandler.GeneralSettings.AppBlockingDueTime == DateTime.MinValue) {
                _settingsHandler.GeneralSettings.AppBlockingDueTime = DateTime.Now.AddDays(30);
                _settingsHandler.UpdateGeneralSettings();
            }

            if (_settingsHandler.GeneralSettings.AppBlockingDueTime <= DateTime.Now) {
                TimeTrackerViewModel.VerifyEmailBannerIsVisible = true;
                ShowAccountVerificationModal(null);
            }
            else {
                // Remaining time until blocking; for example, a due time two hours ahead gives
                // 7,200,000 ms.
                var alarmMilliseconds = (_settingsHandler.GeneralSettings.AppBlockingDueTime - DateTime.Now).TotalMilliseconds;
                _appBlockingAccountTimer.Start(alarmMilliseconds);
                TimeTrackerViewModel.VerifyEmailBannerIsVisible = true;
                TimeTrackerViewModel.VerificationEmailSent = string.Format(LocalizationStrings.VerificationEmailSent, ViewModelBase.CurrentUser.email);
                TimeTrackerViewModel.VerifyYourEmail = string.Format(LocalizationStrings.VerifyYourEmail, ViewModelBase.CurrentUser.email);
            }
        }

        public void ReturnToSendVerificationEmailBanner(object state) {
            TimeTrackerViewModel.VerificationEmailIsSent = false;
            TimeTrackerViewModel.VerifyEmailBannerIsVisible = true;
            _sendVerificationEmailTimer?.Stop();
        }

        public async Task SendVerificationEmail() {
            // The banner switches to the sent state before the request is made; a failure of the
            // send is not caught here.
            TimeTrackerViewModel.VerificationEmailIsSent = true;
            TimeTrackerViewModel.VerifyEmailBannerIsVisible = false;
            await _userHandler.SendAccountVerificationEmail(ViewModelBase.CurrentUser.email);
        }

        /// <summary>
        /// opens modal for verifying account when AppBlockingDueDate is in past
        /// if user don't have verified account
        /// </summary>
        public void ShowAccountVerificationModal(object state)
        {
            // This can run from the blocking timer's callback or be called directly by
            // CheckIfAccountIsVerifiedAsync, so the window work below goes through the
            // application's dispatcher.
            TimeTrackerViewModel.VerificationEmailSent = string.Format(LocalizationStrings.VerificationEmailSent, ViewModelBase.CurrentUser.email);
            TimeTrackerViewModel.VerifyYourEmail = string.Format(LocalizationStrings.VerifyYourEmail, ViewModelBase.CurrentUser.email);
            TimeTrackerViewModel.IsApplicationEnabled = false;

            _dispatcherWrapper.Invoke(App.Current, () =>
            {
                // An already open modal is kept, so repeated calls do not stack a second one.
                if (GarlelioWindow.AccountVerificationModal is null == false)
                {
                    return;
                }

                var viewModel = new AccountVerificationViewModel(TimeTrackerViewModel, this, _localDataHandler);
                var verificationModal = new AccountVerificationModal(viewModel);
                verificationModal.Owner = GarlelioWindow.TimeTrackerWindow;
                verificationModal.ShowModalAsync();
            });

            // Stopped here so the one-shot timer is also disarmed when an overdue account opened
            // the modal directly.
            _appBlockingAccountTimer.Stop();
        }

        public void StartVerificationWaitingTimeTimer() {
            // 1,800,000 ms is 30 minutes, after which ReturnToSendVerificationEmailBanner shows
            // the send banner again.
            _sendVerificationEmailTimer.Start(1800000);
        }
    }
}
