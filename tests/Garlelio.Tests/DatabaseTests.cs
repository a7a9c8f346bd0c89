/*
 * Drives the app's local storage end to end: each test builds and disposes its own TestServices,
 * resolves handlers and repositories from it, writes through them and checks what reads back. The
 * cases cover schema creation, sign-in state, endpoint and user settings, the cached data
 * container with offline edits, auto-tracker items and other stored records, and the import of the
 * legacy SQLite file. Reads always come after the write, often through a fresh handler or a
 * reload, so a pass shows the value came from storage and not from memory. Two private helpers run
 * raw SQL against a file and list the tables SQLite holds.
 */
using System.Collections.Specialized;
using Garlelio.Infrastructure.Extensions;
using Garlelio.Infrastructure.Repositories.Base;
using Garlelio.Shared.Enums;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Model;
using Garlelio.Shared.Model.Config;
using Garlelio.Shared.Model.Token;
using Garlelio.Shared.Repositories;
using Garlelio.Shared.Repositories.EFRepositories;
using Garlelio.Shared.Services.Interfaces;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

namespace Garlelio.Tests;

public class DatabaseTests
{
    [Fact]
    public void FirstStart_CreatesEveryTable_AndASecondRunChangesNothing()
    {
        // Passes migrate: false so that the MigrateDatabase call below is the one that builds the
        // schema, as on a first start.
        using var services = new TestServices(migrate: false);
        using var context = services.Get<IDbContextFactory<AppDbContext>>().CreateDbContext();

        context.MigrateDatabase();
        // The expected tables come from the EF model itself; Distinct covers entity types that
        // share one table, and the count of 35 makes a new or dropped entity fail here.
        var expected = context.Model.GetEntityTypes().Select(x => x.GetTableName()).Distinct().OrderBy(x => x).ToList();
        Assert.Equal(35, expected.Count);
        // EF's own history and lock tables are dropped before comparing, so the file must hold
        // exactly the model's tables in name order, no more and no fewer.
        Assert.Equal(expected, Tables(context).Except(["__EFMigrationsHistory", "__EFMigrationsLock"]).OrderBy(x => x));

        // A second run must leave exactly one applied migration and none pending.
        context.MigrateDatabase();
        Assert.Single(context.Database.GetAppliedMigrations());
        Assert.Empty(context.Database.GetPendingMigrations());
    }

    [Fact]
    public void SignInState_IsStoredAndReadBack()
    {
        using var services = new TestServices();
        var tokenHandler = services.Get<ITokenHandler>();
        var bootHandler = services.Get<IBootHandler>();
        var domainInfoHandler = services.Get<IDomainInfoHandler>();

        // A fresh database starts without a token.
        Assert.False(tokenHandler.TokenExists());
        tokenHandler.SaveToken(new AuthToken { userId = "u1", token = "old", refreshToken = "r0" });
        // Two saves for the same user; the read below expects the second one's values, so the
        // latest save is what GetToken must return.
        tokenHandler.SaveToken(new AuthToken { userId = "u1", token = "access", refreshToken = "refresh" });
        bootHandler.SaveBoot(new BootData { endpoint = "http://127.0.0.1:5000/api", SocketUrl = "ws://127.0.0.1:5000/ws", selfHosted = true });
        domainInfoHandler.ReplaceDomainInfo(new DomainInfo { BaseUrl = "http://127.0.0.1:5000", SubdomainName = "team", ActiveWorkspaceId = "ws1" });

        Assert.True(tokenHandler.TokenExists());
        var token = tokenHandler.GetToken();
        // Comparing tuples checks all three fields in one assert.
        Assert.Equal(("u1", "access", "refresh"), (token.userId, token.token, token.refreshToken));
        Assert.Equal("ws://127.0.0.1:5000/ws", bootHandler.GetBoot().SocketUrl);
        var domainInfo = domainInfoHandler.GetDomainInfo();
        Assert.Equal(("http://127.0.0.1:5000", "team", "ws1"), (domainInfo.BaseUrl, domainInfo.SubdomainName, domainInfo.ActiveWorkspaceId));
    }

    [Fact]
    public void BrokenDatabaseFile_GivesNoToken()
    {
        using var services = new TestServices(migrate: false);
        // The file is overwritten with plain text before any handler opens it; both calls must
        // then report no token instead of throwing.
        File.WriteAllText(services.DatabasePath, "this is not a database");

        Assert.Null(services.Get<ITokenHandler>().GetToken());
        Assert.False(services.Get<ITokenHandler>().TokenExists());
    }

    [Fact]
    public void EndpointSettings_AreSavedAndReadByKey()
    {
        using var services = new TestServices();
        var appConfigHandler = services.Get<IAppConfigHandler>();

        // Keys map to endpoint paths, with baseURL as the common prefix.
        appConfigHandler.SaveConfiguration(new NameValueCollection { { "baseURL", "http://127.0.0.1:5000/api" }, { "getUser", "/v1/users/{userId}" } });

        Assert.Equal("/v1/users/{userId}", appConfigHandler.GetConfiguration("getUser"));
        // GetApiEndpoint joins baseURL and the path under the given key: the base ending in /api
        // plus "/v1/users/{userId}" gives the base followed by that path, with the placeholder
        // left untouched and no slash doubled.
        Assert.Equal("http://127.0.0.1:5000/api/v1/users/{userId}", appConfigHandler.GetApiEndpoint(null, "getUser"));
        // A key that was never saved returns the fallback passed in.
        Assert.Equal("fallback", appConfigHandler.GetConfiguration("missing", "fallback"));
    }

    [Fact]
    public async Task UserSettings_AreCreatedWithDefaults_AndChangesAreReadBack()
    {
        using var services = new TestServices();
        // Both keys must be saved first, because the settings load builds its request URL from
        // baseURL and the working-days path.
        services.Get<IAppConfigHandler>().SaveConfiguration(new NameValueCollection { { "baseURL", "http://127.0.0.1:5000/api" }, { "getUserWorkingDays", "/workspaces/{workspaceId}/users/{userId}/working-days" } });
        // Every HTTP request made from here on gets this two-day JSON list back.
        services.Http.Respond = _ => TestHttpHandler.Json("[\"MONDAY\",\"TUESDAY\"]");
        var settingsHandler = services.Get<ISettingsHandler>();
        var config = new ApiCallConfig("access", null, obtainNewTokenIfCurrentIsInvalid: false);

        await settingsHandler.LoadLocalUserSettingsAsync("u1", "ws1", config);
        // Exactly one request went out, with workspaceId filled as ws1 and userId as u1.
        Assert.Equal("http://127.0.0.1:5000/api/workspaces/ws1/users/u1/working-days", Assert.Single(services.Http.Requests).Url);
        // These are the values a first load must produce with the response above; pinning them
        // makes any change to the defaults visible.
        Assert.Equal((25, true, false), (settingsHandler.TimeTrackingSettings.PomodoroTimerTime, settingsHandler.TimeTrackingSettings.RemindMeOnMonday, settingsHandler.TimeTrackingSettings.RemindMeOnFriday));

        settingsHandler.TimeTrackingSettings.RemindMeEveryXMinutes = 42;
        settingsHandler.UpdateTimeTrackingSettings();
        // A second SettingsHandler, built by hand over the same user handler and unit of work, has
        // no memory of the first, so its values can only come from storage.
        var reloaded = new Garlelio.Shared.Handlers.SettingsHandler(services.Get<IUserHandler>(), services.Get<Garlelio.Shared.Repositories.Base.IUnitOfWork>());
        await reloaded.LoadLocalUserSettingsAsync("u1", "ws1", config);

        Assert.Equal(42, reloaded.TimeTrackingSettings.RemindMeEveryXMinutes);
        // Still one request: the second load reads the stored settings and does not ask the server
        // again.
        Assert.Single(services.Http.Requests);
    }

    [Fact]
    public void DataContainer_IsSavedAndLoadedBack()
    {
        using var services = new TestServices();
        var localDataHandler = services.Get<ILocalDataHandler>();
        // The tag, task and client are shared by the project and the entry, so the graph holds the
        // same object in several places and the reload must rebuild each reference.
        var tag = new GarlelioTag { id = "tag1", name = "Urgent", workspaceId = "ws1" };
        var task = new GarlelioTask { id = "task1", name = "Design", projectId = "p1", status = "ACTIVE" };
        var client = new Client { id = "c1", name = "Acme", workspaceId = "ws1" };
        var project = new Project { id = "p1", name = "Website", clientId = "c1", client = client, workspaceId = "ws1", tasks = [task], taskCount = 1 };
        var entry = new TimeEntry
        {
            id = "e1", description = "Homepage", projectId = "p1", project = project, task = task, tags = [tag], workspaceId = "ws1", userId = "u1",
            timeInterval = new TimeInterval { start = new DateTime(2026, 12, 1, 9, 0, 0, DateTimeKind.Utc), end = new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc), duration = "PT1H" },
            customFieldValues = [new CustomFieldRequest { customFieldId = "cf1", timeEntryId = "e1", name = "Ticket", type = "TXT", value = new CustomFieldValue { type = "TXT", value = "T-1" } }]
        };
        var container = new GarlelioContainer
        {
            User = new User { id = "u1", email = "user@example.test", name = "User", settings = new Settings { timeZone = "Europe/Berlin", summaryReportSettings = new SummaryReportSettings() } },
            Workspaces = [new Workspace { id = "ws1", name = "Team", workspaceSettings = new WorkspaceSettings { timeTrackingMode = "DEFAULT" } }],
            Projects = [project], Tags = [tag], Clients = [], CustomFields = [], Permissions = [], Currencies = [],
            Roles = new RolesResult(), UserWorkCapacity = new UserWorkCapacity { workCapacity = "PT8H" },
            Data = new TimeEntriesBulk { allEntriesCount = 1, timeEntriesList = [entry], durationMap = new() { { "2026-12-01", "PT1H" } }, weekStatusMap = new(), periodStatusMap = new() },
        };

        // AddDataContainer stores the container, AddErrorEntries stores an entry that has not
        // synced and reuses the project, tag and custom field values, and LoadDataContainer reads
        // everything back into DataContainer.
        localDataHandler.AddDataContainer(container);
        localDataHandler.AddErrorEntries([new TimeEntry { id = "n1", userId = "u1", workspaceId = "ws1", project = project, tags = [tag], customFieldValues = entry.customFieldValues, timeInterval = new TimeInterval { start = entry.timeInterval.start } }]);
        localDataHandler.LoadDataContainer();

        var loaded = localDataHandler.DataContainer;
        Assert.Equal(("u1", "Europe/Berlin"), (loaded.User.id, loaded.User.settings.timeZone));
        Assert.Equal("DEFAULT", Assert.Single(loaded.Workspaces).workspaceSettings.timeTrackingMode);
        var loadedProject = Assert.Single(loaded.Projects);
        Assert.Equal(("Acme", "Design"), (loadedProject.client.name, Assert.Single(loadedProject.tasks).name));
        var loadedEntry = Assert.Single(loaded.Data.timeEntriesList);
        // The custom field value is cast because its declared type is not string.
        Assert.Equal(("Homepage", "Urgent", "Design", "T-1"), (loadedEntry.description, Assert.Single(loadedEntry.tags).name, loadedEntry.task.name, (string)loadedEntry.customFieldValues.Single().value.value));
        Assert.Equal("PT1H", loaded.Data.durationMap["2026-12-01"]);
        // Unsynced entries are read back by user and workspace.
        var notSynced = Assert.Single(localDataHandler.GetErrorEntries("u1", "ws1"));
        Assert.Equal(("Website", "Urgent", "T-1"), (notSynced.project.name, notSynced.tags.Single().name, (string)notSynced.customFieldValues.Single().value.value));

        // Saving and reloading again must not duplicate rows: the single entry stays single.
        localDataHandler.UpdateDataContainer();
        localDataHandler.LoadDataContainer();
        Assert.Single(localDataHandler.DataContainer.Data.timeEntriesList);
    }

    /// <summary>
    /// With save true the removal is written, so the reload shows 1 of the 2 entries; with save
    /// false it stays in memory only and the reload brings back 2. The list and allEntriesCount
    /// must agree in both cases.
    /// </summary>
    [Theory]
    [InlineData(true, 1)]
    [InlineData(false, 2)]
    public void RemovedEntry_StaysRemovedAfterReload_OnlyWhenSaved(bool save, int entriesAfterReload)
    {
        using var services = new TestServices();
        var localDataHandler = services.Get<ILocalDataHandler>();
        // Entries differ only by id, so the counts depend on nothing but the removal.
        TimeEntry Entry(string id) => new() { id = id, workspaceId = "ws1", userId = "u1", timeInterval = new TimeInterval { start = new DateTime(2026, 12, 1, 9, 0, 0, DateTimeKind.Utc), end = new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc) } };
        localDataHandler.AddDataContainer(new GarlelioContainer
        {
            User = new User { id = "u1", settings = new Settings { timeZone = "Europe/Berlin", summaryReportSettings = new SummaryReportSettings() } },
            Workspaces = [], Projects = [], Tags = [], Clients = [], CustomFields = [], Permissions = [], Currencies = [], Roles = new RolesResult(), UserWorkCapacity = new UserWorkCapacity(),
            Data = new TimeEntriesBulk { allEntriesCount = 2, timeEntriesList = [Entry("e1"), Entry("e2")], durationMap = new(), weekStatusMap = new(), periodStatusMap = new() },
        });
        // Loaded first so that RemoveEntries acts on the container in memory.
        localDataHandler.LoadDataContainer();

        localDataHandler.RemoveEntries(["e1"], save: save);
        localDataHandler.LoadDataContainer();

        Assert.Equal(entriesAfterReload, localDataHandler.DataContainer.Data.timeEntriesList.Count);
        Assert.Equal(entriesAfterReload, localDataHandler.DataContainer.Data.allEntriesCount);
    }

    /// <summary>
    /// The entry starts on the first day with one hour booked for that day. Moving it to day 2 as
    /// an UPDATE must set day 1 to PT0S and day 2 to PT1H; deleting it on day 1 sets day 1 to PT0S
    /// and creates no key for day 2, so GetValueOrDefault gives null.
    /// </summary>
    [Theory]
    [InlineData(2, SaveOperation.UPDATE, "PT0S", "PT1H")] // moved to the next day
    [InlineData(1, SaveOperation.DELETE, "PT0S", null)]   // deleted offline
    public void EditedEntry_TakesItsTimeOffTheDayItLeaves(int newDay, SaveOperation operation, string firstDayTotal, string newDayTotal)
    {
        using var services = new TestServices();
        var localDataHandler = services.Get<ILocalDataHandler>();
        // The id stays e1 for every day, so the edit matches the stored entry and its old day can
        // be found.
        TimeEntry Entry(int day) => new() { id = "e1", workspaceId = "ws1", userId = "u1", timeInterval = new TimeInterval { start = new DateTime(2026, 12, day, 9, 0, 0, DateTimeKind.Utc), end = new DateTime(2026, 12, day, 10, 0, 0, DateTimeKind.Utc) } };
        localDataHandler.AddDataContainer(new GarlelioContainer
        {
            User = new User { id = "u1", settings = new Settings { timeZone = "UTC", summaryReportSettings = new SummaryReportSettings() } },
            Workspaces = [], Projects = [], Tags = [], Clients = [], CustomFields = [], Permissions = [], Currencies = [], Roles = new RolesResult(), UserWorkCapacity = new UserWorkCapacity(),
            Data = new TimeEntriesBulk { allEntriesCount = 1, timeEntriesList = [Entry(1)], durationMap = new() { { "2026-12-01", "PT1H" } }, weekStatusMap = new(), periodStatusMap = new() },
        });
        localDataHandler.LoadDataContainer();
        var edited = Entry(newDay);
        edited.SaveOperation = operation;

        localDataHandler.UpsertTimeEntry(new UpsertEntryConfig(edited, ApprovalPeriod.WEEKLY, null, TimeZoneInfo.Utc));

        var durationMap = localDataHandler.DataContainer.Data.durationMap;
        Assert.Equal(firstDayTotal, durationMap["2026-12-01"]);
        Assert.Equal(newDayTotal, durationMap.GetValueOrDefault("2026-12-02"));
    }

    [Fact]
    public void AutoTrackerItemRunningAtMidnight_ContinuesOnTheNextDay()
    {
        using var services = new TestServices();
        var autoTracker = services.Get<IAutoTrackerDataBaseHandler>();
        // Starts at 10:00 on day one and is still active, so it has no end yet.
        var item = new TrackingItem { id = "t1", Name = "editor", Start = new DateTime(2026, 12, 1, 10, 0, 0), IsActive = true };
        autoTracker.SaveTrackingItem(item);

        // The split closes the item at the last second of its day and makes it inactive; the
        // returned item is the continuation on the next day.
        var next = autoTracker.SplitMultiDayItem(item, TimeZoneInfo.Utc);

        Assert.Equal((new DateTime(2026, 12, 1, 23, 59, 59), false), (item.End, item.IsActive));
        // Each day's query finds exactly one item: the original on day one, the continuation on
        // day two.
        Assert.Equal("t1", Assert.Single(autoTracker.GetTrackingItemsForSelectedDate(new DateTime(2026, 12, 1), TimeZoneInfo.Utc)).id);
        Assert.Equal(next.id, Assert.Single(autoTracker.GetTrackingItemsForSelectedDate(new DateTime(2026, 12, 2), TimeZoneInfo.Utc)).id);
    }

    [Fact]
    public async Task AutoTrackerPomodoroAnalyticsScreenshotsAndUpdates_AreStored()
    {
        using var services = new TestServices();
        var autoTracker = services.Get<IAutoTrackerDataBaseHandler>();
        var pomodoro = services.Get<IPomodoroBreakEntriesHandler>();

        autoTracker.SaveTrackingItem(new TrackingItem { id = "t1", Name = "editor", AppTitle = "notes.txt" });
        pomodoro.AddPomodoroBreakEntries("u1", "ws1", "b1", "b2");
        // After adding b1 and b2 and removing b2, only b1 counts as a break entry.
        pomodoro.RemovePomodoroBreakEntry("b2");
        services.Get<IDataAnalyticsRepositoryEF>().Add(new DataAnalytics { id = "a1", @event = "START_TIMER" });
        services.Get<IScreenshotsRepositoryEF>().Add(new ScreenshotModel { id = "s1", entryId = "e1", content = [1, 2, 3] });
        // Moves the screenshots attached to entry e1 over to e2.
        await services.Get<IScreenshotsRepositoryEF>().ReplaceTimeEntryIdAsync("e1", "e2");
        services.Get<IAppUpdateRepositoryEF>().Add(new AppUpdateInfo { id = "v1", Version = "1.2.0" });
        // Chosen so text order and version order differ: as text "9.0.0" sorts above "10.0.0", so
        // expecting 10.0.0 as the latest passes only when versions are compared by number; 1.2.0
        // is the oldest either way.
        services.Get<IAppUpdateRepositoryEF>().Add(new AppUpdateInfo { id = "v2", Version = "10.0.0" });
        services.Get<IAppUpdateRepositoryEF>().Add(new AppUpdateInfo { id = "v3", Version = "9.0.0" });

        Assert.Equal("notes.txt", Assert.Single(await autoTracker.GetAllTrackingItemsAsync()).AppTitle);
        Assert.True(pomodoro.IsPomodoroBreakEntry("b1"));
        Assert.False(pomodoro.IsPomodoroBreakEntry("b2"));
        Assert.Equal("START_TIMER", Assert.Single(await services.Get<IDataAnalyticsRepositoryEF>().GetAllAsync()).@event);
        Assert.Equal(new byte[] { 1, 2, 3 }, Assert.Single(services.Get<IScreenshotsRepositoryEF>().GetAll()).content);
        Assert.Equal("e2", services.Get<IScreenshotsRepositoryEF>().GetAll().Single().entryId);
        Assert.Equal(("10.0.0", "1.2.0"), (services.Get<IAppUpdateRepositoryEF>().GetLatestVersion().Version, services.Get<IAppUpdateRepositoryEF>().GetOldestVersion().Version));
    }

    [Fact]
    public void LegacyDatabase_IsImported()
    {
        using var services = new TestServices();
        // The legacy file sits in the test folder under the name the old repositories use.
        var oldDatabasePath = Path.Combine(services.Folder, "GarlelioDB.db");
        new TokenRepository(oldDatabasePath).Insert(new AuthToken { token = "access", refreshToken = "refresh", userId = "u1" });
        new BootRepository(oldDatabasePath).Insert(new BootData { endpoint = "http://127.0.0.1:5000/api", SocketUrl = "ws://127.0.0.1:5000/ws", selfHosted = true });
        new AutoTrackerRepository(oldDatabasePath).Insert(new TrackingItem { id = "t1", Name = "editor", Start = DateTime.UtcNow, End = DateTime.UtcNow, IsEntryCreated = true });
        new ScreenshotsRepository(oldDatabasePath).Insert(new ScreenshotModel { name = "shot.png", workspaceId = "ws1", entryId = "e1" });
        // Closes the pooled connections left by the writes above, so none stays open on the file
        // when the migrator reads it.
        SqliteConnection.ClearAllPools();

        // Copies the legacy rows into the EF database; every check below reads through the new
        // handlers and repositories only.
        services.Get<IDbMigratorService>().MigrateGlobalRepositoriesToEF(oldDatabasePath);

        Assert.Equal("refresh", services.Get<ITokenHandler>().GetToken().refreshToken);
        Assert.Equal(("http://127.0.0.1:5000/api", true), (services.Get<IBootHandler>().GetBoot().endpoint, services.Get<IBootHandler>().GetBoot().selfHosted));
        var trackingItem = Assert.Single(services.Get<IAutoTrackerRepositoryEF>().GetAll());
        Assert.Equal(("editor", true), (trackingItem.Name, trackingItem.IsEntryCreated));
        Assert.Equal("shot.png", Assert.Single(services.Get<IScreenshotsRepositoryEF>().GetAll()).name);
    }

    [Fact]
    public void LegacyAutoTrackerRows_InTheOldAndTheNewDateForm_KeepTheirDates()
    {
        using var services = new TestServices();
        var oldDatabasePath = Path.Combine(services.Folder, "GarlelioDB.db");
        // Constructing the repository is relied on to create the AutoTrackerItems table that the
        // raw INSERT below needs.
        new AutoTrackerRepository(oldDatabasePath);
        // Values are positional, so they follow that table's column order: the row marked old
        // stores month/day/year with hours and minutes, the row marked new stores year-month-day
        // with seconds.
        Execute(oldDatabasePath, "INSERT INTO AutoTrackerItems VALUES ('', '03/14/2024 09:35', '', 'old', 0, 0, 'editor', '03/14/2024 09:05', '00:00:00', ''), "
            + "('', '2024-03-15 10:20:45', '', 'new', 0, 0, 'editor', '2024-03-15 10:00:30', '00:00:00', '')");

        services.Get<IDbMigratorService>().MigrateGlobalRepositoriesToEF(oldDatabasePath);

        var items = services.Get<IAutoTrackerRepositoryEF>().GetAll().OrderBy(x => x.id).ToList();
        // Ordered by id, "new" sorts before "old", so the second day comes first; the new form
        // keeps its seconds (10:00:30) and the old form reads as 9:05:00.
        Assert.Equal([new DateTime(2024, 3, 15, 10, 0, 30), new DateTime(2024, 3, 14, 9, 5, 0)], items.Select(x => x.Start));
        Assert.Equal([new DateTime(2024, 3, 15, 10, 20, 45), new DateTime(2024, 3, 14, 9, 35, 0)], items.Select(x => x.End));
    }

    [Fact]
    public void LegacyBootRowFromBeforeTheAccountColumns_CanBeDeleted()
    {
        using var services = new TestServices();
        var oldDatabasePath = Path.Combine(services.Folder, "GarlelioDB.db");
        // Builds the Boot table by hand in its earlier shape, without the later account columns,
        // and puts one row in it.
        Execute(oldDatabasePath, "CREATE TABLE Boot (Endpoint NVARCHAR(100), FrontendBaseUrl NVARCHAR(70), FrontendUrl NVARCHAR(70), ScreenShotsEndpoint NVARCHAR(70), "
            + "SelfHosted BOOLEAN, TargetDatacenter NVARCHAR(70), Version NVARCHAR(50), WriteEndpoint NVARCHAR(50), ApiUrl NVARCHAR(70), SocketUrl NVARCHAR(70)); "
            + "INSERT INTO Boot VALUES ('http://127.0.0.1:5000/api', '', '', '', 0, '', '', '', '', '')");

        var boots = new BootRepository(oldDatabasePath);
        // Delete must work on a row of that shape and leave the table empty.
        Assert.True(boots.Delete(Assert.Single(boots.GetAll())));
        Assert.Empty(boots.GetAll());
    }

    /// <summary>
    /// Runs one statement on its own connection, then clears the pools after disposing it so the
    /// file is left free for the next opener.
    /// </summary>
    private static void Execute(string databasePath, string sql)
    {
        using (var connection = new SqliteConnection($"Data Source={databasePath}"))
        {
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = sql;
            command.ExecuteNonQuery();
        }
        SqliteConnection.ClearAllPools();
    }

    private static List<string> Tables(DbContext context)
    {
        // Uses the context's own connection, so the list reflects the same database the migrations
        // ran against.
        var connection = context.Database.GetDbConnection();
        connection.Open();
        using var command = connection.CreateCommand();
        // Skips SQLite's internal sqlite_ tables, leaving the tables the app and EF created.
        command.CommandText = "SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%'";
        using var reader = command.ExecuteReader();
        var tables = new List<string>();
        while (reader.Read())
            tables.Add(reader.GetString(0));
        return tables;
    }
}
