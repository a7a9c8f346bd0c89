/*
 * Wraps the user, workspace, project, client, tag, task and time-entry calls of a remote API in
 * one handler that builds each request URL and returns the deserialized result. Most methods
 * follow one path. They look up an endpoint template by key and fill placeholders such as
 * {workspaceId} with string.Replace. Then they turn the caller's ApiCallConfig into
 * HttpWrapperData with ToHttpWrapperData and pass a lambda that calls the HTTP wrapper to
 * HandleResponseAsync, which unwraps a success or routes a failure to the config's error handler.
 * Base URLs come from the shared Boot property, so Boot should be assigned before calling methods
 * that build URLs. A few methods call the wrapper directly and read its response themselves, and
 * the Cake methods sign in with a one-time code read from a mail catcher.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Garlelio.Shared.Enums;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Model;
using Garlelio.Shared.Model.Config;
using Garlelio.Shared.Model.Feedback;
using Garlelio.Shared.Model.Survey;
using Garlelio.Shared.Model.Token;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Http.Base;
using Garlelio.Shared.JsonConverters;

namespace Garlelio.Shared.Handlers
{
    /// <summary>
    /// Besides the two injected collaborators, the only state is the Boot property, which every
    /// URL-building method reads.
    /// </summary>
    public class UserHandler : IUserHandler
    {
        /// <summary>
        /// Sends every HTTP request; each method hands it an HttpWrapperData built from the
        /// caller's ApiCallConfig, or a plain URL in the mail-catcher helper.
        /// </summary>
        IGarlelioHttpWrapper httpWrapper;
        /// <summary>
        /// Supplies endpoint paths by key and base URLs; GetApiEndpoint and
        /// GetBaseCakeAccountApiUrl take Boot as input, while GetConfiguration looks up a key
        /// alone.
        /// </summary>
        IAppConfigHandler appConfigHandler;

        public UserHandler(IGarlelioHttpWrapper httpWrapper, IAppConfigHandler appConfigHandler)
        {
            this.httpWrapper = httpWrapper;
            this.appConfigHandler = appConfigHandler;
        }

        /// <summary>
        /// Bootstrap data that decides which base URL and screenshot URL are used. GetBoot only
        /// returns fetched data and does not store it here, so the caller has to assign it. When
        /// Boot is null, GetScreenshotsUrl returns an empty string and RetrieveWriteEndpoint yields
        /// only the configured path, because null plus a string is that string.
        /// </summary>
        public BootData Boot { get; set; }

        /// <summary>
        /// Fetches boot data from the given URL, with the subdomain placed in the wrapper data. An
        /// ApiCallConfig is built only when an error handler is passed. With no handler the config
        /// is null, so a failed call is logged and yields null instead of reaching a handler.
        /// </summary>
        public Task<BootData> GetBoot(string url, string subdomain = null, IHttpErrorHandler errorHandler = null)
        {
            var config = errorHandler == null
                ? null
                : new ApiCallConfig(default(string), subdomain, errorHandler, null, null, true);

            return HandleResponseAsync(
                async () =>
                    await httpWrapper.GetAsync<BootData>(new HttpWrapperData(url, default(string), subdomain)),
                config);
        }

        /// <summary>
        /// Fills both ids into the "getRoles" template. A placeholder absent from the template
        /// leaves the string unchanged, and a null id removes the placeholder, because
        /// string.Replace treats a null replacement as empty.
        /// </summary>
        public Task<RolesResult> GetRoles(string userId, string workspaceId, ApiCallConfig config)
        {
            var endpoint = RetrieveGetEndpoint("getRoles")
                .Replace("{workspaceId}", workspaceId)
                .Replace("{userId}", userId);

            var wrapperData = config.ToHttpWrapperData(endpoint);

            return HandleResponseAsync(
                async () => await httpWrapper.GetAsync<RolesResult>(wrapperData), config);
        }

        /// <summary>
        /// Only {userId} is substituted; the rest of the request, such as token and subdomain,
        /// comes from config through ToHttpWrapperData.
        /// </summary>
        public async Task<User> GetUser(ApiCallConfig config, string userId)
        {
            var endpoint = RetrieveGetEndpoint("getUser")
                .Replace("{userId}", userId);

            var wrapperData = config.ToHttpWrapperData(endpoint);

            return await HandleResponseAsync(
                async () => await httpWrapper.GetAsync<User>(wrapperData), config);
        }

        /// <summary>
        /// Same pattern as GetRoles with the "getWorkCapacity" key; the result is null on failure
        /// when config has no error handler.
        /// </summary>
        public async Task<UserWorkCapacity> GetUserWorkCapacity(string userId, string workspaceId, ApiCallConfig config)
        {
            var endpoint = RetrieveGetEndpoint("getWorkCapacity")
                .Replace("{workspaceId}", workspaceId)
                .Replace("{userId}", userId);

            var wrapperData = config.ToHttpWrapperData(endpoint);

            return await HandleResponseAsync(
                async () => await httpWrapper.GetAsync<UserWorkCapacity>(wrapperData), config);
        }

        /// <summary>
        /// Returns the working days as the plain strings the server sends, without parsing them
        /// into a day type.
        /// </summary>
        public async Task<string[]> GetWorkingDays(string userId, string workspaceId, ApiCallConfig config)
        {
            var endpoint = RetrieveGetEndpoint("getUserWorkingDays")
                .Replace("{workspaceId}", workspaceId)
                .Replace("{userId}", userId);

            var wrapperData = config.ToHttpWrapperData(endpoint);

            return await HandleResponseAsync(
                async () => await httpWrapper.GetAsync<string[]>(wrapperData), config);
        }

        public async Task<List<CustomField>> GetWorkspaceCustomFields(
            string workspaceId,
            ApiCallConfig config
        )
        {
            var endpoint = RetrieveGetEndpoint("getWorkspaceCustomFields")
                .Replace("{workspaceId}", workspaceId);

            var wrapperData = config.ToHttpWrapperData(endpoint);
            // Registers CustomFieldValueConverter so the value of each custom field is read by
            // that converter instead of the serializer's default rules.
            var options = new System.Text.Json.JsonSerializerOptions();
            options.Converters.Add(new CustomFieldValueConverter());

            return await HandleResponseAsync(
                async () =>
                    await httpWrapper.GetAsync<List<CustomField>>(
                        wrapperData,
                        options
                    ),
                config
            );
        }

        /// <summary>
        /// Builds the verification-mail URL from the write base with the email in the path and
        /// sends it through a dedicated PUT method on the wrapper.
        /// </summary>
        public Task<string> SendAccountVerificationEmail(string userEmail)
        {
            // The task is returned without being awaited, so this catch logs and rethrows only
            // exceptions raised while building the URL or starting the call; failures of the
            // request itself surface to whoever awaits the returned task.
            try
            {
                var endpoint = RetrieveWriteEndpoint("putAccountVerificationEmail")
                    .Replace("{email}", userEmail);

                return httpWrapper.PutAccountVerificationEmailAsync<string, string>(endpoint);
            }
            catch (Exception e)
            {
                GarlelioLogger.AddError(e);
                throw;
            }
        }

        /// <summary>
        /// Signs in to the Cake account API with a one-time code and returns the Sso-Token cookie
        /// value, or an empty string when the submit response has no such cookie. The steps run in
        /// a fixed order: ask the server to email a code, wait, read the code from the mail
        /// catcher, submit the email with the code, then parse the set-cookie header.
        /// </summary>
        public async Task<string> GetCakeAuthToken(string email)
        {
            var baseCakeUrl = appConfigHandler.GetBaseCakeAccountApiUrl(Boot);
            var endpoint = $"{baseCakeUrl}/login/otp";
            using (var response = await httpWrapper.PostAsync(endpoint, new { email }))
            {
                // Waits one second before the mail catcher is first polled; the polling helper
                // then retries on its own schedule.
                await Task.Delay(1000);

                // The template passed here holds {0} for the address and {1} for the result limit,
                // which the helper fills with the email and 50.
                var otp = await GetVerificationCodeFromStageMailCatcherAsync(
                    email,
                    " https://mailcatcher.marketplace.example/api/v1/search?kind=to&query={0}&limit={1}"
                );

                endpoint = $"{baseCakeUrl}/login/otp/submit";
                using (var sendOtpResponse = await httpWrapper.PostAsync(endpoint, new { email, otp }))
                {
                    // Takes the first set-cookie value that contains "Sso-Token="; any other
                    // cookies in the same response are ignored.
                    var setCookieHeader = sendOtpResponse.Headers.GetValues("set-cookie")
                        .FirstOrDefault(x => x.Contains("Sso-Token="));
                    if (string.IsNullOrEmpty(setCookieHeader))
                    {
                        return string.Empty;
                    }

                    // The token is the text between "Sso-Token=" and the first ';' in the header.
                    // Example: "Sso-Token=abc; Path=/" gives startIndex 10 and endIndex 13, so the
                    // token is "abc".
                    var startIndex = setCookieHeader.IndexOf("Sso-Token=") + "Sso-Token=".Length;
                    var endIndex = setCookieHeader.IndexOf(";");
                    var token = setCookieHeader.Substring(startIndex, endIndex - startIndex);
                    return token;
                }
            }
        }

        /// <summary>
        /// Sends the given token as the POST body to the "getUsersOrganization" endpoint and
        /// returns the membership from the response.
        /// </summary>
        public Task<UserMembership> GetUserMembership(GarlelioToken garlelioToken, ApiCallConfig config)
        {
            var endpoint = RetrieveGetEndpoint("getUsersOrganization");
            var wrapperData = config.ToHttpWrapperData(endpoint, garlelioToken);

            return HandleResponseAsync(
                async () =>
                    await httpWrapper.PostAsync<GarlelioToken, UserMembership>(wrapperData),
                config
            );
        }

        /// <summary>
        /// Reads one workspace by id; a failed call without error handler yields null.
        /// </summary>
        public Task<Workspace> GetWorkspace(string workspaceId, ApiCallConfig config)
        {
            var endpoint = RetrieveGetEndpoint("getWorkspace")
                .Replace("{workspaceId}", workspaceId);

            var wrapperData = config.ToHttpWrapperData(endpoint);

            return HandleResponseAsync(
                async () => await httpWrapper.GetAsync<Workspace>(wrapperData), config);
        }

        /// <summary>
        /// Uses the "getWorkspaces" template as it stands, with no placeholder substitution.
        /// </summary>
        public Task<List<Workspace>> GetWorkspaces(string workspaceId, ApiCallConfig config)
        {
            var endpoint = RetrieveGetEndpoint("getWorkspaces");
            var wrapperData = config.ToHttpWrapperData(endpoint);

            return HandleResponseAsync(
                async () => await httpWrapper.GetAsync<List<Workspace>>(wrapperData), config);
        }

        /// <summary>
        /// Posts with no body to the "changeUserWorkspace" write endpoint and returns the updated
        /// User, or null on failure without error handler.
        /// </summary>
        public Task<User> SwitchWorkspace(string workspaceId, string userId, ApiCallConfig config)
        {
            var endpoint = RetrieveWriteEndpoint("changeUserWorkspace")
                .Replace("{userId}", userId)
                .Replace("{workspaceId}", workspaceId);

            var wrapperData = config.ToHttpWrapperData(endpoint);

            return HandleResponseAsync(
                async () => await httpWrapper.PostAsync<object, User>(wrapperData), config);
        }

        /// <summary>
        /// Deletes a workspace by name through the Cake account API. It gets a fresh token through
        /// the one-time-code flow, lists up to 1000 workspaces of the organization sorted by name,
        /// takes the first whose name equals workspaceName, and deletes it by id. Any exception on
        /// the way is logged and becomes false, and so does a null delete response.
        /// </summary>
        public async Task<bool> DeleteWorkspace(
            string workspaceName,
            string organizationId,
            string userEmail,
            ApiCallConfig config
        )
        {
            try
            {
                var baseCakeUrl = appConfigHandler.GetBaseCakeAccountApiUrl(Boot);
                // Overwrites config.AccessToken on the caller's object, so the Cake token is used
                // by both requests below and stays on the config afterwards.
                config.AccessToken = await GetCakeAuthToken(userEmail);
                var endpoint =
                    $"{baseCakeUrl}/workspaces?organizationId={organizationId}&page=0&size=1000&sort=name,ASC";
                var wrapperData = config.ToHttpWrapperData(endpoint);
                // Calls the wrapper directly instead of through HandleResponseAsync, so no error
                // handler sees a failure of this listing.
                var response = await httpWrapper.GetAsync<CakeWorkspaceList>(wrapperData);
                // The name match is an exact, case-sensitive comparison, and only the first
                // matching workspace is deleted.
                var workspace = response.ResponseObject.content.FirstOrDefault(x => x.name == workspaceName);

                endpoint = $"{baseCakeUrl}/workspaces/{workspace.id}";
                wrapperData = config.ToHttpWrapperData(endpoint);
                var deleteResponse = await httpWrapper.DeleteAsync(wrapperData);
                return deleteResponse?.IsSuccess ?? false;
            }
            catch (Exception e)
            {
                GarlelioLogger.AddError(e);
                return false;
            }
        }

        /// <summary>
        /// Posts the creation data to the "postWorkspace" write endpoint and returns the created
        /// Workspace.
        /// </summary>
        public async Task<Workspace> CreateWorkspace(WorkspacePostData data, ApiCallConfig config)
        {
            var endpoint = RetrieveWriteEndpoint("postWorkspace");
            var wrapperData = config.ToHttpWrapperData(endpoint, data);
            return await HandleResponseAsync(
                async () => await httpWrapper.PostAsync<WorkspacePostData, Workspace>(wrapperData), config);
        }

        /// <summary>
        /// Queries the server by name and returns element 0 of the result, or null when the call
        /// fails or returns none. Unlike GetClientByName, the name is not checked again here.
        /// </summary>
        public async Task<GarlelioTag> GetTagByName(string workspaceId, string tagName, ApiCallConfig config)
        {
            var endpoint = RetrieveGetEndpoint("getTagByName")
                .Replace("{workspaceId}", workspaceId)
                .Replace("{tagName}", tagName);

            var wrapperData = config.ToHttpWrapperData(endpoint);

            var tags = await HandleResponseAsync(
                async () =>
                    await httpWrapper.GetAsync<GarlelioTag[]>(wrapperData), config);

            return tags != null && tags.Length > 0 ? tags[0] : null;
        }

        /// <summary>
        /// The page number is substituted as its decimal text, e.g. page 2 fills {page} with "2".
        /// </summary>
        public async Task<List<GarlelioTag>> GetTags(string workspaceId, int page, ApiCallConfig config)
        {
            var endpoint = RetrieveGetEndpoint("getTags")
                .Replace("{page}", page.ToString())
                .Replace("{workspaceId}", workspaceId);

            var wrapperData = config.ToHttpWrapperData(endpoint);

            return await HandleResponseAsync(
                async () => await httpWrapper.GetAsync<List<GarlelioTag>>(wrapperData), config);
        }

        public async Task<List<GarlelioTag>> GetTagsSearch(string workspaceId, string tagName, ApiCallConfig config)
        {
            var endpoint = RetrieveGetEndpoint("getSearchedTag")
                .Replace("{workspaceId}", workspaceId)
                .Replace("{tagName}", tagName);
            // Adds archived=false, joined with a leading '&', after substitution, so only
            // non-archived tags are requested.
            endpoint += "&archived=false";
            var wrapperData = config.ToHttpWrapperData(endpoint);

            return await HandleResponseAsync(
                async () => await httpWrapper.GetAsync<List<GarlelioTag>>(wrapperData), config);
        }

        /// <summary>
        /// The whole tag is the POST body; only {workspaceId} is taken from the arguments.
        /// </summary>
        public async Task<GarlelioTag> PostTag(GarlelioTag tag, string workspaceId, ApiCallConfig config)
        {
            var endpoint = RetrieveWriteEndpoint("postTag")
                .Replace("{workspaceId}", workspaceId);
            var wrapperData = config.ToHttpWrapperData(endpoint, tag);

            return await HandleResponseAsync(
                async () => await httpWrapper.PostAsync<GarlelioTag, GarlelioTag>(wrapperData), config);
        }

        public async Task<GarlelioTag> PutTag(GarlelioTag tag, string workspaceId, ApiCallConfig config)
        {
            // tag.id fills {id}, so the tag must carry its server id; the full tag is sent as the
            // PUT body.
            var endpoint = RetrieveWriteEndpoint("putTag")
                .Replace("{workspaceId}", workspaceId)
                .Replace("{id}", tag.id);

            var wrapperData = config.ToHttpWrapperData(endpoint, tag);

            return await HandleResponseAsync(
                async () => await httpWrapper.PutAsync<GarlelioTag, GarlelioTag>(wrapperData, null, null), config);
        }

        /// <summary>
        /// Returns the favorite projects list, or null on failure without error handler.
        /// </summary>
        public async Task<List<Project>> GetFavoriteProjects(string workspaceId, ApiCallConfig config)
        {
            var endpoint = RetrieveGetEndpoint("getFavoriteProjects")
                .Replace("{workspaceId}", workspaceId);

            var wrapperData = config.ToHttpWrapperData(endpoint);

            return await HandleResponseAsync(
                async () => await httpWrapper.GetAsync<List<Project>>(wrapperData), config);
        }

        /// <summary>
        /// Returns the project only if the user's membership allows it. The result is null when the
        /// request fails, the project as it is when it lists no memberships, and otherwise the
        /// project only when some membership has this userId with status "ACTIVE". Example:
        /// memberships [{userId "u1", status "INACTIVE"}] with userId "u1" yields null.
        /// </summary>
        public async Task<Project> GetProjectById(
            string projectId,
            string workspaceId,
            string userId,
            ApiCallConfig config
        )
        {
            var endpoint = RetrieveGetEndpoint("getProjectById")
                .Replace("{workspaceId}", workspaceId)
                .Replace("{projectId}", projectId);

            var wrapperData = config.ToHttpWrapperData(endpoint);

            // Deserialized as ProjectExtended to get the memberships, then returned through the
            // Project return type.
            var project = await HandleResponseAsync(
                async () => await httpWrapper.GetAsync<ProjectExtended>(wrapperData), config);

            if (project == null)
            {
                return null;
            }

            if (project.memberships == null || project.memberships.Length <= 0)
            {
                return project;
            }

            return project.memberships.Any(x => x.userId == userId && x.membershipStatus == "ACTIVE")
                ? project
                : null;
        }

        /// <summary>
        /// Uses RetrieveWriteEndpoint, so the base comes from the write-endpoint rules although the
        /// request is a GET. Returns the first entry of the response list.
        /// </summary>
        public async Task<Project> GetProjectByName(string name, string workspaceId, ApiCallConfig config)
        {
            var endpoint = RetrieveWriteEndpoint("getProjectByName")
                .Replace("{workspaceId}", workspaceId)
                .Replace("{projectName}", name);

            var wrapperData = config.ToHttpWrapperData(endpoint);

            var respone = await HandleResponseAsync(
                async () => await httpWrapper.GetAsync<ProjectsResponse>(wrapperData), config);
            // A failed call, or a count of zero or less, yields null.
            if (respone == null || respone.count <= 0)
            {
                return null;
            }

            return respone.list[0];
        }

        public async Task<List<Project>> GetProjectsSearchedByUser(
            string workspaceId,
            string projectName,
            ApiCallConfig config,
            int pageSize = 50
        )
        {
            var endpoint = RetrieveGetEndpoint("getProjectsSearchedByUser")
                .Replace("{workspaceId}", workspaceId)
                .Replace("{projectName}", projectName);
            // Adds the page size as a page-size query parameter; the default of 50 applies when
            // the caller gives none.
            endpoint += $"&page-size={pageSize}";
            var wrapperData = config.ToHttpWrapperData(endpoint);

            return await HandleResponseAsync(
                async () => await httpWrapper.GetAsync<List<Project>>(wrapperData), config);
        }

        /// <summary>
        /// Fills the page into the "getProjectsSortedByClient" template; ordering is whatever that
        /// endpoint returns.
        /// </summary>
        public async Task<List<Project>> GetProjectsSortedByClient(string workspaceId, int page, ApiCallConfig config)
        {
            var endpoint = RetrieveGetEndpoint("getProjectsSortedByClient")
                .Replace("{workspaceId}", workspaceId)
                .Replace("{page}", page.ToString());
            var wrapperData = config.ToHttpWrapperData(endpoint);

            return await HandleResponseAsync(
                async () => await httpWrapper.GetAsync<List<Project>>(wrapperData), config);
        }

        /// <summary>
        /// Posts the full project to the "postProject" endpoint and returns the created project.
        /// </summary>
        public async Task<Project> PostProject(Project project, string workspaceId, ApiCallConfig config)
        {
            var endpoint = RetrieveWriteEndpoint("postProject")
                .Replace("{workspaceId}", workspaceId);

            var wrapperData = config.ToHttpWrapperData(endpoint, project);

            return await HandleResponseAsync(
                async () => await httpWrapper.PostAsync<Project, Project>(wrapperData), config);
        }

        /// <summary>
        /// Sends a PATCH, not a PUT. Only name, billable, clientId and color are copied from the
        /// project into the body; the other fields of project are not sent. project.id fills
        /// {projectId}.
        /// </summary>
        public async Task<Project> PutProject(Project project, string workspaceId, ApiCallConfig config)
        {
            var endpoint = RetrieveWriteEndpoint("putProject")
                .Replace("{workspaceId}", workspaceId)
                .Replace("{projectId}", project.id);

            var patchProjectRequest = new PutProjectRequest()
            {
                name = project.name,
                billable = project.billable,
                clientId = project.clientId,
                color = project.color
            };
            var wrapperData = config.ToHttpWrapperData(endpoint, patchProjectRequest);

            return await HandleResponseAsync(
                async () => await httpWrapper.PatchAsync<PutProjectRequest, Project>(wrapperData, null, null),
                config
            );
        }

        /// <summary>
        /// Uses the same "putProject" template as PutProject but sends the caller's request object,
        /// so the fields in the body are exactly those set on request.
        /// </summary>
        public async Task<Project> PatchProject(
            string projectId,
            PatchProjectRequest request,
            string workspaceId,
            ApiCallConfig config
        )
        {
            var endpoint = RetrieveWriteEndpoint("putProject")
                .Replace("{workspaceId}", workspaceId)
                .Replace("{projectId}", projectId);

            var wrapperData = config.ToHttpWrapperData(endpoint, request);
            // WhenWritingNull leaves null properties out of the JSON body; without it they would
            // be written as explicit nulls.
            var serializeOptions = new System.Text.Json.JsonSerializerOptions()
            {
                DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
            };
            return await HandleResponseAsync(
                async () => await
                    httpWrapper.PatchAsync<PatchProjectRequest, Project>(wrapperData, serializeOptions, null),
                config
            );
        }

        /// <summary>
        /// Sets or clears the favorite according to project.favorite. When true, it posts to
        /// "addProjectFavorite" and returns the server's project. When false, it deletes through
        /// "removeProjectFavorite" and returns the given project if the delete result is true, else
        /// null.
        /// </summary>
        public async Task<Project> UpdateFavoriteProject(
            Project project,
            string workspaceId,
            string userId,
            ApiCallConfig config
        )
        {
            if (project.favorite)
            {
                var endpoint = RetrieveWriteEndpoint("addProjectFavorite")
                    .Replace("{workspaceId}", workspaceId)
                    .Replace("{userId}", userId)
                    .Replace("{projectId}", project.id);

                var wrapperData = config.ToHttpWrapperData(endpoint);
                return await HandleResponseAsync(
                    async () => await httpWrapper.PostAsync<Project, Project>(wrapperData), config);
            }
            else
            {
                var endpoint = RetrieveWriteEndpoint("removeProjectFavorite")
                    .Replace("{workspaceId}", workspaceId)
                    .Replace("{userId}", userId)
                    .Replace("{projectId}", project.id);

                var wrapperData = config.ToHttpWrapperData(endpoint);
                // The delete result passes through HandleResponseAsync, so without an error
                // handler a failure gives false and thus null.
                return await HandleResponseAsync(async () => await httpWrapper.DeleteAsync(wrapperData), config) ? project : null;
            }
        }

        /// <summary>
        /// Checks access by fetching the project. The result is true only when the request
        /// succeeds, the returned id equals projectId, and IsAllowed is true; a null response
        /// object gives false.
        /// </summary>
        public async Task<bool> HasPermissionForProject(
            string workspaceId,
            string userId,
            string projectId,
            ApiCallConfig config
        )
        {
            var endpoint = RetrieveGetEndpoint("getProjectById")
                .Replace("{workspaceId}", workspaceId)
                .Replace("{projectId}", projectId);

            var wrapperData = config.ToHttpWrapperData(endpoint);
            // Sets LogIfFailed to false for this request only. The wrapper is also called
            // directly, so HandleResponseAsync's logging and error handler are bypassed for a
            // denied project.
            wrapperData.LogIfFailed = false;

            var wrapper =
                await httpWrapper.GetAsync<Project>(wrapperData);

            return wrapper.IsSuccess && wrapper.ResponseObject?.id == projectId &&
                   (wrapper.ResponseObject?.IsAllowed ?? false);
        }

        /// <summary>
        /// Returns the last used project of the workspace, or null on failure without error
        /// handler.
        /// </summary>
        public async Task<Project> GetLastUsedProject(string workspaceId, ApiCallConfig config)
        {
            var endpoint = RetrieveGetEndpoint("getLastUsedProject")
                .Replace("{workspaceId}", workspaceId);

            var wrapperData = config.ToHttpWrapperData(endpoint);

            return await HandleResponseAsync(
                async () => await httpWrapper.GetAsync<Project>(wrapperData), config);
        }

        /// <summary>
        /// Wraps manualMode into TrackingModeSettingsRequest.timeTrackingManual and PUTs it to the
        /// user's tracking settings, returning the resulting Settings.
        /// </summary>
        public async Task<Settings> PutTrackingSettings(
            string userId,
            bool manualMode,
            ApiCallConfig config
        )
        {
            var endpoint = RetrieveWriteEndpoint("putTrackingSettings")
                .Replace("{userId}", userId);

            var trackingModeSettingsRequest = new TrackingModeSettingsRequest()
            {
                timeTrackingManual = manualMode
            };

            var wrapperData = config.ToHttpWrapperData(endpoint, trackingModeSettingsRequest);

            return await HandleResponseAsync(
                async () => await httpWrapper.PutAsync<TrackingModeSettingsRequest, Settings>(
                    wrapperData,
                    null,
                    null
                ),
                config
            );
        }

        /// <summary>
        /// Without an error handler a failed call returns default(bool), which is false, so false
        /// can mean either "never allowed" or a failed request.
        /// </summary>
        public async Task<bool> WasRegionalEverAllowed(string workspaceId, ApiCallConfig config)
        {
            var endpoint = RetrieveGetEndpoint("wasRegionalEverAllowed")
                .Replace("{workspaceId}", workspaceId);

            var wrapperData = config.ToHttpWrapperData(endpoint);

            return await HandleResponseAsync(async () => await httpWrapper.GetAsync<bool>(
                wrapperData
            ), config);
        }

        /// <summary>
        /// user.id fills the path and the whole user is the PUT body; the returned User is the
        /// server's version.
        /// </summary>
        public async Task<User> PutUserSettings(User user, ApiCallConfig config)
        {
            var endpoint = RetrieveWriteEndpoint("putUserSettings")
                .Replace("{userId}", user.id);

            var wrapperData = config.ToHttpWrapperData(endpoint, user);

            return await HandleResponseAsync(async () => await httpWrapper.PutAsync<User, User>(wrapperData, null, null), config);
        }

        /// <summary>
        /// Unlike the tag and task lookups, filters the server's results for an exact name match.
        /// It returns null when no returned client has exactly clientName, even if the array is not
        /// empty.
        /// </summary>
        public async Task<Model.Client> GetClientByName(string clientName, string workspaceId, ApiCallConfig config)
        {
            var endpoint = RetrieveGetEndpoint("getClientByName")
                .Replace("{workspaceId}", workspaceId)
                .Replace("{clientName}", clientName);

            var wrapperData = config.ToHttpWrapperData(endpoint);

            var clients = await HandleResponseAsync(
                async () => await httpWrapper.GetAsync<Model.Client[]>(wrapperData), config);
            if (clients == null || clients.Length <= 0)
            {
                return null;
            }

            return clients.FirstOrDefault(x => x.name == clientName);
        }

        /// <summary>
        /// Returns all clients of the workspace from the "getClients" template.
        /// </summary>
        public async Task<List<Model.Client>> GetClients(string workspaceId, ApiCallConfig config)
        {
            var endpoint = RetrieveGetEndpoint("getClients")
                .Replace("{workspaceId}", workspaceId);

            var wrapperData = config.ToHttpWrapperData(endpoint);

            return await HandleResponseAsync(
                async () => await httpWrapper.GetAsync<List<Model.Client>>(wrapperData), config);
        }

        public async Task<List<Model.Client>> GetClientsSearch(string workspaceId, string clientName, ApiCallConfig config)
        {
            var endpoint = RetrieveGetEndpoint("getSearchedClient")
                .Replace("{workspaceId}", workspaceId)
                .Replace("{clientName}", clientName);
            // Adds archived=false, joined with a leading '&', after substitution, so archived
            // clients are not requested.
            endpoint += "&archived=false";
            var wrapperData = config.ToHttpWrapperData(endpoint);

            return await HandleResponseAsync(
                async () => await httpWrapper.GetAsync<List<Model.Client>>(wrapperData), config);
        }

        /// <summary>
        /// Posts the whole client and returns the created client.
        /// </summary>
        public async Task<Model.Client> PostClient(Model.Client client, string workspaceId, ApiCallConfig config)
        {
            var endpoint = RetrieveWriteEndpoint("postClient")
                .Replace("{workspaceId}", workspaceId);
            var wrapperData = config.ToHttpWrapperData(endpoint, client);
            return await HandleResponseAsync(
                async () => await httpWrapper.PostAsync<Model.Client, Model.Client>(wrapperData), config);
        }

        public async Task<Model.Client> PutClient(Model.Client client, string workspaceId, ApiCallConfig config)
        {
            // client.id fills {id}; the full client is the PUT body.
            var endpoint = RetrieveWriteEndpoint("putClient")
                .Replace("{workspaceId}", workspaceId)
                .Replace("{id}", client.id);

            var wrapperData = config.ToHttpWrapperData(endpoint, client);
            return await HandleResponseAsync(
                async () => await httpWrapper.PutAsync<Model.Client, Model.Client>(wrapperData, null, null), config);
        }

        /// <summary>
        /// Returns element 0 of the name query result, or null when the call fails or the array is
        /// empty; the name is not compared again.
        /// </summary>
        public async Task<GarlelioTask> GetTaskByName(
            string projectId,
            string workspaceId,
            string taskName,
            ApiCallConfig config
        )
        {
            var endpoint = RetrieveGetEndpoint("getTaskByName")
                .Replace("{workspaceId}", workspaceId)
                .Replace("{projectId}", projectId)
                .Replace("{taskName}", taskName);

            var wrapperData = config.ToHttpWrapperData(endpoint);

            var tasks = await HandleResponseAsync(
                async () => await httpWrapper.GetAsync<GarlelioTask[]>(wrapperData), config);

            return tasks != null && tasks.Length > 0 ? tasks[0] : null;
        }

        /// <summary>
        /// This overload without a page uses the "getTasks" key; the paged overload below uses
        /// "getTasksByPage".
        /// </summary>
        public async Task<List<GarlelioTask>> GetTasks(string projectId, string workspaceId, ApiCallConfig config)
        {
            var endpoint = RetrieveGetEndpoint("getTasks")
                .Replace("{workspaceId}", workspaceId)
                .Replace("{projectId}", projectId);

            var wrapperData = config.ToHttpWrapperData(endpoint);

            return await HandleResponseAsync(
                async () => await httpWrapper.GetAsync<List<GarlelioTask>>(wrapperData), config);
        }

        public async Task<List<GarlelioTask>> GetTasks(
            string projectId,
            string workspaceId,
            int page,
            ApiCallConfig config
        )
        {
            var endpoint = RetrieveGetEndpoint("getTasksByPage")
                .Replace("{workspaceId}", workspaceId)
                .Replace("{page}", page.ToString())
                .Replace("{projectId}", projectId);

            var wrapperData = config.ToHttpWrapperData(endpoint);

            return await HandleResponseAsync(
                async () => await httpWrapper.GetAsync<List<GarlelioTask>>(wrapperData), config);
        }

        /// <summary>
        /// Substitutes project, workspace and search text into the "getSearchedTask" template.
        /// </summary>
        public async Task<List<GarlelioTask>> GetTasksSearch(
            string projectId,
            string workspaceId,
            string taskName,
            ApiCallConfig config
        )
        {
            var endpoint = RetrieveGetEndpoint("getSearchedTask")
                .Replace("{workspaceId}", workspaceId)
                .Replace("{projectId}", projectId)
                .Replace("{taskName}", taskName);

            var wrapperData = config.ToHttpWrapperData(endpoint);

            return await HandleResponseAsync(
                async () => await httpWrapper.GetAsync<List<GarlelioTask>>(wrapperData), config);
        }

        public async Task<GarlelioTask> PostTask(GarlelioTask task, string workspaceId, ApiCallConfig config)
        {
            // task.projectId fills {projectId}, so the task must already name its project.
            var endpoint = RetrieveWriteEndpoint("postTask")
                .Replace("{workspaceId}", workspaceId)
                .Replace("{projectId}", task.projectId);
            var wrapperData = config.ToHttpWrapperData(endpoint, task);

            return await HandleResponseAsync(
                async () => await httpWrapper.PostAsync<GarlelioTask, GarlelioTask>(wrapperData), config);
        }

        public async Task<GarlelioTask> PutTask(GarlelioTask task, string workspaceId, ApiCallConfig config)
        {
            // Both task.projectId and task.id are placed in the path, and the whole task is the
            // body.
            var endpoint = RetrieveWriteEndpoint("putTask")
                .Replace("{workspaceId}", workspaceId)
                .Replace("{projectId}", task.projectId)
                .Replace("{taskId}", task.id);

            var wrapperData = config.ToHttpWrapperData(endpoint, task);

            return await HandleResponseAsync(
                async () => await httpWrapper.PutAsync<GarlelioTask, GarlelioTask>(wrapperData, null, null),
                config);
        }

        /// <summary>
        /// Uses one "setTaskFavorite" URL for both directions. task.favorite true posts and returns
        /// the server's task; false deletes and returns the given task if the delete result is
        /// true, else null.
        /// </summary>
        public async Task<GarlelioTask> UpdateFavoriteTask(
            GarlelioTask task,
            string workspaceId,
            string userId,
            ApiCallConfig config
        )
        {
            var endpoint = RetrieveWriteEndpoint("setTaskFavorite")
                .Replace("{workspaceId}", workspaceId)
                .Replace("{userId}", userId)
                .Replace("{projectId}", task.projectId)
                .Replace("{taskId}", task.id);
            // The wrapper data has no body for either the POST or the DELETE.
            var wrapperData = config.ToHttpWrapperData(endpoint);

            if (task.favorite)
            {
                return await HandleResponseAsync(
                    async () => await httpWrapper.PostAsync<GarlelioTask, GarlelioTask>(wrapperData), config);
            }

            return await HandleResponseAsync(async () => await httpWrapper.DeleteAsync(wrapperData), config) ? task : null;
        }

        /// <summary>
        /// Returns the user's permissions in the workspace, or null on failure without error
        /// handler.
        /// </summary>
        public async Task<List<Permission>> GetPermissions(string userId, string workspaceId, ApiCallConfig config)
        {
            var endpoint = RetrieveGetEndpoint("getPermissions")
                .Replace("{workspaceId}", workspaceId)
                .Replace("{userId}", userId);

            var wrapperData = config.ToHttpWrapperData(endpoint);

            return await HandleResponseAsync(
                async () => await httpWrapper.GetAsync<List<Permission>>(wrapperData), config);
        }

        /// <summary>
        /// Deletes several entries in one request by joining the ids with commas into the path.
        /// Example: ["a","b","c"] fills {timeEntriesId} with "a,b,c", and an empty array fills it
        /// with an empty string.
        /// </summary>
        public async Task<bool> DeleteTimeEntries(
            string[] timeEntryIds,
            string workspaceId,
            string userId,
            ApiCallConfig config
        )
        {
            var endpoint = RetrieveWriteEndpoint("deleteTimeEntries")
                .Replace("{workspaceId}", workspaceId)
                .Replace("{userId}", userId)
                .Replace("{timeEntriesId}", string.Join(",", timeEntryIds));

            var wrapperData = config.ToHttpWrapperData(endpoint);

            return await HandleResponseAsync(async () => await httpWrapper.DeleteAsync(wrapperData), config);
        }

        /// <summary>
        /// Deletes one entry by id; the bool comes from the wrapper, or false on failure without
        /// error handler.
        /// </summary>
        public async Task<bool> DeleteTimeEntry(string id, string workspaceId, ApiCallConfig config)
        {
            var endpoint = RetrieveWriteEndpoint("deleteTimeEntry")
                .Replace("{workspaceId}", workspaceId)
                .Replace("{id}", id);

            var wrapperData = config.ToHttpWrapperData(endpoint);

            return await HandleResponseAsync(async () => await httpWrapper.DeleteAsync(wrapperData), config);
        }

        /// <summary>
        /// Dispatches a time-entry change on timeEntryRequest.EntryAction and returns the response
        /// as object, because the branches return different results.
        /// </summary>
        public async Task<object> EntryActionAsync(
            TimeEntryRequest timeEntryRequest,
            string workspaceId,
            string timeViewMode,
            ApiCallConfig config
        )
        {
            // These converter options are used for start, continue, stop and manual add; the
            // discard and duplicate requests are sent without them.
            var options = new System.Text.Json.JsonSerializerOptions();
            options.Converters.Add(new CustomFieldValueConverter());

            // A blank view mode becomes "TIME_SENSITIVE_VIEW"; only the DUPLICATE branch puts it
            // into a URL.
            if (string.IsNullOrWhiteSpace(timeViewMode))
            {
                timeViewMode = "TIME_SENSITIVE_VIEW";
            }

            switch (timeEntryRequest.EntryAction)
            {
                case EntryAction.DELETE:
                    break;

                // Discard sends a DELETE whose body holds only the request's user id, to the
                // "stopwatchTimeEntry" endpoint.
                case EntryAction.DISCARD:
                    return await HandleResponseAsync(
                        async () =>
                            await httpWrapper.DeleteWithPayloadAsync(
                                config.ToHttpWrapperData(
                                    RetrieveWriteEndpoint("stopwatchTimeEntry")
                                        .Replace("{workspaceId}", workspaceId),
                                    new UserIdRequest()
                                    {
                                        userId = timeEntryRequest.userId
                                    }
                                )
                            ), config
                    );

                // Start and continue both create an entry by posting the whole request to
                // "postTimeEntryFull".
                case EntryAction.START:
                case EntryAction.CONTINUE:
                    var httpResponse = await HandleResponseAsync(
                        async () =>
                            await httpWrapper.PostAsync<TimeEntryRequest, TimeEntryResponse>(
                                config.ToHttpWrapperData(
                                    RetrieveWriteEndpoint("postTimeEntryFull")
                                        .Replace("{workspaceId}", workspaceId),
                                    timeEntryRequest
                                ),
                                options,
                                null
                            ), config);

                    return httpResponse;

                case EntryAction.STOP:
                case EntryAction.MANUAL_ADD:
                    // A new request is created through the same POST as start; an existing one is
                    // updated by PUT to "putTimeEntryId", with its id in the path.
                    if (timeEntryRequest.IsNew())
                    {
                        return await HandleResponseAsync(
                            async () =>
                                await httpWrapper.PostAsync<TimeEntryRequest, TimeEntryResponse>(
                                    config.ToHttpWrapperData(
                                        RetrieveWriteEndpoint("postTimeEntryFull")
                                            .Replace("{workspaceId}", workspaceId),
                                        timeEntryRequest
                                    ),
                                    options,
                                    null
                                ),
                            config
                        );
                    }
                    else
                    {
                        return await HandleResponseAsync(
                            async () =>
                                await httpWrapper.PutAsync<TimeEntryRequest, TimeEntryResponse>(
                                    config.ToHttpWrapperData(
                                        RetrieveWriteEndpoint("putTimeEntryId")
                                            .Replace("{workspaceId}", workspaceId)
                                            .Replace("{id}", timeEntryRequest.id),
                                        timeEntryRequest
                                    ),
                                    options,
                                    null
                                ),
                            config
                        );
                    }

                // Duplicate posts the request to a URL that carries the user id, the view mode and
                // the id of the entry being copied.
                case EntryAction.DUPLICATE:
                    var duplicateResponse = await HandleResponseAsync(
                        async () =>
                            await httpWrapper.PostAsync<TimeEntryRequest, TimeEntryResponse>(
                                config.ToHttpWrapperData(
                                    RetrieveWriteEndpoint("duplicateTimeEntry")
                                        .Replace("{workspaceId}", workspaceId)
                                        .Replace("{userId}", timeEntryRequest.userId)
                                        .Replace("{timeViewMode}", timeViewMode)
                                        .Replace("{timeEntryId}", timeEntryRequest.id),
                                    timeEntryRequest
                                )
                            ), config);

                    return duplicateResponse;
            }

            // Reached by DELETE, which only breaks out of the switch, and by any action without a
            // case; no request is sent.
            return new TimeEntryResponse();
        }

        /// <summary>
        /// Returns the active entry only when the server lists exactly one. Zero entries, several
        /// entries, or a failed call all give null.
        /// </summary>
        public async Task<TimeEntry> GetActiveEntry(string workspaceId, string userId, ApiCallConfig config)
        {
            var endpoint = RetrieveGetEndpoint("getActiveEntries")
                .Replace("{userId}", userId)
                .Replace("{workspaceId}", workspaceId);

            var wrapperData = config.ToHttpWrapperData(endpoint);

            var options = new System.Text.Json.JsonSerializerOptions();
            options.Converters.Add(new CustomFieldValueConverter());

            var timeEntries = await HandleResponseAsync(
                async () =>
                    await httpWrapper.GetAsync<List<TimeEntry>>(
                        wrapperData,
                        options
                    ),
                config
            );

            return timeEntries != null && timeEntries.Count == 1 ? timeEntries[0] : null;
        }

        public async Task<TimeEntriesBulk> GetTimeEntries(
            string userId,
            string workspaceId,
            string timeViewMode,
            ApiCallConfig config,
            int page = 0
        )
        {
            var endpoint = RetrieveGetEndpoint("getTimeEntries")
                .Replace("{workspaceId}", workspaceId)
                .Replace("{userId}", userId)
                .Replace("{page}", page.ToString());

            // Adds the view mode as a query parameter only when it is not blank; otherwise the
            // server's default applies.
            if (!string.IsNullOrWhiteSpace(timeViewMode))
            {
                endpoint += "&timeViewMode=" + timeViewMode;
            }

            var wrapperData = config.ToHttpWrapperData(endpoint);

            var options = new System.Text.Json.JsonSerializerOptions();
            options.Converters.Add(new CustomFieldValueConverter());

            // Deserializes with the custom-field converter so field values inside each entry are
            // read by it.
            return await HandleResponseAsync(
                async () => await httpWrapper.GetAsync<TimeEntriesBulk>(wrapperData, options),
                config
            );
        }

        public async Task<List<TimeEntrySearchResult>> GetTimeEntriesSearch(
            string workspaceId,
            string description,
            ApiCallConfig config
        )
        {
            // The description text is substituted as given into the "getTimeEntriesSearch"
            // template.
            var endpoint = RetrieveGetEndpoint("getTimeEntriesSearch")
                .Replace("{workspaceId}", workspaceId)
                .Replace("{description}", description);

            var wrapperData = config.ToHttpWrapperData(endpoint);

            return await HandleResponseAsync(
                async () => await httpWrapper.GetAsync<List<TimeEntrySearchResult>>(wrapperData),
                config
            );
        }

        /// <summary>
        /// Because GetActiveEntry gives null for several entries and for failures, this reports
        /// false in those cases as well as when no timer runs.
        /// </summary>
        public async Task<bool> IsTimerRunningOnServer(string workspaceId, string userId, ApiCallConfig config)
        {
            var entry = await GetActiveEntry(workspaceId, userId, config);
            return entry != null;
        }

        public Task<TimeEntryResponse> PutTimeEntryField<TRequest>(
            string workspaceId,
            string entryId,
            string fieldEndpoint,
            TRequest request,
            ApiCallConfig config
        )
        {
            // fieldEndpoint is appended after the placeholders are filled, so any placeholder
            // inside it is not replaced.
            var endpoint = RetrieveWriteEndpoint("putTimeEntry")
                    .Replace("{workspaceId}", workspaceId)
                    .Replace("{timeEntryId}", entryId)
                + fieldEndpoint;

            var wrapperData = config.ToHttpWrapperData(endpoint, request);

            return HandleResponseAsync(
                async () =>
                    await httpWrapper.PutAsync<TRequest, TimeEntryResponse>(
                        wrapperData,
                        null,
                        null
                    ),
                config
            );
        }

        /// <summary>
        /// Posts a list of entries to restore and returns one response per entry as the server
        /// sends them, read with the custom-field converter.
        /// </summary>
        public Task<List<TimeEntryResponse>> RestoreTimeEntries(
            TimeEntryList timeEntryList,
            string workspaceId,
            ApiCallConfig config
        )
        {
            var endpoint = RetrieveWriteEndpoint("restoreTimeEntries")
                .Replace("{workspaceId}", workspaceId);

            var wrapperData = config.ToHttpWrapperData(endpoint, timeEntryList);

            var options = new System.Text.Json.JsonSerializerOptions();
            options.Converters.Add(new CustomFieldValueConverter());

            return HandleResponseAsync(
                async () =>
                    await httpWrapper.PostAsync<TimeEntryList, List<TimeEntryResponse>>(
                        wrapperData,
                        options
                    ),
                config
            );
        }

        /// <summary>
        /// PATCHes the update to the bulk endpoint and returns the first updated entry, or null
        /// when the result is empty or the call failed.
        /// </summary>
        public async Task<TimeEntryUpdate> UpdateRunningEntryBySelectionChange(
            string activeWorkspaceId,
            TimeEntryUpdate timeEntry,
            ApiCallConfig config
        )
        {
            var endpoint = RetrieveWriteEndpoint("patchTimeEntryBulk")
                .Replace("{workspaceId}", activeWorkspaceId);
            var wrapperData = config.ToHttpWrapperData(endpoint, timeEntry);

            var results = await HandleResponseAsync(
                async () => await httpWrapper.PatchAsync<TimeEntryUpdate, TimeEntryUpdate[]>(wrapperData, null, null)
                , config);

            return results != null && results.Length > 0 ? results[0] : null;
        }

        public async Task<TimeEntryDescriptionUpdate> UpdateTimeEntryDescription(
            string activeWorkspaceId,
            string timeEntryId,
            TimeEntryDescriptionUpdate timeEntry,
            ApiCallConfig config
        )
        {
            // Both the workspace and the entry id go into the "putDescription" path; the body is
            // the description update.
            var endpoint = RetrieveWriteEndpoint("putDescription")
                .Replace("{workspaceId}", activeWorkspaceId)
                .Replace("{timeEntryId}", timeEntryId);

            var wrapperData = config.ToHttpWrapperData(endpoint, timeEntry);

            return await HandleResponseAsync(
                async () =>
                    await httpWrapper.PutAsync<TimeEntryDescriptionUpdate, TimeEntryDescriptionUpdate>(
                        wrapperData,
                        null,
                        null
                    ),
                config
            );
        }

        public Task<List<TimeEntry>> SplitTimeEntry(
            string activeWorkspaceId,
            string timeEntryId,
            DateTime splitTime,
            ApiCallConfig config
        )
        {
            var endpoint = RetrieveWriteEndpoint("splitTimeEntry")
                .Replace("{workspaceId}", activeWorkspaceId)
                .Replace("{id}", timeEntryId);

            var options = new System.Text.Json.JsonSerializerOptions();
            options.Converters.Add(new CustomFieldValueConverter());

            // Formats splitTime with the invariant culture; the clock fields are written from
            // splitTime as they are, and 'T' and 'Z' are copied as literal characters.
            var utcSplitTime = splitTime.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
            // The body is an anonymous object with a single splitTime string property.
            var wrapperData = config.ToHttpWrapperData(endpoint, new { splitTime = utcSplitTime });

            // The converter options go in the third argument with null in the second, whereas
            // PatchProject passes its serializer options in the second.
            return HandleResponseAsync(
                async () => await httpWrapper.PostAsync<object, List<TimeEntry>>(wrapperData, null, options),
                config
            );
        }

        public async Task<bool> PostScreenshotsAsync(ScreenshotModel screenshot, ApiCallConfig config)
        {
            // The base comes from GetScreenshotsUrl, then the screenshot's own workspaceId and
            // entryId fill the placeholders; with a null Boot the URL is empty.
            var url = GetScreenshotsUrl(config.Subdomain)
                .Replace("{workspaceId}", screenshot.workspaceId)
                .Replace("{timeEntryId}", screenshot.entryId);

            var wrapperData = config.ToHttpWrapperData(url, screenshot);

            return await HandleResponseAsync(
                async () =>
                    await httpWrapper.PostScreenshotAsync(wrapperData),
                config
            );
        }

        public async Task<bool> PostDataAnalytics(
            List<DataAnalytics> dataAnalytics,
            string workspaceId,
            ApiCallConfig config
        )
        {
            // Posts the list to a fixed analytics URL, not one derived from Boot or configuration.
            var wrapperData = config.ToHttpWrapperData("https://api.example/porcos/events/apps", dataAnalytics);

            return await HandleResponseAsync(
                async () => await httpWrapper.PostDataAnalyticsAsync(wrapperData),
                config
            );
        }

        public async Task<bool> DeleteTokenAsync(ApiCallConfig config, AuthToken authToken)
        {
            // The "deleteTokens" endpoint takes the token as the request body.
            var endpoint = RetrieveWriteEndpoint("deleteTokens");

            var wrapperData = config.ToHttpWrapperData(endpoint, authToken);

            return await HandleResponseAsync(
                async () => await httpWrapper.DeleteTokenAsync<AuthToken, bool>(wrapperData), config
            );
        }

        public Task<FeedbackGetData> GetFeedbackDataAsync(ApiCallConfig config)
        {
            // A GET on the "feedbackEndpoint" write URL; the same URL is used for posting feedback
            // below.
            var endpoint = RetrieveWriteEndpoint("feedbackEndpoint");

            var wrapperData = config.ToHttpWrapperData(endpoint);

            return HandleResponseAsync(
                async () =>
                    await httpWrapper.GetAsync<FeedbackGetData>(wrapperData),
                config
            );
        }

        /// <summary>
        /// Posts directly and returns the raw HttpResponseData whether or not the post succeeded;
        /// no logging or error handler is involved.
        /// </summary>
        public async Task<HttpResponseData> PostFeedbackAsync(FeedbackPostData postData, ApiCallConfig config)
        {
            var endpoint = RetrieveWriteEndpoint("feedbackEndpoint");

            var wrapperData = config.ToHttpWrapperData(endpoint, postData);

            var wrapper = await httpWrapper.PostAsync<FeedbackPostData, string>(wrapperData);
            return wrapper.Data;
        }

        public Task<SurveyGetData> GetSurveyDataAsync(string workspaceId, ApiCallConfig config)
        {
            // Survey reads and posts share the "surveyEndpoint" template on the GET base.
            var endpoint = RetrieveGetEndpoint("surveyEndpoint")
                .Replace("{workspaceId}", workspaceId);

            var wrapperData = config.ToHttpWrapperData(endpoint);

            return HandleResponseAsync(
                async () =>
                    await httpWrapper.GetAsync<SurveyGetData>(wrapperData),
                config
            );
        }

        public Task<string> PostSurveyAsync(SurveyPostData postData, string workspaceId, ApiCallConfig config)
        {
            var endpoint = RetrieveGetEndpoint("surveyEndpoint")
                .Replace("{workspaceId}", workspaceId);

            // The survey answers are the POST body; the server's reply is returned as a string.
            var wrapperData = config.ToHttpWrapperData(endpoint, postData);

            return HandleResponseAsync(
                async () =>
                    await httpWrapper.PostAsync<SurveyPostData, string>(wrapperData),
                config
            );
        }

        /// <summary>
        /// Polls a mail-catcher search for messages to sendToEmail and extracts the verification
        /// code from the first message found. With the defaults it makes up to 10 requests with
        /// 4000 ms between them, so up to about 40 s of waiting when no mail arrives.
        /// </summary>
        public async Task<string> GetVerificationCodeFromStageMailCatcherAsync(
            string sendToEmail,
            string mailCatcherUrl =
                "https://mailcatcher.stage.example/api/v1/search?query=to:{0}&is:unread&limit={1}",
            int retryCount = 10,
            int retryDelayMiliseconds = 4000
        )
        {
            EmailResponse emailResponse = null;
            // Zero or a negative retry count becomes a single attempt.
            retryCount = retryCount <= 0 ? 1 : retryCount;
            // Fills {0} with the address and {1} with a limit of 50.
            var url = string.Format(mailCatcherUrl, sendToEmail, 50);
            for (int i = 0; i < retryCount; i++)
            {
                // Uses the wrapper's plain-URL overload, so no ApiCallConfig or error handler
                // takes part.
                emailResponse = await httpWrapper.GetAsync<EmailResponse>(url);
                if (emailResponse?.messages != null && emailResponse.messages.Count > 0)
                {
                    break;
                }

                // The delay also follows the last failed attempt before the loop ends.
                await Task.Delay(retryDelayMiliseconds);
            }

            // An empty string when no message arrived; otherwise the code that messages[0]
            // extracts from itself.
            return emailResponse?.messages == null || emailResponse.messages.Count <= 0
                ? string.Empty
                : emailResponse.messages[0].GetVerificationCode();
        }

        /// <summary>
        /// Returns the workspace's currencies, or null on failure without error handler.
        /// </summary>
        public async Task<List<Currency>> GetCurrencies(string workspaceId, ApiCallConfig config)
        {
            var endpoint = RetrieveGetEndpoint("getCurrencies")
                .Replace("{workspaceId}", workspaceId);

            var wrapperData = config.ToHttpWrapperData(endpoint);

            return await HandleResponseAsync(
                async () => await httpWrapper.GetAsync<List<Currency>>(wrapperData), config);
        }

        public Task<List<PendingApproval>> GetPendingApprovals(string userId, string workspaceId, ApiCallConfig config)
        {
            // Built from the write base, although the request is a GET.
            var endpoint = RetrieveWriteEndpoint("getPendingApproval")
                .Replace("{workspaceId}", workspaceId)
                .Replace("{userId}", userId);

            var wrapperData = config.ToHttpWrapperData(endpoint);

            return HandleResponseAsync(
                async () => await httpWrapper.GetAsync<List<PendingApproval>>(wrapperData), config);
        }

        /// <summary>
        /// Handles failure like HandleResponseAsync but returns bool. The result is true on
        /// success. On failure it is false, after the response is handed to the error handler if
        /// one is set; the handler's own result is discarded.
        /// </summary>
        public async Task<bool> WithdrawAllPendingApprovals(string userId, string workspaceId, ApiCallConfig config)
        {
            var endpoint = RetrieveWriteEndpoint("withdrawAllPendingApproval")
                .Replace("{workspaceId}", workspaceId)
                .Replace("{userId}", userId);

            // The PATCH body is an empty string; the user and workspace in the path select what is
            // withdrawn.
            var wrapperData = config.ToHttpWrapperData(endpoint, string.Empty);

            var result = await httpWrapper.PatchAsync<string, string>(wrapperData, null, null);
            if (result.IsSuccess)
            {
                return true;
            }

            if (config?.HttpErrorHandler == null)
            {
                return false;
            }

            config.HttpErrorHandler.LastErrorReponseData = result.Data;
            await config.HttpErrorHandler.HandleErrorResponseAsync(result);
            return false;
        }

        /// <summary>
        /// Runs one request and returns ResponseObject on success. On failure it logs with the
        /// caller's name and returns default(THttpResult) when no error handler is set: null for
        /// reference types, false for bool. With a handler it returns whatever
        /// HandleErrorResponseAsync produces.
        /// </summary>
        private static async Task<THttpResult> HandleResponseAsync<THttpResult>(
            Func<Task<HttpResponse<THttpResult>>> httpWrapperMethod,
            ApiCallConfig config,
            [CallerMemberName] string callerMethodName = null
        )
        {
            // ConfigureAwait(false) lets the rest of this method continue off the captured
            // synchronization context.
            var response = await httpWrapperMethod()
                .ConfigureAwait(false);

            if (response.IsSuccess)
            {
                return response.ResponseObject;
            }

            // callerMethodName is filled by CallerMemberName, so a failure in GetTasks logs
            // "UserHandler.GetTasks failed." followed by the handler.
            GarlelioLogger.AddError(null,
                $"UserHandler.{callerMethodName} failed. Http error handler:{config?.HttpErrorHandler}.");

            if (config?.HttpErrorHandler == null)
            {
                return default(THttpResult);
            }

            // Stored before the handler runs, so the handler and later readers can see the failed
            // response data.
            config.HttpErrorHandler.LastErrorReponseData = response.Data;
            return await config.HttpErrorHandler.HandleErrorResponseAsync(response);
        }

        /// <summary>
        /// Builds the screenshot upload template with {workspaceId} and {timeEntryId} left for the
        /// caller. When screenShotsEndpoint is exactly "/screenshots", or the boot is self-hosted,
        /// it is prefixed with Frontend; otherwise it is used as the whole base. Example: Frontend
        /// F with "/screenshots" gives F +
        /// "/screenshots/workspaces/{workspaceId}/time-entries/{timeEntryId}/screenshots".
        /// </summary>
        private string GetScreenshotsUrl(string subdomain)
        {
            if (Boot == null)
            {
                GarlelioLogger.AddWarning(
                    "GetScreenshotsUrl: Boot file does not exist. You should log in again.");
                return string.Empty;
            }

            // This branch builds the same URL as the next one, so a subdomain does not change the
            // result.
            if (!string.IsNullOrEmpty(subdomain) && Boot.screenShotsEndpoint.Equals("/screenshots"))
            {
                return Boot.Frontend + Boot.screenShotsEndpoint +
                       "/workspaces/{workspaceId}/time-entries/{timeEntryId}/screenshots";
            }

            if (Boot.screenShotsEndpoint.Equals("/screenshots") || Boot.selfHosted)
            {
                return Boot.Frontend + Boot.screenShotsEndpoint +
                       "/workspaces/{workspaceId}/time-entries/{timeEntryId}/screenshots";
            }

            return Boot.screenShotsEndpoint +
                   "/workspaces/{workspaceId}/time-entries/{timeEntryId}/screenshots";
        }

        /// <summary>
        /// GET endpoints are resolved wholly by the config handler from Boot and the key.
        /// </summary>
        private string RetrieveGetEndpoint(string endpointKey)
        {
            return appConfigHandler.GetApiEndpoint(Boot, endpointKey);
        }

        /// <summary>
        /// Joins a base URL with the path configured under name. Boot.writeEndpoint is the base
        /// only when targetDatacenter is exactly "global" and writeEndpoint contains "http";
        /// otherwise Boot.ApiUrl is used. Example: "global" with a writeEndpoint lacking "http"
        /// falls back to ApiUrl.
        /// </summary>
        private string RetrieveWriteEndpoint(
            string name
        )
        {
            var endpoint = appConfigHandler.GetConfiguration(name);

            var apiUrl = Boot?.targetDatacenter == "global" &&
                         !string.IsNullOrWhiteSpace(Boot.writeEndpoint) && Boot.writeEndpoint.Contains("http")
                ? (!string.IsNullOrEmpty(Boot?.writeEndpoint)
                    ? Boot.writeEndpoint
                    : appConfigHandler.GetConfiguration("baseURL"))
                : Boot?.ApiUrl;

            return apiUrl + endpoint;
        }
    }
}
