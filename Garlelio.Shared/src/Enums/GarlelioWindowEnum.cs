/*
 * Window identifiers: main screens, create dialogs, members ending in _MODAL and members ending in
 * _EDITOR. TIME_TRACKING is 0 and so is the value of an unset field. Inserting a member mid-list
 * renumbers every member after it, which matters wherever the integer value is stored.
 */
namespace Garlelio.Shared.Enums
{
    public enum GarlelioWindowEnum
    {
        TIME_TRACKING,
        DETAILS,
        PREFERENCES,
        AUTO_TRACKER,
        LOGIN,
        SUBDOMAIN_LOGIN,
        CUSTOM_DOMAIN_LOGIN,
        CREATE_PROJECT,
        CREATE_CLIENT,
        CREATE_TAG,
        CREATE_TASK,
        CREATE_SHORTCUT,
        FEEDBACK_MODAL,
        FEEDBACK_SUBMITTED_MODAL,
        IDLE_MODAL,
        SPLIT_MODAL,
        SURVEY_MODAL,
        RELEASE_NOTES_MODAL,
        WORKSPACE_LOCKED_MODAL,
        INFO_MODAL,
        ACCOUNT_VERIFICATION_MODAL,
        UNSUBMIT_APPROVALS_MODAL,
        PROJECT_EDITOR,
        CLIENT_EDITOR,
        TAG_EDITOR,
        TASK_EDITOR
    }
}
