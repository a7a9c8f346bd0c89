/*
 * Modal shown when the active workspace is locked; its only action logs the user out. The message
 * names the workspace and user, and adds a suggestion to switch when the account has more than one
 * workspace.
 */
using RenraNix.Localization;
using RenraNix.View.Modals.Base;
using RenraNix.ViewModels.Base;
using RenraNix.ViewModels.Interfaces;
using System.Threading.Tasks;

namespace RenraNix.ViewModels
{
  public class WorkspaceLockedViewModel : ModalViewModelBase<bool>
  {
    private readonly ITimeTrackerViewModel _timeTrackerViewModel;

    /// <summary>
    /// Shows a single Logout button with no cancel or title bar, so the user cannot dismiss the
    /// modal any other way.
    /// </summary>
    public WorkspaceLockedViewModel(ITimeTrackerViewModel timeTrackerViewModel) : base()
    {
      _timeTrackerViewModel = timeTrackerViewModel;
      OkButtonText = LocalizationStrings.Logout;
      CancelButtonVisible = false;
      TitleBarVisible = false;
      OkButtonMinWidth = 302;
    }

    public string AccountWithMultipleWorkspaces => string.Format(LocalizationStrings.WorkspaceLockedMessage, ActiveWorkspace.name, CurrentUser.name) + " " + LocalizationStrings.UseAnotherWorkspace;

    public string WorkspaceLockedMessage => _timeTrackerViewModel.Workspaces.Count > 1 ? AccountWithMultipleWorkspaces : string.Format(LocalizationStrings.WorkspaceLockedMessage, ActiveWorkspace.name, CurrentUser.name);

    protected override Task<DialogResult<bool>> GetOkModalResult()
    {
      // Logout is started without awaiting it; the modal closes at once with a true result.
      _timeTrackerViewModel.LogoutUserAsync(null, "GetOkModalResult");
      return Task.FromResult(new DialogResult<bool>(true, false));
    }

    protected override bool IsOkButtonEnabled() => true;
  }
}
