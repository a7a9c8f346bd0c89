/*
 * Stores one snapshot of the user's state in relational tables and rebuilds it again: the user and
 * settings, workspaces, projects with tasks, clients, tags, time entries with tags and custom
 * field values, custom fields, roles, permissions and currencies. Add, Update and Remove run
 * inside the unit of work's transaction, and Update wipes every snapshot table before writing
 * again. CreateContainerDbModel flattens the domain graph into one list per table, and
 * GetCurrentContainer loads each table untracked and joins the rows back together in memory by id.
 * Time entries that failed to sync are kept apart in NotSyncTimeEntries, through short-lived
 * contexts from the factory rather than the unit of work.
 */
using Garlelio.Infrastructure.Extensions;
using Garlelio.Infrastructure.Models;
using Garlelio.Infrastructure.Repositories.Base;
using Garlelio.Shared.Model;
using Garlelio.Shared.Model.Base;
using Garlelio.Shared.Repositories.Base;
using Garlelio.Shared.Repositories.EFRepositories;
using Microsoft.EntityFrameworkCore;
using EFCore.BulkExtensions;

using Garlelio.Shared.Extensions;
using System.Collections.Generic;
using System.Linq;

namespace Garlelio.Infrastructure.Repositories;

public class GarlelioContainerRepositoryEF : IGarlelioContainerRepositoryEF
{
    /// <summary>
    /// Runs the snapshot operations inside a transaction callback. The error-entry methods do not
    /// go through it.
    /// </summary>
    private IUnitOfWork _unitOfWork;
    /// <summary>
    /// Each error-entry method creates its own context from this factory and disposes it with
    /// using, so those calls never share state with the unit of work's context.
    /// </summary>
    protected readonly IDbContextFactory<AppDbContext> _dbContextFactory;

    public GarlelioContainerRepositoryEF(IDbContextFactory<AppDbContext> context, IUnitOfWork unitOfWork)
    {
        _unitOfWork = unitOfWork;
        _dbContextFactory = context;
    }

    /// <summary>
    /// Writes the snapshot without clearing first. The bulk upserts match rows by key, so existing
    /// rows with the same ids are updated rather than duplicated.
    /// </summary>
    public void Add(GarlelioContainer container)
    {
        _unitOfWork.ExecuteInTransaction(dbContext =>
        {
            // A context of another type makes the callback return at once, and nothing is written.
            if (dbContext is not AppDbContext appDbContext)
            {
                return;
            }

            AddContainer(appDbContext, container);
        });
    }

    /// <summary>
    /// Replaces rather than merges: rows absent from the new snapshot disappear. The clear and the
    /// re-insert run in the same transaction callback.
    /// </summary>
    public void Update(GarlelioContainer container)
    {
        _unitOfWork.ExecuteInTransaction(dbContext =>
        {
            if (dbContext is not AppDbContext appDbContext)
            {
                return;
            }

            RemoveContainer(appDbContext);
            AddContainer(appDbContext, container);
        });
    }

    /// <summary>
    /// Starts from the empty template, so callers get non-null collections when no container row is
    /// stored or the context is not an AppDbContext.
    /// </summary>
    public GarlelioContainer GetCurrentContainer()
    {
        var container = GetEmptyData();
        _unitOfWork.ExecuteInTransaction(context =>
        {
            if (context is not AppDbContext appDbContext || !appDbContext.Containers.Any())
            {
                return;
            }

            // Only the first container row is read; its counters and maps become the
            // TimeEntriesBulk fields below.
            var containerDb = appDbContext.Containers
                .AsNoTracking()
                .FirstOrDefault();

            // Every table is loaded whole and untracked, and the object graph is built by matching
            // ids in memory rather than through EF navigation loading.
            var timeEntryTagsDbList = appDbContext.TimeEntryTags
                .AsNoTracking()
                .ToList();

            var projectsDbList = appDbContext.Projects
                .AsNoTracking()
                .ToList();

            var tasksList = appDbContext.Tasks
                .AsNoTracking()
                .ToList();
                
            var tagsList = appDbContext.Tags
                .AsNoTracking()
                .ToList();

            var clientsList = appDbContext.Clients
                .AsNoTracking()
                .ToList();

            var timeEntriesDbList = appDbContext.TimeEntries
                .AsNoTracking()
                .ToList();

            var rolesDbList = appDbContext.Roles
                .AsNoTracking()
                .ToList();

            var permissions = appDbContext.Permissions
                .AsNoTracking()
                .ToList();

            var customFieldsDbList = appDbContext.CustomFields
                .AsNoTracking()
                .ToList();

            var customFieldRequestDbList = appDbContext.CustomFieldRequests
                .AsNoTracking()
                .ToList();

            var customFieldProjectDefaulValuesDbList = appDbContext.CustomFieldProjectDefaultValues
                .AsNoTracking()
                .ToList();

            var workspacesDbList = appDbContext.Workspaces
                .AsNoTracking()
                .ToList();

            var workspaceSettingsDbList = appDbContext.WorkspaceSettings
                .AsNoTracking()
                .ToList();

            var currenciesDbList = appDbContext.Currencies
                .AsNoTracking()
                .ToList();

            // Once Containers has a row, at least one Users row and one UserSettings row must
            // exist, since First throws on an empty table.
            var user = appDbContext.Users.AsNoTracking().First();
            var settings = appDbContext.UserSettings
                .AsNoTracking()
                .Include(x => x.summaryReportSettings)
                .First();
            // Settings are loaded separately with their summary report settings included, then
            // attached to the user by hand.
            user.settings = settings;

            var workspaces = new List<Workspace>();

            foreach (var workspaceDb in workspacesDbList)
            {
                var workspace = workspaceDb.ToDomainModel();
                // Settings are matched through WorkspaceSettingsId, which CreateContainerDbModel
                // fills in. With no match, workspaceSettings becomes null.
                var workspaceSettingsDb = workspaceSettingsDbList.FirstOrDefault(x => x.id == workspaceDb.WorkspaceSettingsId);
                workspace.workspaceSettings = workspaceSettingsDb?.ToDomainModel();

                workspaces.Add(workspace);
            }

            var projects = new List<Project>();

            foreach (var projectDb in projectsDbList)
            {
                var project = projectDb.ToDomainModel();

                if (!string.IsNullOrWhiteSpace(project.clientId))
                {
                    project.client = clientsList.FirstOrDefault(x => x.id == project.clientId);
                }

                if (projectDb.TasksCount > 0)
                {
                    project.tasks = tasksList
                        .Where(x => x.projectId == project.id)
                        ?.ToList();
                }

                projects.Add(project);
            }

            var timeEntries = new List<TimeEntry>();

            foreach (var timeEntryDb in timeEntriesDbList)
            {
                var timeEntry = timeEntryDb.ToDomainModel();

                // Tags reach an entry through the TimeEntryTags link rows. Two links for one entry
                // to tags t1 and t2 yield tags [t1, t2], and a link whose tag id is missing from
                // Tags adds a null.
                if (timeEntryDb.TagsCount > 0)
                {
                    var timeEntryTagDbList = timeEntryTagsDbList.Where(x => x.TimeEntryId == timeEntry.id);
                    timeEntry.tags = new List<GarlelioTag>();

                    foreach (TimeEntryTagDb timeEntryTag in timeEntryTagDbList)
                    {
                        timeEntry.tags.Add(tagsList.FirstOrDefault(x => x.id == timeEntryTag.TagId));
                    }
                }

                if (timeEntryDb.CustomFieldRequestsCount > 0)
                {
                    timeEntry.customFieldValues = customFieldRequestDbList
                        .Where(x => x.TimeEntryId == timeEntry.id)
                        .Select(x => x.ToDomainModel())
                        ?.ToList();
                }

                // The project is taken from the already-built projects list, so it carries its
                // tasks. That is why projects are assembled before time entries.
                if (!string.IsNullOrWhiteSpace(timeEntry.projectId))
                {
                    timeEntry.project = projects.FirstOrDefault(x => x.id == timeEntry.projectId);
                }

                // The task is found only through the entry's resolved project, never in the flat
                // task table.
                if (!string.IsNullOrEmpty(timeEntryDb.TaskId) && timeEntry.project != null)
                {
                    timeEntry.task = timeEntry.project.tasks.FirstOrDefault(x => x.id == timeEntryDb.TaskId);
                }

                timeEntries.Add(timeEntry);
            }

            List<CustomField>? customFields = customFieldsDbList?
                .Select(x => x.ToDomainModel())?
                .ToList();

            if (customFields != null && customFieldProjectDefaulValuesDbList != null)
            {
                // Groups default values by field id. Rows (cf1, pA), (cf1, pB) and (cf2, pC) give
                // cf1 → [pA, pB] and cf2 → [pC]. Rows with a null CustomFieldId are dropped before
                // grouping.
                var defaultsByCfId = customFieldProjectDefaulValuesDbList
                    .Where(p => p.CustomFieldId != null)
                    .GroupBy(p => p.CustomFieldId)
                    .ToDictionary(
                        g => g.Key,
                        g => g.Select(p => p.ToDomainModel()).ToList());

                foreach (CustomField customField in customFields)
                {
                    // A field with no stored defaults gets an empty list rather than null.
                    if (customField.id != null && defaultsByCfId.TryGetValue(customField.id, out var list))
                    {
                        customField.projectDefaultValues = list;
                    }
                    else
                    {
                        customField.projectDefaultValues = new List<ProjectDefaultValue>();
                    }
                }
            }

            // Tags, Clients and Permissions are the loaded rows used as they are. Roles and
            // currencies are mapped to domain objects here.
            container = new GarlelioContainer
            {
                User = user,
                Permissions = permissions,
                UserWorkCapacity = new UserWorkCapacity
                {
                    workCapacity = containerDb.WorkCapacity,
                },
                Tags = tagsList,
                Clients = clientsList,
                CustomFields = customFields,
                Currencies = currenciesDbList?
                    .Select(x => x.ToDomainModel())?
                    .ToList(),
                Roles = new RolesResult
                {
                    userRoles = rolesDbList?
                        .Select(x => x.ToDomainModel())
                        ?.ToList(),
                },
                Projects = projects,
                Workspaces = workspaces,
                Data = new TimeEntriesBulk()
                {
                    allEntriesCount = containerDb.AllEntriesCount,
                    durationMap = containerDb.DurationMap,
                    periodStatusMap = containerDb.PeriodStatusMap,
                    weekStatusMap = containerDb.WeekStatusMap,
                    timeEntriesList = timeEntries,
                },
            };
        });

        // This is either the rebuilt snapshot or the empty template, when the callback returned
        // early.
        return container;
    }

    public void Remove(GarlelioContainer container)
    {
        _unitOfWork.ExecuteInTransaction(dbContext =>
        {
            if (dbContext is not AppDbContext appDbContext)
            {
                return;
            }

            RemoveContainer(appDbContext);
        });
    }

    /// <summary>
    /// A null or empty input returns before any context is created.
    /// </summary>
    public void AddErrorEntries(IEnumerable<TimeEntry> timeEntries)
    {
        if (timeEntries == null || !timeEntries.Any())
        {
            return;
        }

        using var dbContext = _dbContextFactory.CreateDbContext();

        // Wraps each entry in a NotSyncTimeEntryDb. The lazy Select is enumerated by the bulk
        // upsert, so an entry stored again updates its row.
        var list = timeEntries.Select(x => new NotSyncTimeEntryDb(x));

        dbContext.BulkInsertOrUpdate(list);

        dbContext.SaveChanges();
    }

    public int RemoveErrorEntry(string id)
    {
        // A blank id returns 0 without opening a context.
        if (string.IsNullOrWhiteSpace(id))
        {
            return 0;
        }

        using var dbContext = _dbContextFactory.CreateDbContext();

        var entryList = dbContext.NotSyncTimeEntries
            .AsNoTracking()
            .Where(x => x.id == id);

        // ExecuteDelete issues one DELETE in the database and returns the affected row count,
        // without loading entities or using the change tracker.
        var removedEntriesCount = entryList?.ExecuteDelete();

        dbContext.SaveChanges();

        return removedEntriesCount ?? 0;
    }

    public int RemoveErrorEntries(IEnumerable<string> ids)
    {
        if (ids == null || !ids.Any())
        {
            return 0;
        }

        using var dbContext = _dbContextFactory.CreateDbContext();

        // The set removes duplicate ids before the query is translated. With ids ["a", "a", "b"],
        // the filter uses {a, b}, and the result is the number of rows actually deleted, for
        // example 2 if both exist.
        var idsHashSet = ids.ToHashSet();

        var entryList = dbContext.NotSyncTimeEntries
            .AsNoTracking()
            .Where(x => idsHashSet.Contains(x.id));

        var removedEntriesCount = entryList?.ExecuteDelete();

        dbContext.SaveChanges();

        return removedEntriesCount ?? 0;
    }

    public List<TimeEntry> GetErrorEntries(string userId, string workspaceId)
    {
        // Entries are scoped to one user in one workspace. A blank value for either returns an
        // empty list.
        if (string.IsNullOrWhiteSpace(workspaceId) || string.IsNullOrWhiteSpace(userId))
        {
            return new List<TimeEntry>();
        }

        using var dbContext = _dbContextFactory.CreateDbContext();

        var list = dbContext.NotSyncTimeEntries
            .AsNoTracking()
            .Where(x => x.WorkspaceId == workspaceId && x.UserId == userId)
            ?.ToList();

        if (list == null || list.Count <= 0)
        {
            return new List<TimeEntry>();
        }

        return (list != null && list.Count > 0) ?
            list.Select(x => x.ToDomainModel()).ToList() : new List<TimeEntry>();
    }

    #region Private

    /// <summary>
    /// Clears each snapshot table by name through DeleteAllFromTable, so the strings must match the
    /// table names. NotSyncTimeEntries is not in the list, so failed entries survive Update and
    /// Remove.
    /// </summary>
    private static void RemoveContainer(
        AppDbContext appDbContext)
    {
        appDbContext.DeleteAllFromTable("TimeEntryTags");
        appDbContext.DeleteAllFromTable("Roles");
        appDbContext.DeleteAllFromTable("Workspaces");
        appDbContext.DeleteAllFromTable("WorkspaceSettings");
        appDbContext.DeleteAllFromTable("Permissions");
        appDbContext.DeleteAllFromTable("CustomFieldProjectDefaultValues");
        appDbContext.DeleteAllFromTable("CustomFields");
        appDbContext.DeleteAllFromTable("Clients");
        appDbContext.DeleteAllFromTable("Tags");
        appDbContext.DeleteAllFromTable("Tasks");
        appDbContext.DeleteAllFromTable("Projects");
        appDbContext.DeleteAllFromTable("CustomFieldRequests");
        appDbContext.DeleteAllFromTable("TimeEntries");
        appDbContext.DeleteAllFromTable("Containers");
        appDbContext.DeleteAllFromTable("Users");
        appDbContext.DeleteAllFromTable("UserSettings");
        appDbContext.DeleteAllFromTable("Currencies");
        appDbContext.DeleteAllFromTable("SummaryReportSettings");
    }

    private static void AddContainer(
        AppDbContext appDbContext,
        GarlelioContainer container)
    {
        // Flattens the domain container into one collection per table. The container row and every
        // child row share containerDb.id.
        var containerDb = CreateContainerDbModel(
            container,
            out var timeEntryTags,
            out var roles,
            out var user,
            out var userSettings,
            out var summaryReportSettings,
            out var permissions,
            out var tags,
            out var tasks,
            out var projects,
            out var clients,
            out var customFields,
            out var customFieldProjectDefaulValues,
            out var timeEntries,
            out var customFieldRequests,
            out var workspaceSettings,
            out var workspaces,
            out var currencies
            );

        // The container and the user are tracked adds on the context. Tracking the user also
        // tracks its reachable settings objects, so settings are not bulk-written separately.
        appDbContext.Containers.Add(containerDb);
        appDbContext.Users.Add(user);
        
        // These bulk calls write straight to the database, outside the change tracker, as upserts
        // keyed on each row's id.
        appDbContext.BulkInsertOrUpdate(timeEntryTags);
        appDbContext.BulkInsertOrUpdate(roles);
        appDbContext.BulkInsertOrUpdate(permissions);
        appDbContext.BulkInsertOrUpdate(tags);
        appDbContext.BulkInsertOrUpdate(tasks);
        appDbContext.BulkInsertOrUpdate(projects);
        appDbContext.BulkInsertOrUpdate(clients);
        appDbContext.BulkInsertOrUpdate(customFields);
        appDbContext.BulkInsertOrUpdate(customFieldProjectDefaulValues);
        appDbContext.BulkInsertOrUpdate(timeEntries);
        appDbContext.BulkInsertOrUpdate(customFieldRequests);
        appDbContext.BulkInsertOrUpdate(workspaces);
        appDbContext.BulkInsertOrUpdate(workspaceSettings);
        appDbContext.BulkInsertOrUpdate(currencies);
    }

    /// <summary>
    /// Currencies and periodStatusMap are left null in this template. All other collections start
    /// empty.
    /// </summary>
    private static GarlelioContainer GetEmptyData()
    {
        return new GarlelioContainer
        {
            Clients = new List<Client>(),
            Data = new TimeEntriesBulk
            {
                timeEntriesList = new List<TimeEntry>(),
                durationMap = new Dictionary<string, string>(),
                weekStatusMap = new Dictionary<string, Period>()
            },
            Permissions = new List<Permission>(),
            Projects = new List<Project>(),
            Tags = new List<GarlelioTag>(),
            User = new User(),
            Workspaces = new List<Workspace>(),
            CustomFields = new List<CustomField>(),
            Roles = new RolesResult(),
            UserWorkCapacity = new UserWorkCapacity()
        };
    }

    /// <summary>
    /// Each out list feeds one table. Roles, custom fields, workspaces, projects, time entries and
    /// currencies get ContainerId. Tags, clients, permissions and tasks are the container's own
    /// domain objects.
    /// </summary>
    private static GarlelioContainerDb CreateContainerDbModel(
        GarlelioContainer container,
        out List<TimeEntryTagDb> timeEntryTags,
        out List<RoleDb> roles,
        out User user,
        out Settings? userSettings,
        out SummaryReportSettings? summaryReportSettings,
        out List<Permission>? permissions,
        out List<GarlelioTag>? tags,
        out List<GarlelioTask>? tasks,
        out List<GarlelioProjectDb>? projects,
        out List<Client>? clients,
        out List<CustomFieldDb>? customFields,
        out List<CustomFieldProjectDefaultValueDb>? customFieldProjectDefaulValues,
        out List<TimeEntryDb>? timeEntries,
        out List<CustomFieldRequestDb>? customFieldRequests,
        out List<WorkspaceSettingsDb>? workspaceSettings,
        out List<WorkspaceDb>? workspaces,
        out List<CurrencyDb>? currencies
        )
    {
        var containerDb = new GarlelioContainerDb();
        // The id is assigned first, because every child row below copies containerDb.id into its
        // ContainerId.
        containerDb.AssignIdIfEmpty();
        containerDb.UserId = container?.User.id;

        containerDb.WorkCapacity = container.UserWorkCapacity?.workCapacity;
        containerDb.AllEntriesCount = container.Data == null ? 0 : container.Data.allEntriesCount;
        containerDb.DurationMap = container.Data?.durationMap;
        containerDb.WeekStatusMap = container.Data?.weekStatusMap;
        containerDb.PeriodStatusMap = container.Data?.periodStatusMap;

        // A null or empty role list yields an empty list, so the bulk call always gets a
        // collection.
        roles = container.Roles?.userRoles is { Count: > 0 }
            ? container.Roles.userRoles.Select(x => new RoleDb(x)
            {
                ContainerId = containerDb.id,
            }).ToList()
            : new();

        user = container.User;
        // user is the caller's own User object, so any id assigned here also appears on the
        // passed-in container.
        user.AssignIdIfEmpty();
        userSettings = container.User?.settings;
        summaryReportSettings = container.User?.settings?.summaryReportSettings;

        userSettings?.AssignIdIfEmpty();
        summaryReportSettings?.AssignIdIfEmpty();

        // Permission ids are assigned in place on the container's list, which is itself the list
        // sent to the database.
        permissions = container.Permissions;
        permissions?.ForEach(x =>
        {
            x.AssignIdIfEmpty();
        });

        // Tags and clients alias the container's lists. Clients added from projects and tags added
        // from entries below therefore also grow container.Tags and container.Clients.
        tags = container.Tags;

        clients = container.Clients;

        customFieldProjectDefaulValues = new List<CustomFieldProjectDefaultValueDb>();

        customFields = new List<CustomFieldDb>();
        // container.CustomFields must be non-null here; it is enumerated without a check.
        foreach (var customField in container.CustomFields)
        {
            customFields.Add(new CustomFieldDb(customField)
            {
                ContainerId = containerDb.id,
            });

            if (customField.projectDefaultValues == null || customField.projectDefaultValues.Count <= 0)
            {
                continue;
            }

            foreach (var defaultValue in customField.projectDefaultValues)
            {
                // Each default value is tied to its field's id, which GetCurrentContainer uses to
                // group the values back.
                var cfdv = new CustomFieldProjectDefaultValueDb(defaultValue)
                {
                    CustomFieldId = customField.id,
                };

                customFieldProjectDefaulValues.Add(cfdv);
            }
        }

        workspaces = new List<WorkspaceDb>();
        workspaceSettings = new List<WorkspaceSettingsDb>();
        foreach (var workspace in container.Workspaces)
        {
            // Every workspace gets its own settings row. Its id is copied into WorkspaceSettingsId
            // so the read side can reattach it.
            var workspaceSettingsDb = new WorkspaceSettingsDb(workspace.workspaceSettings);
            workspaceSettings.Add(workspaceSettingsDb);
            var workspaceDb = new WorkspaceDb(workspace)
            {
                WorkspaceSettingsId = workspaceSettingsDb.id,
                ContainerId = containerDb.id,
            };

            workspaces.Add(workspaceDb);
        }

        projects = new List<GarlelioProjectDb>();
        tasks = new List<GarlelioTask>();
        if (container.Projects?.Count > 0)
        {
            for (int i = 0; i < container.Projects.Count; i++)
            {
                // Projects flagged by IsEmptyElement are skipped, together with their clients and
                // tasks.
                if (container.Projects[i].IsEmptyElement())
                {
                    continue;
                }

                // A project's client is added when no client with the project's clientId is listed
                // yet. Two projects sharing client c1 add c1 once.
                if (container.Projects[i].client != null &&
                    !container.Projects[i].client.IsEmptyElement() &&
                      !clients.Any(x => x.id == container.Projects[i].clientId))
                {
                    clients.Add(container.Projects[i].client);
                }

                projects.Add(new GarlelioProjectDb(container.Projects[i])
                {
                    ContainerId = containerDb.id
                });

                // Tasks are flattened into one list with no ContainerId. The read side groups them
                // back by their own projectId.
                if (container.Projects[i].tasks != null && container.Projects[i].tasks.Count > 0)
                {
                    foreach (var task in container.Projects[i].tasks)
                    {
                        tasks.Add(task);
                    }
                }
            }
        }

        timeEntryTags = new List<TimeEntryTagDb>();

        timeEntries = new List<TimeEntryDb>();
        customFieldRequests = new List<CustomFieldRequestDb>();
        if (container.Data?.timeEntriesList?.Count > 0)
        {
            for (int i = 0; i < container.Data.timeEntriesList.Count; i++)
            {
                // Entries with missing required fields are dropped whole, including their tag
                // links and custom field values.
                if (container.Data.timeEntriesList[i].HasMissingRequiredFields)
                {
                    continue;
                }

                if (container.Data.timeEntriesList[i].tags != null
                    && container.Data.timeEntriesList[i].tags.Count > 0)
                {
                    foreach (var tag in container.Data.timeEntriesList[i].tags)
                    {
                        // A tag is added to the tags list only when no tag with the same id is
                        // present. The link row is written either way, and nothing is added when
                        // tags is null.
                        tags?.AddIfNotExists(tag, (tag1, tag2) => tag1?.id == tag2?.id);

                        timeEntryTags.Add(new TimeEntryTagDb
                        {
                            TagId = tag.id,
                            TimeEntryId = container.Data.timeEntriesList[i].id,
                        });
                    }
                }

                timeEntries.Add(new TimeEntryDb(container.Data.timeEntriesList[i])
                {
                    ContainerId = containerDb.id,
                });

                if (container.Data.timeEntriesList[i].customFieldValues != null
                    && container.Data.timeEntriesList[i].customFieldValues.Count > 0)
                {
                    foreach (var customFieldRequest in container.Data.timeEntriesList[i].customFieldValues)
                    {
                        // Every custom field value becomes its own row. GetCurrentContainer
                        // reattaches these rows by TimeEntryId.
                        customFieldRequests.Add(new CustomFieldRequestDb(customFieldRequest));
                    }
                }
            }
        }

        currencies = new List<CurrencyDb>();
        // A null or empty currency list leaves an empty list, so nothing is written for
        // currencies.
        if (container.Currencies != null && container.Currencies.Count > 0)
        {
            foreach (var currency in container.Currencies)
            {
                currencies.Add(new CurrencyDb(currency) { ContainerId = containerDb.id });
            }
        }

        return containerDb;
    }
    #endregion
}
