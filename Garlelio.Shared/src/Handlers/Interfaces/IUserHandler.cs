/*
 * Contract for async data calls grouped by resource: boot data, user and workspace, tags,
 * projects, clients, tasks, permissions, time entries, screenshots and analytics, feedback,
 * surveys, currencies and pending approvals. Most calls take an ApiCallConfig together with the
 * workspace id and often the user id that scope the resource. Boot is a settable property next to
 * the async GetBoot, which can take its own IHttpErrorHandler.
 */
using Garlelio.Shared.Model;
using Garlelio.Shared.Model.Config;
using Garlelio.Shared.Model.Feedback;
using Garlelio.Shared.Model.Survey;
using Garlelio.Shared.Model.Token;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Garlelio.Shared.Handlers.Interfaces
{
   public interface IUserHandler
   {
      BootData Boot { get; set; }
      /// <summary>
      /// url is required, and subdomain and errorHandler are null when omitted.
      /// </summary>
      Task<BootData> GetBoot(string url, string subdomain = null, IHttpErrorHandler errorHandler = null);
      Task<RolesResult> GetRoles(string userId, string workspaceId, ApiCallConfig config);
      /// <summary>
      /// GetUser takes config before userId, the reverse of most calls here.
      /// </summary>
      Task<User> GetUser(ApiCallConfig config, string userId);
      Task<UserWorkCapacity> GetUserWorkCapacity(string userId, string workspaceId, ApiCallConfig config);
      Task<string[]> GetWorkingDays(string userId, string workspaceId, ApiCallConfig config);
      Task<List<CustomField>> GetWorkspaceCustomFields(string workspaceId, ApiCallConfig config);
      /// <summary>
      /// Takes only an email and no ApiCallConfig, as does GetCakeAuthToken.
      /// </summary>
      Task<string> SendAccountVerificationEmail(string userEmail);
      /// <summary>
      /// manualMode is a plain bool, and the call returns a Settings object rather than a User.
      /// </summary>
      Task<Settings> PutTrackingSettings(string userId, bool manualMode, ApiCallConfig config);
      Task<bool> WasRegionalEverAllowed(string workspaceId, ApiCallConfig config);
      Task<User> PutUserSettings(User user, ApiCallConfig config);
      /// <summary>
      /// Takes a GarlelioToken, not the AuthToken used elsewhere.
      /// </summary>
      Task<UserMembership> GetUserMembership(GarlelioToken garlelioToken, ApiCallConfig config);
      Task<Workspace> GetWorkspace(string workspaceId, ApiCallConfig config);
      /// <summary>
      /// Takes the current active workspace id of the user, not a filter.
      /// </summary>
      Task<List<Workspace>> GetWorkspaces(string currentUserActiveWorkspace, ApiCallConfig config);
      Task<User> SwitchWorkspace(string workspaceId, string userId, ApiCallConfig config);
      /// <summary>
      /// Deletion is keyed by workspace name, organization id and user email, not by workspace id,
      /// and a bool reports the result.
      /// </summary>
      Task<bool> DeleteWorkspace(string workspaceName, string organizationId, string userEmail, ApiCallConfig config);
      Task<Workspace> CreateWorkspace(WorkspacePostData data, ApiCallConfig config);

      Task<string> GetCakeAuthToken(string email);

      Task<GarlelioTag> GetTagByName(string workspaceId, string tagName, ApiCallConfig config);
      /// <summary>
      /// Tags come by exact name, by page number or by name search.
      /// </summary>
      Task<List<GarlelioTag>> GetTags(string workspaceId, int page, ApiCallConfig config);
      Task<List<GarlelioTag>> GetTagsSearch(string workspaceId, string tagName, ApiCallConfig config);
      Task<GarlelioTag> PostTag(GarlelioTag tag, string workspaceId, ApiCallConfig config);
      Task<GarlelioTag> PutTag(GarlelioTag tag, string workspaceId, ApiCallConfig config);

      Task<List<Project>> GetFavoriteProjects(string workspaceId, ApiCallConfig config);
      Task<Project> GetProjectById(string projectId, string workspaceId, string userId, ApiCallConfig config);
      Task<Project> GetProjectByName(string name, string workspaceId, ApiCallConfig config);
      /// <summary>
      /// pageSize defaults to 50 unless the caller passes another value.
      /// </summary>
      Task<List<Project>> GetProjectsSearchedByUser(string workspaceId, string projectName, ApiCallConfig config, int pageSize = 50);
      Task<List<Project>> GetProjectsSortedByClient(string workspaceId, int page, ApiCallConfig config);
      Task<Project> PostProject(Project project, string workspaceId, ApiCallConfig config);
      Task<Project> PutProject(Project project, string workspaceId, ApiCallConfig config);
      /// <summary>
      /// Takes only the project id and a PatchProjectRequest, whereas PutProject takes a whole
      /// Project.
      /// </summary>
      Task<Project> PatchProject(string projectId, PatchProjectRequest request, string workspaceId, ApiCallConfig config);
      /// <summary>
      /// Unlike PutProject, this also needs the userId.
      /// </summary>
      Task<Project> UpdateFavoriteProject(Project project, string workspaceId, string userId, ApiCallConfig config);
      Task<bool> HasPermissionForProject(string workspaceId, string userId, string projectId, ApiCallConfig config);
      /// <summary>
      /// The parameter is spelled workspaceid here, so named arguments must match that spelling.
      /// </summary>
      Task<Project> GetLastUsedProject(string workspaceid, ApiCallConfig config);

      Task<Client> GetClientByName(string clientName, string workspaceId, ApiCallConfig config);
      Task<List<Client>> GetClients(string workspaceId, ApiCallConfig config);
      Task<List<Client>> GetClientsSearch(string workspaceId, string clientName, ApiCallConfig config);
      Task<Client> PostClient(Client client, string workspaceId, ApiCallConfig config);
      Task<Client> PutClient(Client client, string workspaceId, ApiCallConfig config);

      /// <summary>
      /// Task lookups are scoped by both project id and workspace id.
      /// </summary>
      Task<GarlelioTask> GetTaskByName(string projectId, string workspaceId, string taskName, ApiCallConfig config);
      Task<List<GarlelioTask>> GetTasks(string projectId, string workspaceId, ApiCallConfig config);
      /// <summary>
      /// Overload with an explicit page, while the overload above takes no page.
      /// </summary>
      Task<List<GarlelioTask>> GetTasks(string projectId, string workspaceId, int page, ApiCallConfig config);
      Task<List<GarlelioTask>> GetTasksSearch(string projectId, string workspaceId, string taskName, ApiCallConfig config);
      /// <summary>
      /// The config parameter is named apiCallData here, which matters for named arguments.
      /// </summary>
      Task<GarlelioTask> PostTask(GarlelioTask task, string workspaceId, ApiCallConfig apiCallData);
      Task<GarlelioTask> PutTask(GarlelioTask task, string workspaceId, ApiCallConfig config);
      Task<GarlelioTask> UpdateFavoriteTask(GarlelioTask task, string workspaceId, string userId, ApiCallConfig config);



      Task<List<Permission>> GetPermissions(string userId, string workspaceId, ApiCallConfig config);

      /// <summary>
      /// Bulk delete takes an id array plus a user id, while single delete needs only the id and
      /// workspace.
      /// </summary>
      Task<bool> DeleteTimeEntries(string[] ids, string workspaceId, string userId, ApiCallConfig config);
      Task<bool> DeleteTimeEntry(string id, string workspaceId, ApiCallConfig config);
      /// <summary>
      /// Returns the entry itself, whereas IsTimerRunningOnServer returns only a bool.
      /// </summary>
      Task<TimeEntry> GetActiveEntry(string workspaceId, string userId, ApiCallConfig config);
      /// <summary>
      /// timeViewMode is a string, as in EntryActionAsync, and page defaults to 0.
      /// </summary>
      Task<TimeEntriesBulk> GetTimeEntries(string userId, string workspaceId, string timeViewMode, ApiCallConfig config, int page = 0);
      Task<List<TimeEntrySearchResult>> GetTimeEntriesSearch(string workspaceId, string description, ApiCallConfig config);
      Task<bool> IsTimerRunningOnServer(string workspaceId, string userId, ApiCallConfig config);

      /// <summary>
      /// Generic over the request body TRequest, with fieldEndpoint passed as a string, so one
      /// method covers several entry fields.
      /// </summary>
      Task<TimeEntryResponse> PutTimeEntryField<TRequest>(string workspaceId, string entryId, string fieldEndpoint, TRequest request, ApiCallConfig config);
      Task<List<TimeEntryResponse>> RestoreTimeEntries(TimeEntryList timeEntryList, string workspaceId, ApiCallConfig config);
      /// <summary>
      /// Returns Task&lt;dynamic&gt;, so members of the result are bound at run time and a
      /// misspelled member fails only then.
      /// </summary>
      Task<dynamic> EntryActionAsync(TimeEntryRequest request, string workspaceId, string timeViewMode, ApiCallConfig config);
      /// <summary>
      /// Both update calls return the same type they take.
      /// </summary>
      Task<TimeEntryUpdate> UpdateRunningEntryBySelectionChange(string activeWorkspaceId, TimeEntryUpdate timeEntry, ApiCallConfig config);
      Task<TimeEntryDescriptionUpdate> UpdateTimeEntryDescription(string activeWorkspaceId, string timeEntryId, TimeEntryDescriptionUpdate timeEntry, ApiCallConfig config);

      /// <summary>
      /// Returns a List&lt;TimeEntry&gt; rather than a single entry.
      /// </summary>
      Task<List<TimeEntry>> SplitTimeEntry(string activeWorkspaceId, string timeEntryId, DateTime splitTime, ApiCallConfig config);

      Task<bool> PostScreenshotsAsync(ScreenshotModel screenshot, ApiCallConfig config);
      Task<bool> PostDataAnalytics(List<DataAnalytics> dataAnalytics, string workspaceId, ApiCallConfig config);
      /// <summary>
      /// The ApiCallConfig comes first here, then the AuthToken.
      /// </summary>
      Task<bool> DeleteTokenAsync(ApiCallConfig createDefaultApiConfigData, AuthToken authToken);

      Task<FeedbackGetData> GetFeedbackDataAsync(ApiCallConfig config);
      /// <summary>
      /// Returns raw HttpResponseData instead of a parsed model.
      /// </summary>
      Task<HttpResponseData> PostFeedbackAsync(FeedbackPostData postData, ApiCallConfig config);

      Task<string> PostSurveyAsync(SurveyPostData postData, string workspaceId, ApiCallConfig config);
      Task<SurveyGetData> GetSurveyDataAsync(string workspaceId, ApiCallConfig config);
      /// <summary>
      /// With the defaults of 10 retries and 4000 milliseconds, waiting totals 40,000 milliseconds
      /// if every retry waits the full delay. The default template has two composite-format
      /// placeholders, {0} and {1}, and the delay parameter is spelled retryDelayMiliseconds.
      /// </summary>
      Task<string> GetVerificationCodeFromStageMailCatcherAsync(string sendToEmail,
                                                           string mailCatcherUrl = "https://mailcatcher.stage.example/api/v1/search?query=to:{0}&is:unread&limit={1}",
                                                           int retryCount = 10,
                                                           int retryDelayMiliseconds = 4000);

      Task<List<Currency>> GetCurrencies(string workspaceId, ApiCallConfig config);

      Task<List<PendingApproval>> GetPendingApprovals(string userId, string workspaceId, ApiCallConfig config);
      /// <summary>
      /// Takes no approval ids, only the user and workspace, and returns a bool.
      /// </summary>
      Task<bool> WithdrawAllPendingApprovals(string userId, string workspaceId, ApiCallConfig config);
   }
}
