/*
 * Confirmation modal for withdrawing all pending approvals. InitializeAsync fills a view-supplied
 * panel with the approvals, grouped by workspace name, each showing its date range. The OK button
 * is enabled only after the user types the localized Unsubmit word. OK then withdraws the
 * approvals for the current user and active workspace. The result is false when offline or when
 * the withdraw call throws.
 */
using RenraNix.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RenraNix.Localization;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Model;
using RenraNix.DispatcherWrapper;
using RenraNix.Helpers;
using RenraNix.View.Modals.Base;
using System.Windows;
using System.Windows.Controls;

namespace RenraNix.ViewModels
{
    public class UnsubmitApprovalModalViewModel : ModalViewModelBase<bool>
    {
        private readonly IUserHandler userHandler;
        private readonly IDispatcherWrapper dispatcherWrapper;
        /// <summary>
        /// May contain null items; those are filtered out when the panel is built.
        /// </summary>
        private readonly List<PendingApproval> pendingApprovals;

        private string _unsubmitText;

        public string UnsubmitText
        {
            get { return _unsubmitText; }
            set
            {
                SetProperty(ref _unsubmitText, value);
            }
        }

        /// <summary>
        /// Assigned by the view; InitializeAsync waits until it is non-null before adding children.
        /// </summary>
        public StackPanel WorkspaceDetailsStack { get; set; }

        public UnsubmitApprovalModalViewModel(IUserHandler userHandler, IDispatcherWrapper dispatcherWrapper, List<PendingApproval> pendingApprovals)
        {
            this.userHandler = userHandler;
            this.pendingApprovals = pendingApprovals;
            this.dispatcherWrapper = dispatcherWrapper;

            // The confirm action is shown as a red, right-aligned button labelled with the
            // localized Unsubmit text.
            OkButtonText = LocalizationStrings.Unsubmit;
            OkButtonStyle = ResourcesHelper.GetResource<Style>("RedButton");
            ButtonsAlignment = HorizontalAlignment.Right;
        }

        public override async Task InitializeAsync(Window window)
        {
            // The view sets the panel after the view model is created, so building starts only
            // once it exists; otherwise adding children would fail.
            await TaskUtil.WaitWhile(() => WorkspaceDetailsStack == null);

            // The TextBlocks and StackPanels are created on the UI thread, since WPF elements must
            // belong to the dispatcher thread that shows them.
            await dispatcherWrapper.InvokeAsync(
                System.Windows.Application.Current,
                () =>
                {
                    try
                    {
                        var groupedByWorkspace = pendingApprovals.Where(p => p != null).GroupBy(p => p.workspaceName);

                        foreach (var group in groupedByWorkspace)
                        {
                            var workspacePanel = new StackPanel
                            {
                                Margin = new Thickness(0, 0, 0, 10)
                            };

                            var workspaceName = new TextBlock
                            {
                                FontWeight = FontWeights.Bold,
                                Text = group.Key,
                                Margin = new Thickness(0, 0, 0, 8),
                                TextWrapping = TextWrapping.Wrap
                            };

                            _ = workspacePanel.Children.Add(workspaceName);

                            foreach (var approval in group)
                            {
                                // An approval without a date range adds no line, leaving only its
                                // workspace header.
                                if (approval?.dateRange != null)
                                {
                                    // Both dates use the user's date format, made valid by
                                    // GetValidDateFormat, with invariant culture, giving "start -
                                    // end".
                                    var textBlock = new TextBlock
                                    {
                                        Text = approval.dateRange.start.ToString(DateTimeUtil.GetValidDateFormat(CurrentUser?.settings?.dateFormat),
                                                                                 System.Globalization.CultureInfo.InvariantCulture) +
                                               " - " +
                                               approval.dateRange.end.ToString(DateTimeUtil.GetValidDateFormat(CurrentUser?.settings?.dateFormat),
                                                                               System.Globalization.CultureInfo.InvariantCulture),
                                        FontSize = 14,
                                        Margin = new Thickness(0, 0, 0, 5)
                                    };
                                    _ = workspacePanel.Children.Add(textBlock);
                                }
                            }
                            WorkspaceDetailsStack.Children.Add(workspacePanel);
                        }
                    }
                    catch (Exception e)
                    {
                        // A failure is logged and the modal still opens, possibly with a partly
                        // built list.
                        GarlelioLogger.AddError(e);
                    }
                });
        }

        protected override async Task<DialogResult<bool>> GetOkModalResult()
        {
            // When offline, the result is false and no server call is made.
            if (_isOffline)
            {
                return new DialogResult<bool>(false, false);
            }

            try
            {
                // The dialog's value is whatever the withdraw call returns for the current user
                // and active workspace.
                return new DialogResult<bool>(
                    await userHandler.WithdrawAllPendingApprovals(CurrentUser?.id, ActiveWorkspace?.id, CreateDefaultApiConfigData()), false);
            }
            catch
            {
                // Any exception gives a false result without logging.
                return new DialogResult<bool>(false, false);
            }
        }

        protected override bool IsOkButtonEnabled()
        {
            // Empty or whitespace-only input is rejected first. Otherwise the text must match the
            // localized Unsubmit string ignoring case, so typing it in lower case also enables OK.
            return !string.IsNullOrWhiteSpace(UnsubmitText) &&
                   StringUtil.AreEqual(UnsubmitText, LocalizationStrings.Unsubmit, StringComparison.OrdinalIgnoreCase);
        }
    }
}
