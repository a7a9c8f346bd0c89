/*
 * Extension methods for the shared models. They check ids, derive permission flags from roles and
 * workspace settings, convert time-format and start-of-day settings, keep a project's client
 * fields in step, and build backend requests from time entries. They also read and write durations
 * as XML duration strings and keep a TimeEntriesBulk's per-day and per-period totals in line with
 * its entry list. The bulk methods form a chain. UpsertTimeEntry and UpdateEntryPeriodTotal first
 * resolve a day key and a Period with GetEntryDayDurationAndPeriod, which creates any missing map
 * keys. They then add or subtract GetDuration through InternalUpdateEntryPeriodTotal. Entries
 * enter the list only through AddEntriesInternally, which skips ids already present and keeps
 * allEntriesCount at least the list size.
 */
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Model;
using Garlelio.Shared.Model.Base;
using Garlelio.Shared.Enums;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Model.Setting;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System;
using System.Globalization;
using System.Xml;

namespace Garlelio.Shared.Extensions;

public static class ModelsExtensions
{
    /// <summary>
    /// A model counts as the empty placeholder when it is null or its id is exactly the empty
    /// string; a model whose id is null or whitespace does not count, unlike in IsNew.
    /// </summary>
    public static bool IsEmptyElement(this IBaseModel baseModel)
    {
        return baseModel == null || baseModel.id == "";
    }

    /// <summary>
    /// True when the id is null or empty, or when it carries the "new_" prefix of a locally created
    /// entry. The model itself must not be null, because id is read directly.
    /// </summary>
    public static bool IsNew(this IBaseModel model)
    {
        return string.IsNullOrEmpty(model.id) || model.id.StartsWith("new_");
    }

    /// <summary>
    /// Generates a random id for a new IBaseModel model (entities that are not yet saved to the db).
    /// </summary>
    public static void AssignIdIfEmpty(this IBaseModel model)
    {
        // A null model is ignored, so callers may pass optional models without checking them
        // first.
        if (model == null)
        {
            return;
        }

        // A whitespace-only id counts as missing and is replaced; a non-blank id is never
        // overwritten.
        if (!string.IsNullOrWhiteSpace(model.id))
        {
            return;
        }

        model.id = IdUtil.GenerateId();
    }
    #region Permissions

    public static void SetIsAdmin(this User user, List<Permission> userPermissions)
    {
        // isAdmin becomes true when any permission is named WORKSPACE_ADMIN or WORKSPACE_OWN. A
        // null list makes the lookup yield null, so the user ends up not admin.
        user.isAdmin = userPermissions?.FirstOrDefault(p => p.name is "WORKSPACE_ADMIN" or "WORKSPACE_OWN") != null;
    }

    public static void SetIsProjectManager(this User user, RolesResult roles)
    {
        // A null roles result or an empty role list skips the lookup and falls through to setting
        // the flag to false.
        if (roles?.userRoles is { Count: > 0 })
        {
            // The role name is matched exactly and case-sensitively; one matching role is enough.
            var projectManagerRole = roles.userRoles.FirstOrDefault(p => p.role == "PROJECT_MANAGER");

            user.isProjectManager = projectManagerRole != null;
            
            return;
        }

        user.isProjectManager = false;
    }
    
    /// <summary>
    /// Admins may always change billability. Non-admins may change it only when the workspace
    /// settings exist and onlyAdminsCanChangeBillableStatus is false; null settings fail the
    /// property pattern and deny.
    /// </summary>
    public static bool HasPermissionToModifyBillable(this User user, Workspace activeWorkspace)
    {
        if (activeWorkspace == null)
        {
            GarlelioLogger.AddWarning($"HasPermissionToModifyBillable - activeWorkspace is null: {activeWorkspace == null}");

            return user.isAdmin;
        }

        return user.isAdmin || activeWorkspace.workspaceSettings is { onlyAdminsCanChangeBillableStatus: false };
    }

    /// <summary>
    /// Admins keep the three true defaults set below. A non-admin's rights come from the role-based
    /// entityCreationPermissions when they exist, otherwise from the older onlyAdminsCreate flags,
    /// and are all false when the workspace settings are missing.
    /// </summary>
    public static void GetEntityCreationPerimssion(this User user, Workspace activeWorkspace, out bool canCreateProjects, out bool canCreateTasks, out bool canCreateTags)
    {
        // Read before the admin check so that both non-admin branches can tell missing settings
        // apart from settings that merely lack the permissions object.
        var creationPermissions = activeWorkspace?.workspaceSettings?.entityCreationPermissions;
        canCreateProjects = canCreateTasks = canCreateTags = true;
        if (!user.isAdmin)
        {
            if (creationPermissions == null)
            {
                // Without any workspace settings a non-admin gets no creation rights at all.
                if (activeWorkspace?.workspaceSettings == null)
                {
                    canCreateProjects = canCreateTasks = canCreateTags = false;
                    return;
                }

                // Each onlyAdminsCreate flag is inverted: true there means a non-admin cannot
                // create that entity.
                canCreateProjects = !activeWorkspace.workspaceSettings.onlyAdminsCreateProject;
                canCreateTasks = !activeWorkspace.workspaceSettings.onlyAdminsCreateTask;
                canCreateTags = !activeWorkspace.workspaceSettings.onlyAdminsCreateTag;
            }
            else
            {
                // The role-based rules also let project managers create projects and tasks,
                // depending on each entity's setting.
                creationPermissions.GetCanCreateEntityForUser(user, out canCreateProjects, out canCreateTasks,
                    out canCreateTags);
            }
        }
    }
    #endregion Permissions

    #region Settings

    public static bool Is24HourTimeFormat(this Settings settings)
    {
        // Any timeFormat containing "24", such as the "HOUR24" written by SetTimeFormat, means
        // 24-hour time. Null settings or an empty format fall back to 12-hour.
        return !string.IsNullOrEmpty(settings?.timeFormat) && settings.timeFormat.Contains("24");
    }

    public static void SetTimeFormat(this Settings settings, bool is24HourFormat)
    {
        // These two values are the ones Is24HourTimeFormat tells apart by the "24" they contain.
        settings.timeFormat = is24HourFormat ? "HOUR24" : "HOUR12";
    }

    public static string GetWpfTimeFormat(this Settings settings)
    {
        // "HH" is the 0–23 hour. "hh" with "tt" gives a 1–12 hour plus an AM/PM designator.
        return settings.Is24HourTimeFormat() ? "HH:mm" : "hh:mm tt";
    }

    public static DateTime GetStartOfDay(this Settings settings)
    {
        // myStartOfDay must match the exact two-part "hours:minutes" form that SetStartofDay
        // writes, for example "09:30" parsing to 9 h 30 min. Null or non-matching text fails the
        // parse.
        if (!TimeSpan.TryParseExact(settings?.myStartOfDay, "hh\\:mm", CultureInfo.InvariantCulture, out var time))
        {
            // DateTime.MinValue tells the caller that no valid start of day is stored.
            return DateTime.MinValue;
        }

        // Only Hours and Minutes carry meaning here; the fixed calendar date merely turns the
        // parsed time into a DateTime.
        return new DateTime(2026, 1, 1, time.Hours, time.Minutes, 00);
    }

    public static void SetStartofDay(this Settings settings, DateTime dateTime)
    {
        // Writes zero-padded hours and minutes, for example 7:05 becomes "07:05", which
        // GetStartOfDay's exact format parses back.
        settings.myStartOfDay = $"{dateTime.TimeOfDay.Hours:D2}:{dateTime.TimeOfDay.Minutes:D2}";
    }
    #endregion Settings

    #region ToBackend
    public static bool IsUnsaved(this IOfflineModel offlineModel)
    {
        // Any operation other than NONE marks the model as still waiting to be sent.
        return offlineModel.SaveOperation != SaveOperation.NONE;
    }

    public static void SetSaveOperation(this IOfflineModel offlineModel, SaveOperation saveOperation)
    {
        // A local id is generated only when the id is empty and the operation is neither NONE nor
        // DELETE, so pending creates and updates get an id to be found by. Existing ids are never
        // replaced.
        if (string.IsNullOrEmpty(offlineModel.id) && saveOperation != SaveOperation.NONE &&
            saveOperation != SaveOperation.DELETE)
        {
            offlineModel.id = IdUtil.GenerateIdForNewOfflineEntry();
        }

        // The operation is stored whether or not an id was generated.
        offlineModel.SaveOperation = saveOperation;
    }
    #endregion ToBackend_GenerateIds

    #region Project
    public static void AddTask(this Project project, GarlelioTask task, bool incrementTaskCount = false)
    {
        // The list is created lazily, so a project loaded without tasks can still receive one.
        // Duplicates are not checked.
        project.tasks ??= new();

        project.tasks.Add(task);

        // taskCount is raised only on request, so callers that already counted the task must leave
        // the flag false.
        if (incrementTaskCount)
        {
            project.taskCount++;
        }
    }
    
    public static string GetComboBoxDisplayText(this Project project, string bullet = "●")
    {
        // A null project yields an empty string so bindings never receive null.
        if (project == null)
        {
            return string.Empty;
        }

        // The empty placeholder project shows its plain name with no bullet or client suffix.
        if (project.IsEmptyElement())
        {
            return project.name;
        }

        var sb = new StringBuilder();

        if (!string.IsNullOrEmpty(bullet))
        {
            // Two spaces follow the bullet; for example bullet "●", name "Web" and client "Acme"
            // give "●  Web - Acme".
            sb.Append($"{bullet}  ");
        }

        sb.Append(project.name);

        // The suffix is added only when the client has a non-empty id, so the no-client Client
        // built by SetNoClient, whose id is empty, adds nothing.
        if (project.client != null && !string.IsNullOrEmpty(project.client.id))
        {
            sb.Append($" - {project.client.name}");
        }

        return sb.ToString();
    }

    /// <summary>
    /// If the project is in the favorites section, it returns GetComboBoxDisplayText without the bullet. Otherwise it returns the project name.
    /// </summary>
    public static string GetComboBoxItemText(this Project project)
    {
        if (project == null)
        {
            return string.Empty;
        }

        // Passing an empty bullet makes GetComboBoxDisplayText skip the bullet prefix and keep the
        // client suffix.
        return project.IsInFavoritesSection ? project.GetComboBoxDisplayText(string.Empty) : project.name;
    }

    /// <summary>
    /// The leading digit orders the list sections when group names are sorted as strings: the empty
    /// placeholder first, then favorites, projects without a client, and projects with a client.
    /// </summary>
    public static string GetSortGroupName(this Project project)
    {
        if (project == null)
        {
            return string.Empty;
        }

        if (project.IsEmptyElement())
        {
            return "0";
        }

        if (project.IsInFavoritesSection)
        {
            // GroupName comes from SetValidClient, for example the favorites label, giving "1"
            // followed by that label.
            return $"1{project.GroupName}";
        }

        // clientId, not the client object, decides this case, so a project reset by SetNoClient
        // lands in group "2".
        if (string.IsNullOrEmpty(project.clientId))
        {
            return $"2{project.GroupName}";
        }

        return $"3{project.GroupName}";
    }

    public static bool IsEqualTo(this Project project, Project anotherProject)
    {
        // Either side being null yields false, even when both are null.
        if (project == null || anotherProject == null)
        {
            return false;
        }

        // Equality is by id and workspace only; names and other fields may differ.
        return project.id == anotherProject.id && project.workspaceId == anotherProject.workspaceId;
    }
    #endregion Project

    #region TimeEntry
    public static bool IsTimeOffEntry(this TimeEntry timeEntry)
    {
        // Exact, case-sensitive match on the two time-off types.
        return timeEntry.type is "TIME_OFF" or "HOLIDAY";
    }

    public static void SetNoClient(this Project project, string noClientLabel)
    {
        // The replacement client has an empty id, so display and sort code treat it as no client
        // while still showing the label as its name.
        project.client = new Client()
        {
            id = string.Empty,
            name = noClientLabel,
            workspaceId = project.workspaceId
        };

        // clientName and clientId are set as well so that every client field agrees after the
        // call.
        project.clientName = noClientLabel;
        project.clientId = string.Empty;
    }

    /// <summary>
    /// Reconciles client, clientId and clientName so that client is non-null afterwards, which the
    /// GroupName assignment at the end relies on. It then sets GroupName to the favorites label or
    /// to the client's name.
    /// </summary>
    public static void SetValidClient(this Project project, string noClientLabel, string favoriteGroupName)
    {
        if (!project.HasClient)
        {
            project.SetNoClient(noClientLabel);
        }
        else if (project.client == null && string.IsNullOrEmpty(project.clientName))
        {
            GarlelioLogger.AddWarning(
                "SetValidClient error - client and clientName cannot be null if clientId is not null. Setting to noClient");
            project.SetNoClient(noClientLabel);
        }
        else if (project.client == null)
        {
            // Builds the missing client object from the flat fields the project already carries.
            project.client = new Client()
            {
                id = project.clientId,
                name = project.clientName,
                workspaceId = project.workspaceId
            };
        }
        else
        {
            // Both fields are present: mismatches are only logged, then clientId wins for the id
            // and client.name wins for the name.
            if (project.client.id != project.clientId)
            {
                GarlelioLogger.AddWarning("SetValidClient error - clientId doesn't match client.id.");
            }

            if (!string.IsNullOrEmpty(project.clientName) && project.clientName != project.client.name)
            {
                GarlelioLogger.AddWarning(
                    $"SetValidClient error - clientName ({project.clientName}) doesn't match client.name ({project.client.name})");
            }

            project.client.id = project.clientId;
            project.clientName = project.client.name;
        }

        // Favorites are grouped under their own label. All other projects are grouped by client
        // name, which is the no-client label for projects without a client.
        if (project.IsInFavoritesSection)
        {
            project.GroupName = favoriteGroupName;
        }
        else
        {
            project.GroupName = project.client.name;
        }
    }

    /// <summary>
    /// Removes every task that fails IsTaskActiveAndAssignedToUser; a null user keeps all ACTIVE
    /// tasks, because assignment is not checked for a null user.
    /// </summary>
    public static void RemoveInactiveOrNotAssignedTasks(this Project project, User user)
    {
        if (project?.tasks?.Count > 0)
        {
            // Iterates backwards so that RemoveAt does not shift the entries still to be visited.
            for (int i = project.tasks.Count - 1; i >= 0; i--)
            {
                if (!project.tasks[i].IsTaskActiveAndAssignedToUser(user))
                {
                    project.tasks.RemoveAt(i);
                }
            }

            // The server's taskCount is kept unless it was zero or no task remains. For example, a
            // count of 0 with three tasks, one of them inactive, becomes 2.
            if (project.taskCount == 0 || project.tasks.Count == 0)
            {
                project.taskCount = project.tasks.Count;
            }
        }
    }
    /// <summary>
    /// Copies only the display fields (name, billable, color and the three client fields); id,
    /// workspaceId and tasks are left unchanged.
    /// </summary>
    public static void UpdateProjectProperties(this Project project, Project updatedProject, string noClientLabel, string favoriteLabel)
    {
        project.name = updatedProject.name;
        project.billable = updatedProject.billable;
        project.color = updatedProject.color;
        project.client = updatedProject.client;
        project.clientId = updatedProject.clientId;
        project.clientName = updatedProject.clientName;

        // Must run after the client fields are copied, because it reconciles them and recomputes
        // GroupName; mismatched fields in updatedProject are logged there.
        project.SetValidClient(noClientLabel, favoriteLabel); // sets the client and groups
    }

    public static IEnumerable<GarlelioTask> GetActiveTasks(this IEnumerable<GarlelioTask> tasks, User user)
    {
        // Deferred LINQ filter: the check runs when the result is enumerated, using the state of
        // the tasks at that time.
        return tasks.Where(task => task.IsTaskActiveAndAssignedToUser(user));
    }

    public static bool IsTaskActiveAndAssignedToUser(this GarlelioTask task, User user)
    {
        // The empty placeholder task always passes. A real task passes only when its status is
        // "ACTIVE" in any letter case and it is assigned to the user.
        return task.IsEmptyElement() || (!string.IsNullOrEmpty(task.status) &&
                                         task.status.Equals("ACTIVE",
                                             StringComparison.OrdinalIgnoreCase)
                                         && task.IsTaskAssignedToUser(user));
    }

    public static bool IsTaskAssignedToUser(this GarlelioTask task, User user)
    {
        // Without a user there is no one to check against, so every task counts as assigned.
        if (user == null)
        {
            return true;
        }

        // A task counts as unassigned, and so open to everyone, when its assignee list is null or
        // empty or holds only blank ids; for example ["", " "] is unassigned.
        return task.assigneeIds == null || task.assigneeIds.Length == 0 // task is not assigned
                                        || task.assigneeIds.All(string.IsNullOrWhiteSpace)
                                        || task.assigneeIds.Contains(user.id);
    }
    #endregion

    #region Tag
    public static bool IsEqualTo(this GarlelioTag tag, GarlelioTag anotherTag)
    {
        // Same rule as for projects: a null on either side is never equal, and only id and
        // workspaceId are compared.
        if (tag == null || anotherTag == null)
        {
            return false;
        }

        return tag.id == anotherTag.id && tag.workspaceId == anotherTag.workspaceId;
    }
    #endregion

    #region Client
    public static void UpdateClientProperties(this Client client, Client updatedClient)
    {
        // A null update leaves the client unchanged; id and workspaceId are never copied.
        if (updatedClient == null)
        {
            return;
        }

        client.name = updatedClient.name;
        // A blank email is stored as null so that empty and missing emails look the same.
        client.email = string.IsNullOrWhiteSpace(updatedClient.email) ? null : updatedClient.email;
        client.note = updatedClient.note;
        client.address = updatedClient.address;
        client.currencyId = updatedClient.currencyId;
    }
    #endregion Client

    #region TimeEntry

    #region ToBackend
    /// <summary>
    /// Creates the request body for adding or updating a TimeEntry to the database
    /// </summary>
    /// <param name="user">logged in user</param>
    public static TimeEntryRequest CreateTimeEntryRequest(this TimeEntry timeEntry, User user, Workspace activeWorkspace, EntryAction? entryAction = null)
    {
        // Blank descriptions and empty time zones are sent as null instead of empty strings.
        var timeEntryRequest = new TimeEntryRequest()
        {
            id = timeEntry.id,
            description = string.IsNullOrWhiteSpace(timeEntry.description) ? null : timeEntry.description,
            EntryAction = entryAction,
            userId = user.id,
            timeZone = string.IsNullOrEmpty(timeEntry.timeInterval?.timeZone) ? null : timeEntry.timeInterval?.timeZone
        };

        // A running timer has no end, so end is left unset in the request.
        if (timeEntry.timeInterval?.end != null)
        {
            var endOffseted = DateTimeUtil.GetDateIgnoreMiliseconds(timeEntry.timeInterval.end.GetValueOrDefault());
            // The format has no fractional seconds, and the trailing Z is written as literal text
            // with no conversion, so end is expected to hold UTC.
            timeEntryRequest.end = endOffseted.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
        }

        // timeInterval is read here without a null check, so every entry passed in must have one.
        var startOffseted = DateTimeUtil.GetDateIgnoreMiliseconds(timeEntry.timeInterval.start);
        timeEntryRequest.start = startOffseted.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);

        // customFields is always a list, empty when the entry has no values.
        timeEntryRequest.customFields = new List<Customfield>();
        if (timeEntry.customFieldValues?.Count > 0)
        {
            foreach (var cf in timeEntry.customFieldValues)
            {
                var requestCustomfield = new Customfield()
                {
                    customFieldId = cf.customFieldId
                };

                // A field whose value object is null is sent with only its id, with no sourceType
                // or value.
                if (cf.value != null)
                {
                    requestCustomfield.sourceType = cf.sourceType;
                    switch (cf.type)
                    {
                        case "CHECKBOX":
                            // bool.Parse accepts "true" or "false" in any case and throws on any
                            // other text.
                            requestCustomfield.value = bool.Parse(cf.value.value);
                            break;
                        case "DROPDOWN_MULTIPLE":
                            requestCustomfield.value = new List<string>();
                            // Multiple choices are stored joined by '|', so "a|b" is sent as ["a",
                            // "b"]; a null value gives an empty list.
                            foreach (var item in cf.value.value?.Split('|') ?? Array.Empty<string>())
                            {
                                ((List<string>)requestCustomfield.value).Add(item);
                            }

                            break;
                        case "NUMBER":
                        {
                            // Parsed with the current culture; text that does not parse leaves
                            // value null.
                            var isNumber = decimal.TryParse(cf.value.value, out decimal number);
                            if (!isNumber)
                            {
                                break;
                            }

                            // The cast truncates toward zero, so "3.7" is sent as 3.
                            requestCustomfield.value = (int)number;
                            break;
                        }
                        default:
                            // Any other field type is sent as its raw string.
                            requestCustomfield.value = cf.value.value;
                            break;
                    }
                }

                timeEntryRequest.customFields.Add(requestCustomfield);
            }
        }

        // The comparison with false also covers a null project, whose conditional access yields
        // null, so no projectId is sent in that case.
        if (timeEntry.project?.IsEmptyElement() == false)
        {
            timeEntryRequest.projectId = timeEntry.project.id;
        }

        if (!string.IsNullOrEmpty(timeEntry.type))
        {
            timeEntryRequest.type = timeEntry.type;
        }

        // This must run after projectId is set, because a task is sent only together with a
        // project.
        if (timeEntry.task != null)
        {
            if (!timeEntry.task.IsTaskActiveAndAssignedToUser(user) || string.IsNullOrEmpty(timeEntryRequest.projectId))
            {
                // The task is cleared on the entry itself when it is inactive, not assigned to the
                // user, or has no project.
                timeEntry.task = null;
                
                // activeWorkspace and its settings are read only on this path. With forceTasks on,
                // the now task-less entry is flagged IsEntityArchived.
                if (activeWorkspace.workspaceSettings.forceTasks)
                {
                    timeEntry.IsEntityArchived = true;
                }
            }
            else
            {
                timeEntryRequest.taskId = timeEntry.task.id;
            }
        }

        timeEntryRequest.billable = timeEntry.billable;

        // tagIds is always a list, filled in the entry's tag order.
        timeEntryRequest.tagIds = new List<string>();
        if (timeEntry.tags?.Count > 0)
        {
            foreach (var tag in timeEntry.tags)
            {
                timeEntryRequest.tagIds.Add(tag.id);
            }
        }

        return timeEntryRequest;
    }
    #endregion ToBackend

    #region Duration
    /// <summary>
    /// Returns the entry's duration in whole seconds, never negative; a null entry or interval
    /// gives zero.
    /// </summary>
    public static TimeSpan GetDuration(this TimeEntry entry)
    {
        var entryDuration = TimeSpan.Zero;
        
        if (entry?.timeInterval == null)
        {
            return entryDuration;
        }

        // A stored XML duration string, for example "PT1H30M", is preferred; missing or unparsable
        // text falls back to end minus start.
        if (!string.IsNullOrEmpty(entry.timeInterval.duration))
        {
            try
            {
                entryDuration = XmlConvert.ToTimeSpan(entry.timeInterval.duration);
            }
            catch
            {
                entryDuration = entry.GetCalculatedDuration();
            }
        }
        else
        {
            entryDuration = entry.GetCalculatedDuration();
        }

        // Negative durations, for example when end is before start, are clamped to zero.
        if (entryDuration < TimeSpan.Zero)
        {
            return TimeSpan.Zero;
        }

        // Rebuilding from the components drops fractions of a second, so 1:02:03.9 becomes
        // 1:02:03; whole days are kept.
        return new TimeSpan(entryDuration.Days, entryDuration.Hours, entryDuration.Minutes, entryDuration.Seconds);
    }

    public static TimeSpan GetCalculatedDuration(this TimeEntry entry)
    {
        // A null entry or interval gives zero instead of throwing.
        if (entry?.timeInterval == null)
        {
            return TimeSpan.Zero;
        }

        if (entry.timeInterval.end != null)
        {
            // Both ends go through GetDateIgnoreMiliseconds before subtracting, and the result can
            // be negative; GetDuration clamps it.
            return DateTimeUtil.GetDateIgnoreMiliseconds(entry.timeInterval.end.GetValueOrDefault()) - DateTimeUtil.GetDateIgnoreMiliseconds(entry.timeInterval.start);
        }

        // While the timer runs, elapsed time is measured against UtcNow, so start is expected in
        // UTC and the result grows on every call.
        return DateTimeUtil.GetDateIgnoreMiliseconds(DateTime.UtcNow) - DateTimeUtil.GetDateIgnoreMiliseconds(entry.timeInterval.start); // timer is running
    }
    #endregion Duration

    #region Misc

    /// <summary>
    /// Builds "project: task - client" text. The task appears only when allowed, and the client
    /// only when the project has a non-blank clientId.
    /// </summary>
    public static string GetDetailsText(this TimeEntry timeEntry, User user = null, bool allowDoneTasks = false)
    {
        // The comparison with false is true both for a null project and for the empty placeholder,
        // and both return an empty string.
        if (timeEntry.project?.IsEmptyElement() != false)
        {
            return string.Empty;
        }

        var projectName = timeEntry.project.name;
        var clientName = string.IsNullOrWhiteSpace(timeEntry.project.clientId) ? string.Empty : timeEntry.project.clientName;

        var hasTask = timeEntry.HasTask();
        // allowDoneTasks shows any real task. Otherwise the task must be active and assigned,
        // where a null user skips the assignment check. For example, project "Web", task "Design"
        // and client "Acme" give "Web: Design - Acme".
        if ((allowDoneTasks && hasTask) || (hasTask && timeEntry.task!.IsTaskActiveAndAssignedToUser(user)))
        {
            if (!string.IsNullOrEmpty(clientName))
            {
                return $"{projectName}: {timeEntry.task?.name} - {clientName}";
            }
            return $"{projectName}: {timeEntry.task?.name}";
        }

        if (!string.IsNullOrEmpty(clientName))
        {
            return $"{projectName}: {clientName}";
        }

        return projectName;
    }
    public static bool HasTask(this TimeEntry timeEntry)
    {
        // A task object that is only the empty placeholder does not count as a task.
        return timeEntry.task != null && !timeEntry.task.IsEmptyElement();
    }

    public static bool IsRegular(this TimeEntry timeEntry)
    {
        // A missing type counts as regular, matching how UpsertTimeEntry fills in "REGULAR".
        return string.IsNullOrEmpty(timeEntry.type) || timeEntry.type == "REGULAR";
    }

    public static bool IsBreakEntry(this TimeEntry timeEntry)
    {
        return timeEntry.type == "BREAK";
    }
    /// <summary>
    /// Unlike in GetTimerType, the handler is used here without a null check.
    /// </summary>
    public static bool IsBreakOrPomodoroBreakEntry(this TimeEntry timeEntry, IPomodoroBreakEntriesHandler breakEntriesHandler)
    {
        return timeEntry.IsBreakEntry() || breakEntriesHandler.IsPomodoroBreakEntry(timeEntry.id);
    }
    
    public static bool IsRunning(this TimeEntry timeEntry)
    {
        // True only when an interval exists and has no end; a null interval is not running.
        return timeEntry.timeInterval is { end: null };
    }

    /// <summary>
    /// Returns false when no field is both visible and required. Otherwise it depends on the
    /// entry's values, as described on the loop.
    /// </summary>
    public static bool RequiredCustomFieldAreEmpty(this TimeEntry timeEntry, List<CustomField> customFields)
    {
        if (customFields == null || customFields.Count == 0)
        {
            return false;
        }

        // Required fields are collected by type, not by id, and only those whose status is
        // "VISIBLE" in any case.
        var requiredFieldTypes = customFields
            .Where(f => f.status.Equals("VISIBLE", StringComparison.OrdinalIgnoreCase) && f.required)
            .Select(x => x.type).ToList();

        if (requiredFieldTypes.Count == 0)
        {
            return false;
        }

        // The first entry value whose type matches a required type decides the whole result: true
        // if that value is null, false otherwise. Only when no value matches any required type
        // does the method fall through to true.
        foreach (var cftype in requiredFieldTypes)
        {
            if (timeEntry.customFieldValues != null)
            {
                foreach (var cfvalue in timeEntry.customFieldValues)
                {
                    if (cfvalue.type.Equals(cftype))
                    {
                        return cfvalue.value == null;
                    }
                }
            }
        }

        return true;
    }

    public static void SetProject(this TimeEntry timeEntry, Project project)
    {
        // Clearing the project clears the task too, and projectId becomes an empty string rather
        // than null.
        if (project == null || project.IsEmptyElement())
        {
            timeEntry.task = null;
            timeEntry.project = null;
            timeEntry.projectId = string.Empty;
            return;
        }

        timeEntry.project = project;
        timeEntry.projectId = project.id;
    }

    public static void SetActiveTags(this TimeEntry timeEntry)
    {
        // A null tag list is replaced by an empty one and returned early.
        if (timeEntry.tags == null)
        {
            timeEntry.tags = new();
            
            return;
        }
        
        // Archived tags are dropped into a new list; the old list object is not modified.
        timeEntry.tags = timeEntry.tags.Where(tag => !tag.archived).ToList();
    }

    public static void UpdateDuration(this TimeEntry entry)
    {
        // Only finished entries are updated; a running entry keeps its stored duration string.
        if (entry.timeInterval == null || entry.timeInterval.end == null)
        {
            return;
        }

        // The calculation is the same as in GetCalculatedDuration, followed by the clamping and
        // truncation used in GetDuration.
        var durationToTimeSpan = DateTimeUtil.GetDateIgnoreMiliseconds(entry.timeInterval.end.GetValueOrDefault()) - DateTimeUtil.GetDateIgnoreMiliseconds(entry.timeInterval.start);
        if (durationToTimeSpan < TimeSpan.Zero)
        {
            durationToTimeSpan = TimeSpan.Zero;
        }
        else
        {
            durationToTimeSpan = new TimeSpan(durationToTimeSpan.Days, durationToTimeSpan.Hours, durationToTimeSpan.Minutes, durationToTimeSpan.Seconds);
        }
        
        // Stored in XML duration form, for example 90 minutes as "PT1H30M", which GetDuration
        // parses back.
        entry.timeInterval.duration = XmlConvert.ToString(durationToTimeSpan);
    }

    public static void SetDuration(this TimeEntry entry, TimeSpan duration)
    {
        // A negative duration or a missing interval is ignored and leaves the entry unchanged.
        if (entry.timeInterval == null || duration < TimeSpan.Zero)
        {
            return;
        }

        // Fractions of a second are dropped, so 1:30:00.7 becomes 1:30:00 before being applied.
        var durationWithoutMiliseconds = new TimeSpan(duration.Days, duration.Hours, duration.Minutes, duration.Seconds);
        // The start is kept and the end moves, so the start, the end and the stored duration agree
        // afterwards.
        entry.timeInterval.start = DateTimeUtil.GetDateIgnoreMiliseconds(entry.timeInterval.start);
        entry.timeInterval.end = entry.timeInterval.start.Add(durationWithoutMiliseconds);
        entry.timeInterval.duration = XmlConvert.ToString(durationWithoutMiliseconds);
    }

    public static void SetDuration(this TimeEntry entry, string durationAsString, DurationFormat durationFormat)
    {
        // Without an interval there is nothing to set.
        if (entry.timeInterval == null)
        {
            return;
        }

        if (!DateTimeUtil.TryParseTime(durationAsString, TimePickerInput.DURATION, durationFormat, out var hours, out var minutes, out var seconds))
        {
            // Input that cannot be parsed sets the duration to zero, putting the end at the start,
            // instead of leaving the entry unchanged.
            entry.SetDuration(TimeSpan.Zero);
            return;
        }

        entry.SetDuration(DateTimeUtil.ConvertStringToTimeSpan(hours, minutes, seconds));
    }

    /// <summary>
    /// An entry joins a container only when description, task name, tag names, custom fields, type,
    /// billable, project name, project clientId and approval request all match. Projects are
    /// matched by name and clientId, not by id.
    /// </summary>
    public static bool ShouldBeGroupedToContainer(this TimeEntry timeEntry, TimeEntryContainer timeEntryContainer)
    {
        if (timeEntry.description == timeEntryContainer.Description)
        {
            if (timeEntry.task?.name == timeEntryContainer.Task)
            {
                // Tags are compared by name through CollectionsHelper, so differently identified
                // tags with the same names still match.
                if (CollectionsHelper.AreCollectionsEqual(timeEntryContainer.Tags, timeEntry.tags, (tag1, tag2) => tag1.name == tag2.name))
                {
                    if (CollectionsHelper.AreCollectionsEqual(timeEntryContainer.CustomFields, timeEntry.customFieldValues, (cf1, cf2) => cf1.IsEqualTo(cf2)))
                    {
                        if (timeEntry.type == timeEntryContainer.Type)
                        {
                            if (timeEntry.billable == timeEntryContainer.Billable)
                            {
                                if (timeEntry.project?.name == timeEntryContainer.Project?.name)
                                {
                                    if (timeEntry.project?.clientId == timeEntryContainer.Project?.clientId)
                                    {
                                        if (timeEntry.approvalRequestId == timeEntryContainer.ApprovalRequest)
                                        {
                                            return true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        return false;
    }

    public static TimeEntryContainer CreateTimeEntryContainer(this TimeEntry timeEntry, WorkspaceSettings workspaceSettings)
    {

        // The container is seeded with exactly the fields ShouldBeGroupedToContainer compares, so
        // the entry always matches the container built from it.
        var timeEntryContainer = new TimeEntryContainer(workspaceSettings)
        {
            Description = timeEntry.description,
            Project = timeEntry.project,
            ApprovalRequest = timeEntry.approvalRequestId,
            Billable = timeEntry.billable,
            Type = timeEntry.type
        };

        timeEntryContainer.Task = timeEntry.task?.name;
        // The container starts holding only this entry, and Span starts as this entry's
        // GetDuration.
        timeEntryContainer.Items = new(1) { timeEntry };
        timeEntryContainer.Tags = timeEntry.tags;
        timeEntryContainer.CustomFields = timeEntry.customFieldValues;
        timeEntryContainer.Span = timeEntry.GetDuration();

        return timeEntryContainer;
    }

    public static bool IsApproved(this TimeEntry timeEntry)
    {
        // Any non-blank approvalRequestId counts as approved.
        return !string.IsNullOrWhiteSpace(timeEntry.approvalRequestId);
    }

    /// <summary>
    /// Checks if the time entry is approved or is locked (if the user is not admin)
    /// </summary>
    public static bool IsReadonly(this TimeEntry timeEntry, User user)
    {
        // An approved entry is read-only for everyone; a locked one only for non-admins. user is
        // read only when the entry is not approved.
        return timeEntry.IsApproved() || (timeEntry.isLocked && !user.isAdmin);
    }

    public static TimerType GetTimerType(this TimeEntry timeEntry, bool isBreakModeEnabled, IPomodoroBreakEntriesHandler pomodoroBreakEntriesHandler)
    {
        // A missing type is regular before the pomodoro check, so only typed entries can be
        // detected as pomodoro breaks.
        if (string.IsNullOrWhiteSpace(timeEntry.type))
        {
            return TimerType.REGULAR;
        }

        // The handler is optional here; a null handler skips pomodoro detection.
        if (pomodoroBreakEntriesHandler != null && pomodoroBreakEntriesHandler.IsPomodoroBreakEntry(timeEntry.id))
        {
            return TimerType.POMODORO_BREAK;
        }
        
        // "BREAK" is a break timer only while break mode is enabled; unknown types count as
        // regular.
        return timeEntry.type switch
        {
            "REGULAR" => TimerType.REGULAR,
            "BREAK" => isBreakModeEnabled ? TimerType.BREAK : TimerType.REGULAR,
            _ => TimerType.REGULAR
        };
    }

    public static bool CanChangeBillability(this TimeEntry entry, Project selectedProject, bool billableVisible)
    {
        // A null entry cannot be changed.
        if (entry == null)
        {
            return false;
        }
    
        if (entry.IsNew())
        {
            return true; // new time entry can have just billable status changed
        }

        // An existing entry without a project may change billability only when the billable
        // control is visible.
        if ((selectedProject == null || selectedProject.IsEmptyElement()) && !billableVisible)
        {
            return false; // it's existing time entry without project, where it's not allowed to modify billable status
        }
        
        return true;
    }

    public static TimeZoneInfo GetEntryTimeZone(this TimeEntry entry, WorkspaceSettings workspaceSettings)
    {
        // The default zone from TimeZoneUtil is used unless the workspace uses the aggregated time
        // view and the entry carries its own zone name.
        if (string.IsNullOrWhiteSpace(workspaceSettings?.timeViewMode))
        {
            return TimeZoneUtil.TimeZone;
        }

        // The conditional access also covers a null interval, which falls back to the default
        // zone.
        if (!workspaceSettings.IsAggregateTimeView() || string.IsNullOrWhiteSpace(entry.timeInterval?.timeZone))
        {
            return TimeZoneUtil.TimeZone;
        }
        
        return TimeZoneUtil.GetTimeZoneInfo(entry.timeInterval.timeZone);
    }
    #endregion Misc

    #region TimeEntryBulk

    /// <summary>
    /// Calculates the earliest start, latest end and total duration of a collection of timeEntries
    /// </summary>
    public static void GetEarliestLatestAndTotal(this IEnumerable<TimeEntry> timeEntries, WorkspaceSettings settings,
        out DateTime earliestStart, out DateTime latestEnd, out TimeSpan totalTime)
    {
        // These bounds are what empty input returns: MaxValue, MinValue and zero. Callers must
        // treat them as "no entries".
        earliestStart = DateTime.MaxValue;
        latestEnd = DateTime.MinValue;
        totalTime = TimeSpan.Zero;
        
        // Any() followed by the loop enumerates the sequence twice, so a lazily built sequence is
        // evaluated twice.
        if (timeEntries == null || !timeEntries.Any())
        {
            return;
        }
        
        foreach (var timeEntry in timeEntries)
        {
            var entryTimeZone = timeEntry.GetEntryTimeZone(settings);
            // Each start is converted into that entry's own zone before comparing, so in the
            // aggregated view entries from different zones are compared by their local clock
            // times.
            var start = TimeZoneUtil.ConvertFromUtc(timeEntry.timeInterval.start, entryTimeZone);
            DateTime? end = timeEntry.timeInterval?.end.HasValue == true ? TimeZoneUtil.ConvertFromUtc(timeEntry.timeInterval.end.Value, entryTimeZone) : null;
            
            if (start < earliestStart)
            {
                earliestStart = start;
            }

            // A running entry has no end and never moves latestEnd, but its running duration is
            // still added to the total.
            if (end.HasValue && end.Value > latestEnd)
            {
                latestEnd = end.Value;
            }

            totalTime += timeEntry.GetDuration();
        }
    }
    
    public static DateTime GetEarliestStart(this IEnumerable<TimeEntry> timeEntries, WorkspaceSettings settings, out string entryWithEarliestStartId)
    {
        // The out id stays empty when the input is null or empty, and MaxValue is returned.
        entryWithEarliestStartId = string.Empty;
        
        if (timeEntries == null || !timeEntries.Any())
        {
            return DateTime.MaxValue;
        }

        var earliestStart = DateTime.MaxValue;
        foreach (var timeEntry in timeEntries)
        {
            var entryTimeZone = timeEntry.GetEntryTimeZone(settings);
            var start = TimeZoneUtil.ConvertFromUtc(timeEntry.timeInterval.start, entryTimeZone);
            
            // Strict less-than keeps the first entry on ties.
            if (start < earliestStart)
            {
                entryWithEarliestStartId = timeEntry.id;
                earliestStart = start;
            }
        }

        return earliestStart;
    }

    /// <summary>
    /// Passes straight to AddEntriesInternally, so duplicate ids are skipped there too.
    /// </summary>
    internal static void AddEntries(this TimeEntriesBulk bulk, bool forceAllDataCountIncreasing, List<TimeEntry> entries)
    {
        AddEntriesInternally(bulk, forceAllDataCountIncreasing, entries);
    }
    
    public static Dictionary<string, Period> GetProperStatusMap(this TimeEntriesBulk bulk, ApprovalPeriod approvalPeriod)
    {
        // periodStatusMap is returned whatever approvalPeriod holds, so every approval period
        // shares one map. It can be null until GetEntryDayDurationAndPeriod initializes it.
        return bulk.periodStatusMap;
    }

    public static void Merge(this TimeEntriesBulk mergeTo, TimeEntriesBulk mergeFrom, ApprovalPeriod approvalPeriod)
    {
        // Both maps come from the same periodStatusMap field of their bulk. mergeTo's map must be
        // non-null whenever mergeFrom's map is non-null.
        var mergeFromPeriodMap = mergeFrom.GetProperStatusMap(approvalPeriod);
        var mergeToPeriodMap = mergeTo.GetProperStatusMap(approvalPeriod);

        if (mergeFromPeriodMap != null)
        {
            foreach (var statusMapKeyValue in mergeFromPeriodMap)
            {
                // A period is copied only when no target period has the same start and end.
                // Dictionary.Add throws if the key is already used by a different range.
                if (!mergeToPeriodMap.Values.Any(period => period.dateRange.start == statusMapKeyValue.Value.dateRange.start && period.dateRange.end == statusMapKeyValue.Value.dateRange.end))
                {
                    mergeToPeriodMap.Add(statusMapKeyValue.Key, statusMapKeyValue.Value);
                }
            }
        }

        foreach (var dayKeyValue in mergeFrom.durationMap)
        {
            // A day key absent from the target gives null from FirstOrDefault, and only then is
            // the day copied; an existing day keeps the target's total, and the two totals are not
            // summed.
            if (string.IsNullOrEmpty(mergeTo.durationMap.Keys.FirstOrDefault(d => d == dayKeyValue.Key)))
            {
                mergeTo.durationMap.Add(dayKeyValue.Key, dayKeyValue.Value);
            }
        }

        // Source entries are appended with duplicate ids skipped, and allEntriesCount is only
        // raised to the list size, not increased by the number added.
        AddEntriesInternally(mergeTo, false, mergeFrom.timeEntriesList);
    }
    
    public static void UpdateEntryPeriodTotal(this TimeEntriesBulk bulk, TimeEntry entry, bool subtract, User user, ApprovalPeriod approvalPeriod, TimeZoneInfo timeZone)
    {
        try
        {
            // Resolves the day key and Period, creating them if missing, before adjusting them.
            // Any failure is logged and not thrown.
            bulk.GetEntryDayDurationAndPeriod(entry, approvalPeriod, user, timeZone, out var period, out var dayDuration);
            bulk.InternalUpdateEntryPeriodTotal(entry, subtract, period, dayDuration);
        }
        catch (Exception ex)
        {
            GarlelioLogger.AddError(ex);
        }
    }

    /// <summary>
    /// Inserts or replaces an entry by id and keeps the day and period totals consistent: the old
    /// entry's time is subtracted and the new entry's time is added. Errors, including the argument
    /// checks below, are caught and logged.
    /// </summary>
    internal static void UpsertTimeEntry
        (this TimeEntriesBulk bulk,
        TimeEntry timeEntry, ApprovalPeriod approvalPeriod, User user, TimeZoneInfo timeZone)
    {
        try
        {
            if (timeEntry == null)
            {
                // This exception and the next are caught by the catch below, so callers see only a
                // logged error.
                throw new Exception("UpsertTimeEntry failed - timeEntry parameter is null.");
            }

            if (timeEntry.timeInterval == null)
            {
                throw new Exception("UpsertTimeEntry failed - timeEntry.timeInterval is null.");
            }

            // These normalizations change the caller's object before it is copied.
            if (string.IsNullOrWhiteSpace(timeEntry.description))
            {
                timeEntry.description = null;
            }

            if (string.IsNullOrWhiteSpace(timeEntry.type))
            {
                timeEntry.type = "REGULAR";
            }

            // The bulk stores a new TimeEntry built from the argument, not the argument itself.
            var entryToUpsert = new TimeEntry(timeEntry);

            // The new entry's day and period are resolved before the list changes, and may differ
            // from the old entry's.
            bulk.GetEntryDayDurationAndPeriod(entryToUpsert, approvalPeriod, user, timeZone, out var usedPeriod, out var usedDayDuration);
            // Entries are matched by id; an entry with a null id never matches and is added as
            // new.
            var indexOfEntry = bulk.timeEntriesList.FindIndex(e => e.id != null && e.id.Equals(entryToUpsert.id));
            if (indexOfEntry < 0)
            {
                // A new entry raises allEntriesCount through the force flag.
                AddEntriesInternally(bulk, true, [entryToUpsert]);
            }
            else
            {
                // Only an old entry that had been counted (not deleted, not running, no missing
                // required fields) is subtracted from its own day and period.
                if (bulk.timeEntriesList[indexOfEntry].SaveOperation != SaveOperation.DELETE &&
                    !bulk.timeEntriesList[indexOfEntry].IsRunning() && !bulk.timeEntriesList[indexOfEntry].HasMissingRequiredFields)
                {
                    bulk.GetEntryDayDurationAndPeriod(bulk.timeEntriesList[indexOfEntry], approvalPeriod, user, timeZone, out var oldPeriod, out var oldDayDuration);
                    bulk.InternalUpdateEntryPeriodTotal(bulk.timeEntriesList[indexOfEntry], true, oldPeriod, oldDayDuration);
                }

                // The stored entry is replaced in place, keeping its index until the sort below.
                bulk.timeEntriesList[indexOfEntry] = entryToUpsert;
            }

            // Deleted and running entries and entries with missing required fields are never added
            // to totals, which matches the subtract condition above. The old entry's totals are
            // subtracted from the day and period of the old entry's own start.
            if (entryToUpsert.SaveOperation != SaveOperation.DELETE &&
                !entryToUpsert.IsRunning() && !entryToUpsert.HasMissingRequiredFields)
            {
                bulk.InternalUpdateEntryPeriodTotal(entryToUpsert, false, usedPeriod, usedDayDuration);
            }

            // The list is re-sorted after every upsert, so indexes are not stable across calls.
            bulk.SortTimeEntriesByStartTime();

        }
        catch (Exception ex)
        {
            GarlelioLogger.AddError(ex);
        }
    }
    
    /// <summary>
    /// Entries already in the list, by id, are skipped. Because the list grows during the loop,
    /// repeats within the same batch are skipped too.
    /// </summary>
    internal static void AddEntriesInternally(TimeEntriesBulk bulk, bool forceAllDataCountIncreasing, IEnumerable<TimeEntry> entries)
    {
        // A null list is not created here, so entries are dropped until
        // GetEntryDayDurationAndPeriod or a loader has created it.
        if (entries == null || bulk.timeEntriesList == null)
        {
            return;
        }
        
        // Counts only the entries really added, not the skipped duplicates.
        int achtualNumberOfEntriesToAdd = 0;
        foreach (var entry in entries)
        {
            if (bulk.timeEntriesList.Any(x => x.id == entry.id))
            {
                continue;
            }
            
            bulk.timeEntriesList.Add(entry);
            achtualNumberOfEntriesToAdd++;
        }
        
        if (forceAllDataCountIncreasing)
        {
            // Example: We have sent a total number of entries with allEntriesCount. Then a new entry is ADDED and another is DUPLICATED on the dashboard screen (2 operations).
            // That means that the number of all entries is increased with 2. As a result there may be a moment of time when user presses a button for
            // downloading of more entries with the old value of allEntriesCount. That's why we make sure to update
            // allEntriesCount accordingly so we always get updated total count.
            bulk.allEntriesCount = bulk.timeEntriesList.Count > bulk.allEntriesCount ? bulk.timeEntriesList.Count : bulk.allEntriesCount + achtualNumberOfEntriesToAdd;
        }
        else
        {
            // For example, with allEntriesCount 50 and a list of 20, adding 2 entries with force
            // gives 52; without force it stays 50. A list that grows to 60 sets the count to 60 in
            // either mode.
            if (bulk.timeEntriesList.Count > bulk.allEntriesCount)
            {
                bulk.allEntriesCount = bulk.timeEntriesList.Count;
            }
        }
    }
    
    /// <summary>
    /// Gets the Duration and Period of the given TimeEntry's date.
    /// If those already exist in the Bulk, their values are returned.
    /// Otherwise - keys are added and empty values are returned.
    /// </summary>
    internal static void GetEntryDayDurationAndPeriod(this TimeEntriesBulk bulk,
        TimeEntry timeEntry,
        ApprovalPeriod approvalPeriod,
        User user,
        TimeZoneInfo timeZone,
        out Period period,
        out string dayDuration)
    {
        // An entry without an interval gets an empty day key and a null period.
        // InternalUpdateEntryPeriodTotal returns early for such entries.
        dayDuration = string.Empty;
        period = null!;

        if (timeEntry.timeInterval == null)
        {
            return;
        }

        // The maps are created here so that InternalUpdateEntryPeriodTotal can index durationMap
        // with the returned key.
        bulk.timeEntriesList ??= new();
        bulk.durationMap ??= new();
        bulk.weekStatusMap ??= new();
        bulk.periodStatusMap ??= new();

        var periodMap = bulk.GetProperStatusMap(approvalPeriod);
        var convertedTime = TimeZoneUtil.ConvertFromUtc(timeEntry.timeInterval.start, timeZone);
        // The day key is the local date in the given zone. For example, an entry starting at 23:30
        // UTC falls on the next day's key in a zone ahead of UTC.
        var dateString = $"{convertedTime.Year}-{convertedTime.Month:D2}-{convertedTime.Day:D2}";
        var foundDay = false;
        // This linear search gives the same result as a key lookup; the out value is the matching
        // key itself.
        foreach (var day in bulk.durationMap.Keys)
        {
            if (day == dateString)
            {
                foundDay = true;
                dayDuration = day;
                break;
            }
        }
        if (!foundDay)
        {
            // A new day starts with an empty total, which InternalUpdateEntryPeriodTotal reads as
            // "no time yet".
            bulk.durationMap.Add(dateString, string.Empty);
            dayDuration = dateString;
        }

        // The period boundaries depend on the approval period kind and on the user; periodEnd is
        // used below only after going back one day.
        DateTimeUtil.GetPeriodStartAndEndDate(convertedTime, approvalPeriod, user, out var periodStart, out var periodEnd);

        // Periods are keyed by their start date, so every entry in the same period resolves to the
        // same Period object.
        var dateKeyForPeriodMap = periodStart.ToString("yyyy-MM-dd");
        var foundPeriod = false;
        foreach (var p in periodMap)
        {
            if (dateKeyForPeriodMap == p.Key)
            {
                foundPeriod = true;
                period = p.Value;
                break;
            }
        }
        if (!foundPeriod)
        {
            // The stored range ends one day before periodEnd. Merge compares periods by these
            // stored start and end values. A new period has no total yet.
            periodMap.Add(dateKeyForPeriodMap, period = new Period()
            {
                dateRange = new DateRange()
                {
                    start = periodStart,
                    end = periodEnd.AddDays(-1)
                }
            });
        }
    }

    /// <summary>
    /// Adds or subtracts the entry's GetDuration on both the period total and the day total. A null
    /// period skips the period part. Failures are logged.
    /// </summary>
    private static void InternalUpdateEntryPeriodTotal(this TimeEntriesBulk bulk, TimeEntry entry, bool subtract, Period period, string dayDuration)
    {
        try
        {
            if (entry.timeInterval == null)
            {
                return;
            }

            var duration = entry.GetDuration();
            if (period is not null)
            {
                // An existing total is parsed, adjusted and written back; for example "PT1H" plus
                // 30 minutes gives "PT1H30M".
                if (!string.IsNullOrEmpty(period.total))
                {
                    var total = XmlConvert.ToTimeSpan(period.total);
                    if (subtract)
                    {
                        total = total.Subtract(duration);
                    }
                    else
                    {
                        total = total.Add(duration);
                    }

                    // Rebuilding from whole hours, minutes and seconds drops fractions of a
                    // second.
                    TimeSpan ts = new TimeSpan((int)total.TotalHours, total.Minutes, total.Seconds);
                    period.total = XmlConvert.ToString(ts);
                }
                else if (!subtract)
                {
                    period.total = XmlConvert.ToString(duration);
                }
            }

            if (bulk.durationMap is null)
            {
                return;
            }

            // The indexer throws if dayDuration is not a key, which the catch below logs.
            // dayDuration must therefore come from GetEntryDayDurationAndPeriod.
            if (!string.IsNullOrEmpty(bulk.durationMap[dayDuration]))
            {
                var day = XmlConvert.ToTimeSpan(bulk.durationMap[dayDuration]);
                if (subtract)
                {
                    day = day.Subtract(duration);
                }
                else
                {
                    day = day.Add(duration);
                }

                TimeSpan ts = new TimeSpan((int)day.TotalHours, day.Minutes, day.Seconds);
                bulk.durationMap[dayDuration] = XmlConvert.ToString(ts);
            }
            else if (!subtract)
            {
                // The first time added to a day becomes its total.
                bulk.durationMap[dayDuration] = XmlConvert.ToString(duration);
            }
        }
        catch (Exception ex)
        {
            GarlelioLogger.AddError(ex);
        }
    }
    
    public static void SetBillableIfPermissionDenied(this TimeEntry timeEntry, User user, Workspace workspace)
    {
        // Nothing changes when the user may edit billability or when user or workspace is missing.
        if (user == null || workspace == null || user.HasPermissionToModifyBillable(workspace))
        {
            return;
        }
        
        if (timeEntry != null && !user.HasPermissionToModifyBillable(workspace))
        {
            // Without permission, billability is taken from context: no project means not
            // billable.
            if (timeEntry.project == null)
            {
                timeEntry.billable = false; // no project?
            }
            else if (timeEntry.task == null || !timeEntry.task.IsTaskActiveAndAssignedToUser(user))
            {
                // A missing task, or one the user cannot use, takes the project's billable flag.
                timeEntry.billable = timeEntry.project.billable; // no task or not active or not assigned?
            }
            else
            {
                // A usable task's own billable flag takes precedence over the project's.
                timeEntry.billable = timeEntry.task.billable; // has task
            }
        }
    }
    
    /// <summary>
    /// Sorts the time entries in descending start time order (DateTime.MinValue is before any other valid DateTime value)
    /// </summary>
    public static void SortTimeEntriesByStartTime(this TimeEntriesBulk timeEntriesBulk)
    {
        if (timeEntriesBulk?.timeEntriesList is { Count: > 0 })
        {
            // ToList creates a new list object, so references to the old list no longer follow the
            // bulk. Every entry must have a timeInterval. OrderByDescending is stable, so entries
            // with equal starts keep their order.
            timeEntriesBulk.timeEntriesList = timeEntriesBulk.timeEntriesList.OrderByDescending(x => x.timeInterval.start).ToList();
        }
    }
    
    public static bool AnyEntryContainsProject(this TimeEntriesBulk timeEntriesBulk, string projectId)
    {
        if (timeEntriesBulk?.timeEntriesList is { Count: > 0 } && !string.IsNullOrWhiteSpace(projectId))
        {
            // Entries pending deletion are ignored; either the flat projectId or the nested
            // project's id may match.
            return timeEntriesBulk.timeEntriesList.Any(x =>
                x.SaveOperation != SaveOperation.DELETE && (x.projectId == projectId || x.project?.id == projectId));
        }

        return false;
    }

    public static bool HasUnsavedTimeEntries(this TimeEntriesBulk timeEntriesBulk)
    {
        // Null entries are skipped; any entry with a pending save operation counts.
        return timeEntriesBulk?.timeEntriesList?.Any(x => x is { }  && x.IsUnsaved()) == true;
    }
    
    public static DurationFormat ConvertToTrimmedFormat(this DurationFormat durationFormat)
    {
        // Untrimmed formats map to their trimmed variants; any other value, including the trimmed
        // ones, is returned unchanged.
        return durationFormat switch
        {
            DurationFormat.FULL => DurationFormat.FULL_TRIMMED,
            DurationFormat.COMPACT => DurationFormat.COMPACT_TRIMMED,
            DurationFormat.DECIMAL => DurationFormat.DECIMAL_TRIMMED,
            _ => durationFormat
        };
    }

    public static DurationFormat GetDurationFormat(this WorkspaceSettings workspaceSettings)
    {
        // Decimal format takes precedence over the track-down-to-second setting.
        if (workspaceSettings.decimalFormat)
        {
            return DurationFormat.DECIMAL;
        }

        return workspaceSettings.trackTimeDownToSecond ? DurationFormat.FULL : DurationFormat.COMPACT;
    }

    public static bool IsAggregateTimeView(this WorkspaceSettings workspaceSettings)
    {
        // Exact, case-sensitive comparison; null settings are not aggregated.
        return workspaceSettings?.timeViewMode == "AGGREGATED_TIME_VIEW";
    }
    #endregion TimeEntryBulk

    #endregion TimeEntry

    #region Settings

    public static double GetValidHeight(this GeneralSettings settings)
    {
        // A non-positive height gets the default of 700. Any other height is raised to at least
        // 500, so 300 becomes 500 and 800 stays 800.
        if (settings.AppHeight <= 0)
        {
            return 700d;
        }

        return settings.AppHeight > 500d ? settings.AppHeight : 500d;
    }

    public static double GetValidWidth(this GeneralSettings settings)
    {
        // Width has no separate default: anything below 400, including 0, becomes 400.
        return settings.AppWidth < 400d ? 400d : settings.AppWidth;
    }

    #endregion

    #region Alerts & Reminders

    public static void SetDefaultReminderDays(this TimeTrackingSettings timeTrackingSettings, string[] workingDays)
    {
        // A null list leaves the flags unchanged. Otherwise every day not named in the list is
        // turned off.
        if (workingDays == null)
        {
            return;
        }

        // Day names are matched in any case, so "Monday" and "MONDAY" both count.
        timeTrackingSettings.RemindMeOnMonday = workingDays.Any(x => x.Equals("monday", StringComparison.OrdinalIgnoreCase));
        timeTrackingSettings.RemindMeOnTuesday = workingDays.Any(x => x.Equals("tuesday", StringComparison.OrdinalIgnoreCase));
        timeTrackingSettings.RemindMeOnWednesday = workingDays.Any(x => x.Equals("wednesday", StringComparison.OrdinalIgnoreCase));
        timeTrackingSettings.RemindMeOnThursday = workingDays.Any(x => x.Equals("thursday", StringComparison.OrdinalIgnoreCase));
        timeTrackingSettings.RemindMeOnFriday = workingDays.Any(x => x.Equals("friday", StringComparison.OrdinalIgnoreCase));
        timeTrackingSettings.RemindMeOnSaturday = workingDays.Any(x => x.Equals("saturday", StringComparison.OrdinalIgnoreCase));
        timeTrackingSettings.RemindMeOnSunday = workingDays.Any(x => x.Equals("sunday", StringComparison.OrdinalIgnoreCase));
    }

    public static ScheduleData GetReminderScheduleData(this TimeTrackingSettings garlelioSettings)
    {
        // Copies the reminder switch, start and stop times, and weekday flags into the shared
        // ScheduleData shape.
        ScheduleData result = new ScheduleData()
        {
            ScheduleActive = garlelioSettings.IsReminderOn,
            StartSchedule = garlelioSettings.StartRemindingMeAt,
            StopSchedule = garlelioSettings.StopRemindingMeAt,
            ScheduleOnMonday = garlelioSettings.RemindMeOnMonday,
            ScheduleOnTuesday = garlelioSettings.RemindMeOnTuesday,
            ScheduleOnWednesday = garlelioSettings.RemindMeOnWednesday,
            ScheduleOnThursday = garlelioSettings.RemindMeOnThursday,
            ScheduleOnFriday = garlelioSettings.RemindMeOnFriday,
            ScheduleOnSaturday = garlelioSettings.RemindMeOnSaturday,
            ScheduleOnSunday = garlelioSettings.RemindMeOnSunday
        };

        return result;
    }

    public static ScheduleData GetAutoLoggingScheduleData(this AutoTrackerSettings autoTrackerSettings)
    {
        // Same mapping as for reminders, using the auto tracker's logging-hours switch and
        // tracking days.
        ScheduleData result = new ScheduleData()
        {
            ScheduleActive = autoTrackerSettings.SpecificLoggingHoursAreSet,
            StartSchedule = autoTrackerSettings.StartAutotrackerAt,
            StopSchedule = autoTrackerSettings.StopAutotrackerAt,
            ScheduleOnMonday = autoTrackerSettings.TrackOnMonday,
            ScheduleOnTuesday = autoTrackerSettings.TrackOnTuesday,
            ScheduleOnWednesday = autoTrackerSettings.TrackOnWednesday,
            ScheduleOnThursday = autoTrackerSettings.TrackOnThursday,
            ScheduleOnFriday = autoTrackerSettings.TrackOnFriday,
            ScheduleOnSaturday = autoTrackerSettings.TrackOnSaturday,
            ScheduleOnSunday = autoTrackerSettings.TrackOnSunday
        };

        return result;
    }
    
    public static void SetDefaultAutoLoggingDays(this AutoTrackerSettings autoTrackerSettings, string[] workingDays)
    {
        if (workingDays == null)
        {
            return;
        }

        // Same rule as SetDefaultReminderDays: any day not listed is turned off.
        autoTrackerSettings.TrackOnMonday = workingDays.Any(x => x.Equals("monday", StringComparison.OrdinalIgnoreCase));
        autoTrackerSettings.TrackOnTuesday = workingDays.Any(x => x.Equals("tuesday", StringComparison.OrdinalIgnoreCase));
        autoTrackerSettings.TrackOnWednesday = workingDays.Any(x => x.Equals("wednesday", StringComparison.OrdinalIgnoreCase));
        autoTrackerSettings.TrackOnThursday = workingDays.Any(x => x.Equals("thursday", StringComparison.OrdinalIgnoreCase));
        autoTrackerSettings.TrackOnFriday = workingDays.Any(x => x.Equals("friday", StringComparison.OrdinalIgnoreCase));
        autoTrackerSettings.TrackOnSaturday = workingDays.Any(x => x.Equals("saturday", StringComparison.OrdinalIgnoreCase));
        autoTrackerSettings.TrackOnSunday = workingDays.Any(x => x.Equals("sunday", StringComparison.OrdinalIgnoreCase));
    }

    #endregion

    #region Auth & Workspace
    #region Auth
    public static bool IsAccountSuspendedMessage(this ServerMessage serverMessage)
    {
        // Detected by a fixed phrase in the server message, matched in any case.
        return !string.IsNullOrWhiteSpace(serverMessage.message) && serverMessage.message.Contains("your account has been disabled", StringComparison.OrdinalIgnoreCase);
    }
    
    public static bool IsWorkspaceSuspendedMessage(this ServerMessage serverMessage, out WorkspaceSuspendedData data)
    {
        data = null;
        // data stays null unless a suspended workspace can be read from the message.
        var isSuspended = !string.IsNullOrWhiteSpace(serverMessage.message)  && serverMessage.message.Contains("workspace has been suspended", StringComparison.OrdinalIgnoreCase);

        if (isSuspended)
        {
            var prefix = "since your ";
            var postfix = " workspace";
            // The workspace is the text between "since your " and the next " workspace". For
            // example "... since your Acme workspace has been suspended" yields "Acme". The
            // message must follow that shape.
            int start = serverMessage.message.IndexOf(prefix) + prefix.Length;
            int end = serverMessage.message.IndexOf(postfix);
            var suspendedWorkspaceString = serverMessage.message.Substring(start, end - start).Trim();
            
            if (!string.IsNullOrEmpty(suspendedWorkspaceString))
            {
                // StringUtil.IsId decides whether the extracted text is reported as a workspace id
                // or as a workspace name.
                data = StringUtil.IsId(suspendedWorkspaceString) ? new WorkspaceSuspendedData(suspendedWorkspaceString, WorkspaceSuspendedField.WORKSPACE_ID) : new WorkspaceSuspendedData(suspendedWorkspaceString, WorkspaceSuspendedField.WORKSPACE_NAME);
            }
        }

        return isSuspended;
    }

    public static bool IsOnProPlan(this Workspace workspace)
    {
        // Any subscription type containing PRO, ENTERPRISE, BUNDLE or TRIAL counts, as plain
        // substring matches.
        return !string.IsNullOrWhiteSpace(workspace.featureSubscriptionType) && (workspace.featureSubscriptionType.Contains("PRO") ||
               workspace.featureSubscriptionType.Contains("ENTERPRISE") ||
               workspace.featureSubscriptionType.Contains("BUNDLE") ||
               workspace.featureSubscriptionType.Contains("TRIAL"));
    }

    public static SubscriptionType GetSubscriptionType(this Workspace workspace)
    {
        if (string.IsNullOrWhiteSpace(workspace.featureSubscriptionType))
        {
            return SubscriptionType.Free;
        }

        // FREE_2026 is checked first, so it wins even if the type also contains a paid marker.
        if(workspace.featureSubscriptionType.Contains("FREE_2026"))
        {
            return SubscriptionType.Free_2026;
        }
        if (workspace.IsOnProPlan())
        {
            return SubscriptionType.Pro;
        }
        return SubscriptionType.Free;
    }
    #endregion Auth

    #region Workspace

    public static bool IsAnyFieldRequired(this Workspace workspace)
    {
        if (workspace.workspaceSettings == null)
        {
            return false;
        }

        // True when any of the four force flags requires a field.
        return workspace.workspaceSettings.forceDescription
        ||
        workspace.workspaceSettings.forceProjects
        ||
        workspace.workspaceSettings.forceTags
        ||
        workspace.workspaceSettings.forceTasks;
    }

    public static bool IsAggregateTimeView(this Workspace workspace)
    {
        return workspace?.workspaceSettings?.IsAggregateTimeView() == true;
    }

    public static bool IsTimeOffActive(this Workspace workspace)
    {
        // A missing timeOff object counts as inactive.
        return workspace?.workspaceSettings?.timeOff is { active: true };
    }

    public static string GetSubdomainName(this WorkspaceDetail workspaceDetail, BootData boot)
    {
        // isOnSubdomain is read before the conditional access below, so workspaceDetail must be
        // non-null.
        if (!workspaceDetail.isOnSubdomain)
        {
            return string.Empty;
        }

        return UrlUtil.ExtractSubdomainFromUrl(workspaceDetail?.workspaceUrl, boot);
    }

    public static DomainInfo CreateDomainInfo(this WorkspaceDetail workspaceDetail, BootData boot)
    {
        // SubdomainName is empty for workspaces not on a subdomain.
        return new DomainInfo()
        {
            BaseUrl = workspaceDetail.workspaceUrl,
            SubdomainName = workspaceDetail.GetSubdomainName(boot),
            ActiveWorkspaceId = workspaceDetail.workspaceId
        };
    }
    #endregion Workspace
    #endregion Auth & Workspace

    #region Auto Tracker

    public static TimeEntry CreateTimeEntry(this TrackingItem trackingItem)
    {
        // Only the description and interval are filled in. The duration string is left unset, so
        // GetDuration computes it from end minus start.
        TimeEntry entry = new TimeEntry
        {
            description = trackingItem.Name,
            timeInterval = trackingItem.Start is null ? null : new TimeInterval
            {
                start = trackingItem.Start.Value,
                end = trackingItem.Start.Value + trackingItem.TotalTime,
            }
        };

        return entry;
    }

    public static bool IsBrowserItem(this TrackingItem trackingItem)
    {
        return trackingItem.Browser != BrowserType.NONE;
    }

    public static bool IsUrlEmpty(this TrackingItem trackingItem)
    {
        return string.IsNullOrWhiteSpace(trackingItem.Url);
    }

    /// <summary>
    /// Items are grouped by Name unless GroupByAppAndDescription is true; null settings also group
    /// by Name.
    /// </summary>
    public static string GetGroupingKey(this TrackingItem trackingItem, AutoTrackerSettings settings)
    {
        if (settings?.GroupByAppAndDescription != true)
        {
            return trackingItem.Name;
        }
        else
        {
            return trackingItem.NameAndDescription;
        }
    }

    public static void SetEmptyIconIfNull(this TrackingItem trackingItem)
    {
        if (trackingItem == null || trackingItem?.Icon != null)
        {
            return;
        }
        // Consumers receive an empty array instead of a null icon.
        trackingItem.Icon = [];
    }

    //Gets the grouping key of a grouped item. It can be the app name or the name and description of the log
    public static string GetGroupingKey(this GroupedTrackingItem groupedTrackingItem, AutoTrackerSettings settings)
    {
        // Grouped items use App where single items use Name.
        if (settings?.GroupByAppAndDescription != true)
        {
            return groupedTrackingItem.App;
        }
        else
        {
            return groupedTrackingItem.NameAndDescription;
        }
    }

    #endregion

    #region CustomFieldRequest

    public static bool IsEqualTo(this CustomFieldRequest cf1, CustomFieldRequest cf2)
    {
        // cf1 must be non-null; only a null cf2 is handled.
        if (cf2 == null)
        {
            return false;
        }

        // Name, type, id and value must all match; values are compared through
        // CustomFieldValue.AreTheSame.
        if (cf1.name != cf2.name
            || cf1.type != cf2.type
            || cf1.customFieldId != cf2.customFieldId
            || !CustomFieldValue.AreTheSame(cf1.value, cf2.value))
        {
            return false;
        }

        return true;
    }

    #endregion CustomFieldRequest

    #region EntityCreationPermissions
    public static void GetCanCreateEntityForUser(this EntityCreationPermissions creationPermissions, User currentUser, out bool canCreateProjects, out bool canCreateTasks, out bool canCreateTags)
    {
        // Everything starts denied, so an unknown or null setting string grants nothing.
        canCreateProjects = false;
        canCreateTasks = false;
        canCreateTags = false;

        // Setting strings are matched exactly. Project managers qualify only under
        // ADMINS_AND_PROJECT_MANAGERS, using the flag set by SetIsProjectManager.
        switch (creationPermissions.whoCanCreateProjectsAndClients)
        {
            case "EVERYONE":
                canCreateProjects = true;
                break;
            case "ADMINS":
                canCreateProjects = currentUser.isAdmin;
                break;
            case "ADMINS_AND_PROJECT_MANAGERS":
                canCreateProjects = currentUser.isAdmin || currentUser.isProjectManager;
                break;
        }

        switch (creationPermissions.whoCanCreateTasks)
        {
            case "EVERYONE":
                canCreateTasks = true;
                break;
            case "ADMINS":
                canCreateTasks = currentUser.isAdmin;
                break;
            case "ADMINS_AND_PROJECT_MANAGERS":
                canCreateTasks = currentUser.isAdmin || currentUser.isProjectManager;
                break;
        }

        // Tags have no project-manager option, so any other value, including
        // ADMINS_AND_PROJECT_MANAGERS, denies.
        switch (creationPermissions.whoCanCreateTags)
        {
            case "EVERYONE":
                canCreateTags = true;
                break;
            case "ADMINS":
                canCreateTags = currentUser.isAdmin;
                break;
        }
    }
    #endregion EntityCreationPermissions

    #region TimeEntrySearchResult

    public static string GetDescriptionComboBoxText(this TimeEntrySearchResult searchResult)
    {
        // The bullet separates the description from the project. The task and client parts follow
        // as the search result's combo-box properties format them.
        return $"{searchResult.description}{"●"}{searchResult.projectName}{searchResult.TaskNameForComboBox}{searchResult.ClientNameForComboBox}";
    }

    public static bool IsEqualTo(this TimeEntrySearchResult searchResult, TimeEntrySearchResult? searchResult1)
    {
        if (searchResult1 == null)
        {
            return false;
        }

        // Matched on description, project, task and client ids, and the billable flag; display
        // names are not compared.
        return searchResult.description == searchResult1.description &&
               searchResult.projectId == searchResult1.projectId &&
               searchResult.taskId == searchResult1.taskId &&
               searchResult.clientId == searchResult1.clientId &&
               searchResult.billableBasedOnCurrentTaskAndProject == searchResult1.billableBasedOnCurrentTaskAndProject;
    }

    #endregion

    #region 2FA

    public static string GetVerificationCode(this EmailMessage emailMessage)
    {
        // Fails fast when neither field has text to search.
        if (string.IsNullOrWhiteSpace(emailMessage?.Subject) && string.IsNullOrWhiteSpace(emailMessage?.Snippet))
        {
            throw new ArgumentNullException("Snippet and Subject cannot be null");
        }

        // The subject form is tried first: the text before the fixed phrase, trimmed, is accepted
        // only when it is exactly 6 characters, for example "123456".
        if (!string.IsNullOrWhiteSpace(emailMessage.Subject) && emailMessage.Subject.Contains("is your Garlelio verification code"))
        {
            var firstPart = emailMessage.Subject.Split("is your Garlelio verification code")[0]?.Trim();

            if (!string.IsNullOrWhiteSpace(firstPart) && firstPart.Length == 6)
            {
                return firstPart;
            }
        }

        if (!string.IsNullOrWhiteSpace(emailMessage.Snippet))
        {
            if (emailMessage.Snippet?.Contains("verification code:") == true)
            {
                // The snippet form takes the first 6 characters after "verification code:". The
                // range throws when fewer than 6 characters follow.
                return emailMessage.Snippet.Split("verification code:")[1].Trim()[..6];
            }
        }

        // Reached when neither form yields a code.
        throw new ArgumentException("Couldn't parse verification code from the email message");
    }

    #endregion

    #region Roles
    /// <summary>
    /// Returns the first role whose name matches exactly, or false with role null.
    /// </summary>
    public static bool HasRole(this RolesResult rolesResult, string roleName, out Role role)
    {
        role = null;
        if (rolesResult.userRoles is { Count: > 0 })
        {
            for (int i = 0; i < rolesResult.userRoles.Count; i++)
            {
                if (rolesResult.userRoles[i].role == roleName)
                {
                    role = rolesResult.userRoles[i];
                    return true;
                }
            }
        }

        return false;
    }

    public static bool HasEntityInRoleEntities(this Role role, string roleEntityId)
    {
        // True when any entity in the role has the given id; a null or empty list gives false.
        return role.entities is { Count: > 0 } && role.entities.Any(x => x.id == roleEntityId);
    }
    #endregion Roles

    #region UserMembership
    public static WorkspaceDetail GetFirstAvailableWorkspaceDetail(this UserMembership membership)
    {
        // Null membership, a null array or an empty array gives null.
        if (membership?.workspaceDetails is null or { Length: 0 })
        {
            return null;
        }

        var result = null as WorkspaceDetail;

        for (int i = 0; i < membership.workspaceDetails.Length; i++)
        {
            var detail = membership.workspaceDetails[i].workspaceDetail;

            if (detail is null)
            {
                continue;
            }

            // The first detail that does not require SSO and is in region GLOBAL, in any case, is
            // returned at once.
            if (!detail.requireSSO
                && !string.IsNullOrWhiteSpace(detail.region)
                && detail.region.Equals("GLOBAL", StringComparison.OrdinalIgnoreCase))
            {
                return detail;
            }

            // Otherwise the first non-null detail is kept as the fallback.
            if (result is null)
            {
                result = detail;
            }
        }

        return result;
    }

    #endregion
}
