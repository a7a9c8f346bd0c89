using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Garlelio.Infrastructure.Migrations
{
    public partial class Initial : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Builds the whole schema on an empty database. Entity Framework records a migration
            // as applied once it has run, so edits to this method never reach databases that
            // already have it; schema changes belong in a new migration. Column types follow the
            // SQLite provider's mapping: bool, int and long as INTEGER, double as REAL, byte[] as
            // BLOB, and DateTime and TimeSpan as TEXT. No CHECK constraints are declared, so the
            // database accepts any value of the stored type, including zero or negative numbers.
            migrationBuilder.CreateTable(
                name: "AppConfigs",
                columns: table => new
                {
                    id = table.Column<string>(type: "TEXT", nullable: false),
                    Key = table.Column<string>(type: "TEXT", nullable: true),
                    Value = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // The id is TEXT with no generated value. The application supplies every key,
                    // and a second insert with an existing id fails. nullable: false is what keeps
                    // null ids out: SQLite lets a non-INTEGER primary key column hold NULL unless
                    // it is declared NOT NULL. Every table here except TimeEntryTags uses this
                    // pattern. Key has no unique index, so two rows with the same Key are allowed
                    // and a lookup by Key can return several.
                    table.PrimaryKey("PK_AppConfigs", x => x.id);
                });

            // PublicationDate is a required DateTime, so every insert must set it. UpdateSize is a
            // long, which fits SQLite's 8-byte INTEGER.
            migrationBuilder.CreateTable(
                name: "AppUpdateInfos",
                columns: table => new
                {
                    id = table.Column<string>(type: "TEXT", nullable: false),
                    AppName = table.Column<string>(type: "TEXT", nullable: true),
                    AppVersionInstalled = table.Column<string>(type: "TEXT", nullable: true),
                    Title = table.Column<string>(type: "TEXT", nullable: true),
                    Version = table.Column<string>(type: "TEXT", nullable: true),
                    ShortVersion = table.Column<string>(type: "TEXT", nullable: true),
                    ReleaseNotesLink = table.Column<string>(type: "TEXT", nullable: true),
                    ReleaseNotesSignature = table.Column<string>(type: "TEXT", nullable: true),
                    Description = table.Column<string>(type: "TEXT", nullable: true),
                    DownloadLink = table.Column<string>(type: "TEXT", nullable: true),
                    DownloadLocalPath = table.Column<string>(type: "TEXT", nullable: true),
                    DownloadSignature = table.Column<string>(type: "TEXT", nullable: true),
                    PublicationDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    IsCriticalUpdate = table.Column<bool>(type: "INTEGER", nullable: false),
                    UpdateSize = table.Column<long>(type: "INTEGER", nullable: false),
                    OperatingSystemString = table.Column<string>(type: "TEXT", nullable: true),
                    MIMEType = table.Column<string>(type: "TEXT", nullable: true),
                    ReleaseNotesHtml = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AppUpdateInfos", x => x.id);
                });

            // CheckedState is a nullable boolean, so it has three stored states: null, 0 and 1.
            // TotalTime is a TimeSpan kept as TEXT and is required. Start and End may each be
            // null. LastInput is a 64-bit INTEGER, which fits SQLite's 8-byte integer storage.
            migrationBuilder.CreateTable(
                name: "AutoTrackerItems",
                columns: table => new
                {
                    id = table.Column<string>(type: "TEXT", nullable: false),
                    Browser = table.Column<int>(type: "INTEGER", nullable: false),
                    CheckedState = table.Column<bool>(type: "INTEGER", nullable: true),
                    AppTitle = table.Column<string>(type: "TEXT", nullable: true),
                    Description = table.Column<string>(type: "TEXT", nullable: true),
                    End = table.Column<DateTime>(type: "TEXT", nullable: true),
                    Icon = table.Column<byte[]>(type: "BLOB", nullable: true),
                    IdleSeconds = table.Column<int>(type: "INTEGER", nullable: false),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsEntryCreated = table.Column<bool>(type: "INTEGER", nullable: false),
                    LastInput = table.Column<long>(type: "INTEGER", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    UrlAccessDenied = table.Column<bool>(type: "INTEGER", nullable: false),
                    Start = table.Column<DateTime>(type: "TEXT", nullable: true),
                    TotalTime = table.Column<TimeSpan>(type: "TEXT", nullable: false),
                    Url = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AutoTrackerItems", x => x.id);
                });

            // SelfHosted is the only required column besides id. DataCenters is stored as TEXT.
            migrationBuilder.CreateTable(
                name: "Boots",
                columns: table => new
                {
                    id = table.Column<string>(type: "TEXT", nullable: false),
                    ApiUrl = table.Column<string>(type: "TEXT", nullable: true),
                    CakeAccountApiEndpoint = table.Column<string>(type: "TEXT", nullable: true),
                    CakeAccountWebUrl = table.Column<string>(type: "TEXT", nullable: true),
                    Endpoint = table.Column<string>(type: "TEXT", nullable: true),
                    FrontendBaseUrl = table.Column<string>(type: "TEXT", nullable: true),
                    FrontendUrl = table.Column<string>(type: "TEXT", nullable: true),
                    ScreenShotsEndpoint = table.Column<string>(type: "TEXT", nullable: true),
                    SelfHosted = table.Column<bool>(type: "INTEGER", nullable: false),
                    SocketUrl = table.Column<string>(type: "TEXT", nullable: true),
                    WebsocketEndpoint = table.Column<string>(type: "TEXT", nullable: true),
                    WindowsEndpoint = table.Column<string>(type: "TEXT", nullable: true),
                    TargetDatacenter = table.Column<string>(type: "TEXT", nullable: true),
                    Version = table.Column<string>(type: "TEXT", nullable: true),
                    WriteEndpoint = table.Column<string>(type: "TEXT", nullable: true),
                    DataCenters = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Boots", x => x.id);
                });

            // SaveOperation is a NOT NULL integer here and in Projects, Tags, Tasks, TimeEntries
            // and NotSyncTimeEntries. Because the number is stored, giving an existing value a new
            // meaning reinterprets rows already on disk.
            migrationBuilder.CreateTable(
                name: "Clients",
                columns: table => new
                {
                    id = table.Column<string>(type: "TEXT", nullable: false),
                    archived = table.Column<bool>(type: "INTEGER", nullable: false),
                    name = table.Column<string>(type: "TEXT", nullable: true),
                    email = table.Column<string>(type: "TEXT", nullable: true),
                    address = table.Column<string>(type: "TEXT", nullable: true),
                    currencyId = table.Column<string>(type: "TEXT", nullable: true),
                    note = table.Column<string>(type: "TEXT", nullable: true),
                    SaveOperation = table.Column<int>(type: "INTEGER", nullable: false),
                    workspaceId = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Clients", x => x.id);
                });

            // The three map columns and WorkCapacity are stored as TEXT, and the database does not
            // look inside them. AllEntriesCount is required.
            migrationBuilder.CreateTable(
                name: "Containers",
                columns: table => new
                {
                    id = table.Column<string>(type: "TEXT", nullable: false),
                    UserId = table.Column<string>(type: "TEXT", nullable: true),
                    WorkCapacity = table.Column<string>(type: "TEXT", nullable: true),
                    AllEntriesCount = table.Column<int>(type: "INTEGER", nullable: false),
                    DurationMap = table.Column<string>(type: "TEXT", nullable: true),
                    WeekStatusMap = table.Column<string>(type: "TEXT", nullable: true),
                    PeriodStatusMap = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Containers", x => x.id);
                });

            migrationBuilder.CreateTable(
                name: "Currencies",
                columns: table => new
                {
                    id = table.Column<string>(type: "TEXT", nullable: false),
                    ContainerId = table.Column<string>(type: "TEXT", nullable: true),
                    Code = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Currencies", x => x.id);
                });

            // The default value is split into ValueIsRequired, ValueType and ValueValue columns on
            // this row. ProjectId and CustomFieldId are not foreign keys.
            migrationBuilder.CreateTable(
                name: "CustomFieldProjectDefaultValues",
                columns: table => new
                {
                    id = table.Column<string>(type: "TEXT", nullable: false),
                    ProjectId = table.Column<string>(type: "TEXT", nullable: true),
                    Status = table.Column<string>(type: "TEXT", nullable: true),
                    CustomFieldId = table.Column<string>(type: "TEXT", nullable: true),
                    ValueIsRequired = table.Column<bool>(type: "INTEGER", nullable: false),
                    ValueType = table.Column<string>(type: "TEXT", nullable: true),
                    ValueValue = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CustomFieldProjectDefaultValues", x => x.id);
                });

            // TimeEntryId and CustomFieldId are plain text with no foreign key, so these rows
            // outlive the entries they name unless removed explicitly.
            migrationBuilder.CreateTable(
                name: "CustomFieldRequests",
                columns: table => new
                {
                    id = table.Column<string>(type: "TEXT", nullable: false),
                    CustomFieldId = table.Column<string>(type: "TEXT", nullable: true),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    SourceType = table.Column<string>(type: "TEXT", nullable: true),
                    TimeEntryId = table.Column<string>(type: "TEXT", nullable: true),
                    Type = table.Column<string>(type: "TEXT", nullable: true),
                    IsValueRequired = table.Column<bool>(type: "INTEGER", nullable: false),
                    ValueType = table.Column<string>(type: "TEXT", nullable: true),
                    ValueValue = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CustomFieldRequests", x => x.id);
                });

            // The workspace default value is split into three columns in the same way as the
            // per-project defaults. AllowedValues is stored as TEXT.
            migrationBuilder.CreateTable(
                name: "CustomFields",
                columns: table => new
                {
                    id = table.Column<string>(type: "TEXT", nullable: false),
                    AllowedValues = table.Column<string>(type: "TEXT", nullable: true),
                    ContainerId = table.Column<string>(type: "TEXT", nullable: true),
                    Description = table.Column<string>(type: "TEXT", nullable: true),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    OnlyAdminCanEdit = table.Column<bool>(type: "INTEGER", nullable: false),
                    Placeholder = table.Column<string>(type: "TEXT", nullable: true),
                    Required = table.Column<bool>(type: "INTEGER", nullable: false),
                    Status = table.Column<string>(type: "TEXT", nullable: true),
                    Type = table.Column<string>(type: "TEXT", nullable: true),
                    WorkspaceDefaultValueIsRequired = table.Column<bool>(type: "INTEGER", nullable: false),
                    WorkspaceDefaultValueType = table.Column<string>(type: "TEXT", nullable: true),
                    WorkspaceDefaultValueValue = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CustomFields", x => x.id);
                });

            // The member @event maps to a column named event; the @ only lets a C# keyword serve
            // as a member name. eventTimeStamp is a plain string, not a DateTime, so it gets no
            // date conversion and compares as text. The four wsUsers counts are nullable, so an
            // absent count stays distinct from 0.
            migrationBuilder.CreateTable(
                name: "DataAnalytics",
                columns: table => new
                {
                    id = table.Column<string>(type: "TEXT", nullable: false),
                    @event = table.Column<string>(name: "event", type: "TEXT", nullable: true),
                    appVersion = table.Column<string>(type: "TEXT", nullable: true),
                    eventTimeStamp = table.Column<string>(type: "TEXT", nullable: true),
                    featureName = table.Column<string>(type: "TEXT", nullable: true),
                    location = table.Column<string>(type: "TEXT", nullable: true),
                    moduleName = table.Column<string>(type: "TEXT", nullable: true),
                    networkType = table.Column<string>(type: "TEXT", nullable: true),
                    osType = table.Column<string>(type: "TEXT", nullable: true),
                    osVersion = table.Column<string>(type: "TEXT", nullable: true),
                    platform = table.Column<string>(type: "TEXT", nullable: true),
                    screenResolution = table.Column<string>(type: "TEXT", nullable: true),
                    sessionId = table.Column<string>(type: "TEXT", nullable: true),
                    userId = table.Column<string>(type: "TEXT", nullable: true),
                    workspaceId = table.Column<string>(type: "TEXT", nullable: true),
                    wsUsers = table.Column<int>(type: "INTEGER", nullable: true),
                    wsUsersActivated = table.Column<int>(type: "INTEGER", nullable: true),
                    wsUsersDeactivated = table.Column<int>(type: "INTEGER", nullable: true),
                    wsUsersInvited = table.Column<int>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DataAnalytics", x => x.id);
                });

            migrationBuilder.CreateTable(
                name: "DomainInfos",
                columns: table => new
                {
                    id = table.Column<string>(type: "TEXT", nullable: false),
                    SubdomainName = table.Column<string>(type: "TEXT", nullable: true),
                    BaseUrl = table.Column<string>(type: "TEXT", nullable: true),
                    ActiveWorkspaceId = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DomainInfos", x => x.id);
                });

            // AppLocationX and AppLocationY are nullable, so null and 0 are stored as different
            // values. AppHeight, AppWidth and AppBlockingDueTime are required. Language is a
            // nullable integer.
            migrationBuilder.CreateTable(
                name: "GeneralSettings",
                columns: table => new
                {
                    id = table.Column<string>(type: "TEXT", nullable: false),
                    UserId = table.Column<string>(type: "TEXT", nullable: true),
                    DiscardedScreenshotBanner = table.Column<string>(type: "TEXT", nullable: true),
                    AppBlockingDueTime = table.Column<DateTime>(type: "TEXT", nullable: false),
                    AppLocationX = table.Column<int>(type: "INTEGER", nullable: true),
                    AppLocationY = table.Column<int>(type: "INTEGER", nullable: true),
                    AppHeight = table.Column<double>(type: "REAL", nullable: false),
                    AppWidth = table.Column<double>(type: "REAL", nullable: false),
                    IsHideShowShortcutChecked = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsStartStopGarlelioShortcutChecked = table.Column<bool>(type: "INTEGER", nullable: false),
                    ShowHideAppShortcut = table.Column<string>(type: "TEXT", nullable: true),
                    StartStopTimerShortcut = table.Column<string>(type: "TEXT", nullable: true),
                    AlwaysOnTop = table.Column<bool>(type: "INTEGER", nullable: false),
                    StartGarlelioWhenPCStarts = table.Column<bool>(type: "INTEGER", nullable: false),
                    ForceOffline = table.Column<bool>(type: "INTEGER", nullable: false),
                    ChosenTheme = table.Column<string>(type: "TEXT", nullable: true),
                    Language = table.Column<int>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_GeneralSettings", x => x.id);
                });

            migrationBuilder.CreateTable(
                name: "LocalAccountSettings",
                columns: table => new
                {
                    id = table.Column<string>(type: "TEXT", nullable: false),
                    UserId = table.Column<string>(type: "TEXT", nullable: true),
                    AutoTimeZone = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_LocalAccountSettings", x => x.id);
                });

            // StartAutotrackerAt and StopAutotrackerAt are required DateTime values stored as
            // text. MinSeconds is required, and the database places no lower bound on it.
            migrationBuilder.CreateTable(
                name: "LocalAutoTrackerSettings",
                columns: table => new
                {
                    id = table.Column<string>(type: "TEXT", nullable: false),
                    UserId = table.Column<string>(type: "TEXT", nullable: true),
                    HideAddedItems = table.Column<bool>(type: "INTEGER", nullable: false),
                    AutoTrackerWidth = table.Column<double>(type: "REAL", nullable: false),
                    AutoTrackerHeight = table.Column<double>(type: "REAL", nullable: false),
                    IsAutoStartOn = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsGroupViewVisible = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsStarted = table.Column<bool>(type: "INTEGER", nullable: false),
                    MinSeconds = table.Column<int>(type: "INTEGER", nullable: false),
                    SpecificLoggingHoursAreSet = table.Column<bool>(type: "INTEGER", nullable: false),
                    GroupByAppAndDescription = table.Column<bool>(type: "INTEGER", nullable: false),
                    StartAndStopWithGarlelio = table.Column<bool>(type: "INTEGER", nullable: false),
                    StartAutotrackerAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    StopAutotrackerAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    TrackOnFriday = table.Column<bool>(type: "INTEGER", nullable: false),
                    TrackOnMonday = table.Column<bool>(type: "INTEGER", nullable: false),
                    TrackOnSaturday = table.Column<bool>(type: "INTEGER", nullable: false),
                    TrackOnSunday = table.Column<bool>(type: "INTEGER", nullable: false),
                    TrackOnThursday = table.Column<bool>(type: "INTEGER", nullable: false),
                    TrackOnTuesday = table.Column<bool>(type: "INTEGER", nullable: false),
                    TrackOnWednesday = table.Column<bool>(type: "INTEGER", nullable: false),
                    TrackUrLs = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_LocalAutoTrackerSettings", x => x.id);
                });

            migrationBuilder.CreateTable(
                name: "LocalUserWorkspaceSettings",
                columns: table => new
                {
                    id = table.Column<string>(type: "TEXT", nullable: false),
                    WorkspaceId = table.Column<string>(type: "TEXT", nullable: true),
                    DefaultProject = table.Column<string>(type: "TEXT", nullable: true),
                    DefaultTask = table.Column<string>(type: "TEXT", nullable: true),
                    DefaultProjectOption = table.Column<int>(type: "INTEGER", nullable: true),
                    IsDefaultProjectEnabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    LastUsedEntry = table.Column<string>(type: "TEXT", nullable: true),
                    LastUsedProject = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_LocalUserWorkspaceSettings", x => x.id);
                });

            // Same shape as TimeEntries, but Tags and CustomFieldRequests are held as TEXT in the
            // row itself, and there is no ContainerId and no count columns. No key links these
            // rows to TimeEntries, so the same id can exist in both tables.
            migrationBuilder.CreateTable(
                name: "NotSyncTimeEntries",
                columns: table => new
                {
                    id = table.Column<string>(type: "TEXT", nullable: false),
                    UserId = table.Column<string>(type: "TEXT", nullable: true),
                    WorkspaceId = table.Column<string>(type: "TEXT", nullable: true),
                    ProjectId = table.Column<string>(type: "TEXT", nullable: true),
                    Project = table.Column<string>(type: "TEXT", nullable: true),
                    Tags = table.Column<string>(type: "TEXT", nullable: true),
                    CustomFieldRequests = table.Column<string>(type: "TEXT", nullable: true),
                    TaskId = table.Column<string>(type: "TEXT", nullable: true),
                    ApprovalRequestId = table.Column<string>(type: "TEXT", nullable: true),
                    Billable = table.Column<bool>(type: "INTEGER", nullable: false),
                    Description = table.Column<string>(type: "TEXT", nullable: true),
                    TrackingItemId = table.Column<string>(type: "TEXT", nullable: true),
                    HasMissingRequiredFields = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsLocked = table.Column<bool>(type: "INTEGER", nullable: false),
                    SaveOperation = table.Column<int>(type: "INTEGER", nullable: false),
                    IsEntityArchived = table.Column<bool>(type: "INTEGER", nullable: false),
                    Duration = table.Column<string>(type: "TEXT", nullable: true),
                    End = table.Column<DateTime>(type: "TEXT", nullable: true),
                    Start = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Type = table.Column<string>(type: "TEXT", nullable: true),
                    TimeZone = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_NotSyncTimeEntries", x => x.id);
                });

            migrationBuilder.CreateTable(
                name: "OfflineSurveyData",
                columns: table => new
                {
                    id = table.Column<string>(type: "TEXT", nullable: false),
                    WorkspaceId = table.Column<string>(type: "TEXT", nullable: true),
                    PrimaryGoals = table.Column<string>(type: "TEXT", nullable: true),
                    Sizes = table.Column<string>(type: "TEXT", nullable: true),
                    Models = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_OfflineSurveyData", x => x.id);
                });

            migrationBuilder.CreateTable(
                name: "Permissions",
                columns: table => new
                {
                    id = table.Column<string>(type: "TEXT", nullable: false),
                    name = table.Column<string>(type: "TEXT", nullable: true),
                    userId = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Permissions", x => x.id);
                });

            migrationBuilder.CreateTable(
                name: "PomodoroBreakEntries",
                columns: table => new
                {
                    id = table.Column<string>(type: "TEXT", nullable: false),
                    UserId = table.Column<string>(type: "TEXT", nullable: true),
                    WorkspaceId = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PomodoroBreakEntries", x => x.id);
                });

            // ContainerId, ClientId and WorkspaceId carry no foreign key or index. ClientName is
            // stored next to ClientId, so the two stay consistent only if they are written
            // together.
            migrationBuilder.CreateTable(
                name: "Projects",
                columns: table => new
                {
                    id = table.Column<string>(type: "TEXT", nullable: false),
                    ContainerId = table.Column<string>(type: "TEXT", nullable: true),
                    Archived = table.Column<bool>(type: "INTEGER", nullable: false),
                    Billable = table.Column<bool>(type: "INTEGER", nullable: false),
                    TasksCount = table.Column<int>(type: "INTEGER", nullable: false),
                    ClientId = table.Column<string>(type: "TEXT", nullable: true),
                    ClientName = table.Column<string>(type: "TEXT", nullable: true),
                    Color = table.Column<string>(type: "TEXT", nullable: true),
                    Duration = table.Column<string>(type: "TEXT", nullable: true),
                    Favorite = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsInFavoritesSection = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsPublic = table.Column<bool>(type: "INTEGER", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    NeedsFavoriteUpdate = table.Column<bool>(type: "INTEGER", nullable: false),
                    Note = table.Column<string>(type: "TEXT", nullable: true),
                    PermissionDenied = table.Column<bool>(type: "INTEGER", nullable: false),
                    SaveOperation = table.Column<int>(type: "INTEGER", nullable: false),
                    Template = table.Column<bool>(type: "INTEGER", nullable: false),
                    GroupName = table.Column<string>(type: "TEXT", nullable: true),
                    WorkspaceId = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Projects", x => x.id);
                });

            migrationBuilder.CreateTable(
                name: "Roles",
                columns: table => new
                {
                    id = table.Column<string>(type: "TEXT", nullable: false),
                    ContainerId = table.Column<string>(type: "TEXT", nullable: true),
                    Role = table.Column<string>(type: "TEXT", nullable: true),
                    RoleEntitieIds = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Roles", x => x.id);
                });

            // content is a nullable BLOB, so a row may hold only the URL and metadata. dateCreated
            // is plain text rather than a DateTime. groupingByDate is a required REAL.
            migrationBuilder.CreateTable(
                name: "Screenshots",
                columns: table => new
                {
                    id = table.Column<string>(type: "TEXT", nullable: false),
                    absoluteUrl = table.Column<string>(type: "TEXT", nullable: true),
                    content = table.Column<byte[]>(type: "BLOB", nullable: true),
                    dateCreated = table.Column<string>(type: "TEXT", nullable: true),
                    groupingByDate = table.Column<double>(type: "REAL", nullable: false),
                    entryId = table.Column<string>(type: "TEXT", nullable: true),
                    name = table.Column<string>(type: "TEXT", nullable: true),
                    randomString = table.Column<string>(type: "TEXT", nullable: true),
                    signature = table.Column<string>(type: "TEXT", nullable: true),
                    workspaceId = table.Column<string>(type: "TEXT", nullable: true),
                    resolution = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Screenshots", x => x.id);
                });

            migrationBuilder.CreateTable(
                name: "StopEntryDatas",
                columns: table => new
                {
                    id = table.Column<string>(type: "TEXT", nullable: false),
                    EntryId = table.Column<string>(type: "TEXT", nullable: true),
                    WorkspaceId = table.Column<string>(type: "TEXT", nullable: true),
                    UserId = table.Column<string>(type: "TEXT", nullable: true),
                    EndTime = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_StopEntryDatas", x => x.id);
                });

            // This table must exist before UserSettings, whose foreign key points here.
            migrationBuilder.CreateTable(
                name: "SummaryReportSettings",
                columns: table => new
                {
                    id = table.Column<string>(type: "TEXT", nullable: false),
                    group = table.Column<string>(type: "TEXT", nullable: true),
                    subgroup = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SummaryReportSettings", x => x.id);
                });

            migrationBuilder.CreateTable(
                name: "Tags",
                columns: table => new
                {
                    id = table.Column<string>(type: "TEXT", nullable: false),
                    archived = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsChecked = table.Column<bool>(type: "INTEGER", nullable: false),
                    name = table.Column<string>(type: "TEXT", nullable: true),
                    SaveOperation = table.Column<int>(type: "INTEGER", nullable: false),
                    workspaceId = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Tags", x => x.id);
                });

            migrationBuilder.CreateTable(
                name: "Tasks",
                columns: table => new
                {
                    id = table.Column<string>(type: "TEXT", nullable: false),
                    assigneeIds = table.Column<string>(type: "TEXT", nullable: true),
                    billable = table.Column<bool>(type: "INTEGER", nullable: false),
                    favorite = table.Column<bool>(type: "INTEGER", nullable: false),
                    NeedsFavoriteUpdate = table.Column<bool>(type: "INTEGER", nullable: false),
                    name = table.Column<string>(type: "TEXT", nullable: true),
                    projectId = table.Column<string>(type: "TEXT", nullable: true),
                    SaveOperation = table.Column<int>(type: "INTEGER", nullable: false),
                    status = table.Column<string>(type: "TEXT", nullable: true),
                    estimate = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Tasks", x => x.id);
                });

            // Start is NOT NULL but End is nullable, so a row may have a start and no end.
            // DateTime values are stored as text with no offset, and SQL comparisons on Start or
            // End are string comparisons. They order correctly only while every value uses the
            // provider's format. TagsCount and CustomFieldRequestsCount are plain integers. The
            // database does not keep them in step with TimeEntryTags or CustomFieldRequests, so
            // whatever changes those rows must update the counts too.
            migrationBuilder.CreateTable(
                name: "TimeEntries",
                columns: table => new
                {
                    id = table.Column<string>(type: "TEXT", nullable: false),
                    ContainerId = table.Column<string>(type: "TEXT", nullable: true),
                    UserId = table.Column<string>(type: "TEXT", nullable: true),
                    WorkspaceId = table.Column<string>(type: "TEXT", nullable: true),
                    ProjectId = table.Column<string>(type: "TEXT", nullable: true),
                    TaskId = table.Column<string>(type: "TEXT", nullable: true),
                    ApprovalRequestId = table.Column<string>(type: "TEXT", nullable: true),
                    Billable = table.Column<bool>(type: "INTEGER", nullable: false),
                    Description = table.Column<string>(type: "TEXT", nullable: true),
                    TrackingItemId = table.Column<string>(type: "TEXT", nullable: true),
                    HasMissingRequiredFields = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsLocked = table.Column<bool>(type: "INTEGER", nullable: false),
                    SaveOperation = table.Column<int>(type: "INTEGER", nullable: false),
                    IsEntityArchived = table.Column<bool>(type: "INTEGER", nullable: false),
                    Duration = table.Column<string>(type: "TEXT", nullable: true),
                    End = table.Column<DateTime>(type: "TEXT", nullable: true),
                    Start = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Type = table.Column<string>(type: "TEXT", nullable: true),
                    TagsCount = table.Column<int>(type: "INTEGER", nullable: false),
                    CustomFieldRequestsCount = table.Column<int>(type: "INTEGER", nullable: false),
                    TimeZone = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // The primary key is the only index on this table. Filters on WorkspaceId,
                    // UserId, ProjectId or Start scan every row.
                    table.PrimaryKey("PK_TimeEntries", x => x.id);
                });

            // This is the only table without an id column. Both columns are NOT NULL because they
            // form the key.
            migrationBuilder.CreateTable(
                name: "TimeEntryTags",
                columns: table => new
                {
                    TagId = table.Column<string>(type: "TEXT", nullable: false),
                    TimeEntryId = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // The composite key puts TimeEntryId first. Its backing unique index therefore
                    // serves lookups by entry, or by entry and tag, but not lookups by TagId
                    // alone. A repeated (entry, tag) pair is rejected. There are no foreign keys
                    // here: rows may name entries or tags that do not exist, and deleting a time
                    // entry or tag leaves its rows in place.
                    table.PrimaryKey("PK_TimeEntryTags", x => new { x.TimeEntryId, x.TagId });
                });

            // Every column except id and UserId is NOT NULL. The minute and time settings are
            // plain integers with no bounds, so the database does not reject 0 or negative values.
            migrationBuilder.CreateTable(
                name: "TimeTrackingSettings",
                columns: table => new
                {
                    id = table.Column<string>(type: "TEXT", nullable: false),
                    UserId = table.Column<string>(type: "TEXT", nullable: true),
                    StartTimerWhenAppStarts = table.Column<bool>(type: "INTEGER", nullable: false),
                    AutoStopTimerLock = table.Column<bool>(type: "INTEGER", nullable: false),
                    AutoStopTimerSleep = table.Column<bool>(type: "INTEGER", nullable: false),
                    AutoStopTimerShutDown = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsReminderOn = table.Column<bool>(type: "INTEGER", nullable: false),
                    RemindMeEveryXMinutes = table.Column<int>(type: "INTEGER", nullable: false),
                    StartRemindingMeAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    StopRemindingMeAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    RemindMeOnFriday = table.Column<bool>(type: "INTEGER", nullable: false),
                    RemindMeOnMonday = table.Column<bool>(type: "INTEGER", nullable: false),
                    RemindMeOnSaturday = table.Column<bool>(type: "INTEGER", nullable: false),
                    RemindMeOnSunday = table.Column<bool>(type: "INTEGER", nullable: false),
                    RemindMeOnThursday = table.Column<bool>(type: "INTEGER", nullable: false),
                    RemindMeOnTuesday = table.Column<bool>(type: "INTEGER", nullable: false),
                    RemindMeOnWednesday = table.Column<bool>(type: "INTEGER", nullable: false),
                    ShutDownReminderServiceForUpdate = table.Column<bool>(type: "INTEGER", nullable: false),
                    PomodoroBreakTime = table.Column<int>(type: "INTEGER", nullable: false),
                    PomodoroTimerEnabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    PomodoroTimerTime = table.Column<int>(type: "INTEGER", nullable: false),
                    IdleDetectionEnabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    IdleDetectionMinimum = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_TimeTrackingSettings", x => x.id);
                });

            // userId has no unique index, so one user can have several rows.
            migrationBuilder.CreateTable(
                name: "Tokens",
                columns: table => new
                {
                    id = table.Column<string>(type: "TEXT", nullable: false),
                    userId = table.Column<string>(type: "TEXT", nullable: true),
                    token = table.Column<string>(type: "TEXT", nullable: true),
                    refreshToken = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Tokens", x => x.id);
                });

            // WorkspaceSettingsId has no foreign key to WorkspaceSettings, so a workspace may
            // point at a settings id that has no row. Memberships is stored as TEXT in the row.
            migrationBuilder.CreateTable(
                name: "Workspaces",
                columns: table => new
                {
                    id = table.Column<string>(type: "TEXT", nullable: false),
                    ContainerId = table.Column<string>(type: "TEXT", nullable: true),
                    WorkspaceSettingsId = table.Column<string>(type: "TEXT", nullable: true),
                    AccessEnabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    FeatureSubscriptionType = table.Column<string>(type: "TEXT", nullable: true),
                    CakeOrganizationId = table.Column<string>(type: "TEXT", nullable: true),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    Reason = table.Column<string>(type: "TEXT", nullable: true),
                    OnSubdomain = table.Column<bool>(type: "INTEGER", nullable: false),
                    SubdomainEnabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    SubdomainName = table.Column<string>(type: "TEXT", nullable: true),
                    Memberships = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Workspaces", x => x.id);
                });

            // LockTimeEntries is the only nullable non-text column; every boolean switch is NOT
            // NULL.
            migrationBuilder.CreateTable(
                name: "WorkspaceSettings",
                columns: table => new
                {
                    id = table.Column<string>(type: "TEXT", nullable: false),
                    ActiveBillableHours = table.Column<bool>(type: "INTEGER", nullable: false),
                    ApprovalEnabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    ApprovalPeriod = table.Column<string>(type: "TEXT", nullable: true),
                    BreaksEnabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    DefaultBreakProjectId = table.Column<string>(type: "TEXT", nullable: true),
                    DefaultBreakTaskId = table.Column<string>(type: "TEXT", nullable: true),
                    ProjectGroupingLabel = table.Column<string>(type: "TEXT", nullable: true),
                    ProjectLabel = table.Column<string>(type: "TEXT", nullable: true),
                    TaskLabel = table.Column<string>(type: "TEXT", nullable: true),
                    WhoCanCreateProjectsAndClients = table.Column<string>(type: "TEXT", nullable: true),
                    WhoCanCreateTags = table.Column<string>(type: "TEXT", nullable: true),
                    WhoCanCreateTasks = table.Column<string>(type: "TEXT", nullable: true),
                    DecimalFormat = table.Column<bool>(type: "INTEGER", nullable: false),
                    DefaultBillableProjects = table.Column<bool>(type: "INTEGER", nullable: false),
                    ForceDescription = table.Column<bool>(type: "INTEGER", nullable: false),
                    ForceProjects = table.Column<bool>(type: "INTEGER", nullable: false),
                    ForceTags = table.Column<bool>(type: "INTEGER", nullable: false),
                    ForceTasks = table.Column<bool>(type: "INTEGER", nullable: false),
                    HighResolutionScreenshots = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsProjectPublicByDefault = table.Column<bool>(type: "INTEGER", nullable: false),
                    LockTimeEntries = table.Column<DateTime>(type: "TEXT", nullable: true),
                    MultiFactorEnabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    NumberFormat = table.Column<string>(type: "TEXT", nullable: true),
                    OnlyAdminsCanChangeBillableStatus = table.Column<bool>(type: "INTEGER", nullable: false),
                    OnlyAdminsCreateProject = table.Column<bool>(type: "INTEGER", nullable: false),
                    OnlyAdminsCreateTag = table.Column<bool>(type: "INTEGER", nullable: false),
                    OnlyAdminsCreateTask = table.Column<bool>(type: "INTEGER", nullable: false),
                    ProjectFavorites = table.Column<bool>(type: "INTEGER", nullable: false),
                    ScreenshotsEnabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    TaskBillableEnabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    TimeOffActive = table.Column<bool>(type: "INTEGER", nullable: false),
                    RegularUserCanSeeOtherUsersTimeOff = table.Column<bool>(type: "INTEGER", nullable: false),
                    TimeTrackingMode = table.Column<string>(type: "TEXT", nullable: true),
                    WorkingDays = table.Column<string>(type: "TEXT", nullable: true),
                    TrackTimeDownToSecond = table.Column<bool>(type: "INTEGER", nullable: false),
                    TimeViewMode = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_WorkspaceSettings", x => x.id);
                });

            migrationBuilder.CreateTable(
                name: "UserSettings",
                columns: table => new
                {
                    id = table.Column<string>(type: "TEXT", nullable: false),
                    dateFormat = table.Column<string>(type: "TEXT", nullable: true),
                    groupSimilarEntriesDisabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    multiFactorEnabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    myStartOfDay = table.Column<string>(type: "TEXT", nullable: true),
                    timeFormat = table.Column<string>(type: "TEXT", nullable: true),
                    timeTrackingManual = table.Column<bool>(type: "INTEGER", nullable: false),
                    timeZone = table.Column<string>(type: "TEXT", nullable: true),
                    weekStart = table.Column<string>(type: "TEXT", nullable: true),
                    sendNewsletter = table.Column<bool>(type: "INTEGER", nullable: false),
                    weeklyUpdates = table.Column<bool>(type: "INTEGER", nullable: false),
                    longRunning = table.Column<bool>(type: "INTEGER", nullable: false),
                    scheduledReports = table.Column<bool>(type: "INTEGER", nullable: false),
                    approval = table.Column<bool>(type: "INTEGER", nullable: false),
                    pto = table.Column<bool>(type: "INTEGER", nullable: false),
                    alerts = table.Column<bool>(type: "INTEGER", nullable: false),
                    reminders = table.Column<bool>(type: "INTEGER", nullable: false),
                    onboarding = table.Column<bool>(type: "INTEGER", nullable: false),
                    invoiceReminders = table.Column<bool>(type: "INTEGER", nullable: false),
                    isCompactViewOn = table.Column<bool>(type: "INTEGER", nullable: false),
                    dashboardSelection = table.Column<string>(type: "TEXT", nullable: true),
                    dashboardViewType = table.Column<string>(type: "TEXT", nullable: true),
                    dashboardPinToTop = table.Column<bool>(type: "INTEGER", nullable: false),
                    projectListCollapse = table.Column<int>(type: "INTEGER", nullable: true),
                    collapseAllProjectLists = table.Column<bool>(type: "INTEGER", nullable: false),
                    darkTheme = table.Column<bool>(type: "INTEGER", nullable: false),
                    projectPickerSpecialFilter = table.Column<bool>(type: "INTEGER", nullable: false),
                    lang = table.Column<string>(type: "TEXT", nullable: true),
                    scheduling = table.Column<bool>(type: "INTEGER", nullable: false),
                    showOnlyWorkingDays = table.Column<bool>(type: "INTEGER", nullable: false),
                    theme = table.Column<string>(type: "TEXT", nullable: true),
                    summaryReportSettingsid = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_UserSettings", x => x.id);
                    // This is the only enforced link into SummaryReportSettings. No onDelete is
                    // given, so the action is NoAction. With foreign key enforcement on, deleting
                    // a SummaryReportSettings row that a UserSettings row still points at fails;
                    // it neither cascades nor clears the column. The column is nullable, so a
                    // UserSettings row without report settings is valid.
                    table.ForeignKey(
                        name: "FK_UserSettings_SummaryReportSettings_summaryReportSettingsid",
                        column: x => x.summaryReportSettingsid,
                        principalTable: "SummaryReportSettings",
                        principalColumn: "id");
                });

            // Users is created after UserSettings, and UserSettings after SummaryReportSettings,
            // because each foreign key names a table that must already exist. If these creations
            // are reordered, keep this chain intact.
            migrationBuilder.CreateTable(
                name: "Users",
                columns: table => new
                {
                    id = table.Column<string>(type: "TEXT", nullable: false),
                    email = table.Column<string>(type: "TEXT", nullable: true),
                    isAdmin = table.Column<bool>(type: "INTEGER", nullable: false),
                    isProjectManager = table.Column<bool>(type: "INTEGER", nullable: false),
                    name = table.Column<string>(type: "TEXT", nullable: true),
                    profilePicture = table.Column<string>(type: "TEXT", nullable: true),
                    settingsid = table.Column<string>(type: "TEXT", nullable: true),
                    status = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Users", x => x.id);
                    // Users.settingsid may be null, but a non-null value must match an existing
                    // UserSettings.id. Deleting a UserSettings row that a user still references is
                    // rejected rather than cascaded, so clear or delete the Users row first.
                    table.ForeignKey(
                        name: "FK_Users_UserSettings_settingsid",
                        column: x => x.settingsid,
                        principalTable: "UserSettings",
                        principalColumn: "id");
                });

            // SQLite does not index foreign key columns on its own. Without this index, each
            // delete in UserSettings would scan Users to check the key, and joins from users to
            // their settings would scan as well.
            migrationBuilder.CreateIndex(
                name: "IX_Users_settingsid",
                table: "Users",
                column: "settingsid");

            // Same reason as the Users index: lookups from UserSettings by report settings, and
            // the key check when a SummaryReportSettings row is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_UserSettings_summaryReportSettingsid",
                table: "UserSettings",
                column: "summaryReportSettingsid");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Removes every table created by Up, together with all data in them. Only the order of
            // the Users, UserSettings and SummaryReportSettings drops matters.
            migrationBuilder.DropTable(
                name: "AppConfigs");

            migrationBuilder.DropTable(
                name: "AppUpdateInfos");

            migrationBuilder.DropTable(
                name: "AutoTrackerItems");

            migrationBuilder.DropTable(
                name: "Boots");

            migrationBuilder.DropTable(
                name: "Clients");

            migrationBuilder.DropTable(
                name: "Containers");

            migrationBuilder.DropTable(
                name: "Currencies");

            migrationBuilder.DropTable(
                name: "CustomFieldProjectDefaultValues");

            migrationBuilder.DropTable(
                name: "CustomFieldRequests");

            migrationBuilder.DropTable(
                name: "CustomFields");

            migrationBuilder.DropTable(
                name: "DataAnalytics");

            migrationBuilder.DropTable(
                name: "DomainInfos");

            migrationBuilder.DropTable(
                name: "GeneralSettings");

            migrationBuilder.DropTable(
                name: "LocalAccountSettings");

            migrationBuilder.DropTable(
                name: "LocalAutoTrackerSettings");

            migrationBuilder.DropTable(
                name: "LocalUserWorkspaceSettings");

            migrationBuilder.DropTable(
                name: "NotSyncTimeEntries");

            migrationBuilder.DropTable(
                name: "OfflineSurveyData");

            migrationBuilder.DropTable(
                name: "Permissions");

            migrationBuilder.DropTable(
                name: "PomodoroBreakEntries");

            migrationBuilder.DropTable(
                name: "Projects");

            migrationBuilder.DropTable(
                name: "Roles");

            migrationBuilder.DropTable(
                name: "Screenshots");

            migrationBuilder.DropTable(
                name: "StopEntryDatas");

            migrationBuilder.DropTable(
                name: "Tags");

            migrationBuilder.DropTable(
                name: "Tasks");

            migrationBuilder.DropTable(
                name: "TimeEntries");

            migrationBuilder.DropTable(
                name: "TimeEntryTags");

            migrationBuilder.DropTable(
                name: "TimeTrackingSettings");

            migrationBuilder.DropTable(
                name: "Tokens");

            // Users is dropped before UserSettings, and UserSettings before SummaryReportSettings,
            // the reverse of creation. When foreign keys are enforced, SQLite first deletes a
            // parent table's rows as it drops it, and that fails while child rows still reference
            // them. The tables without foreign keys can be dropped in any order.
            migrationBuilder.DropTable(
                name: "Users");

            migrationBuilder.DropTable(
                name: "Workspaces");

            migrationBuilder.DropTable(
                name: "WorkspaceSettings");

            // This must come after the Users drop and before SummaryReportSettings; see the note
            // on Users. Dropping a table also removes its indexes, so
            // IX_UserSettings_summaryReportSettingsid needs no separate DropIndex.
            migrationBuilder.DropTable(
                name: "UserSettings");

            migrationBuilder.DropTable(
                name: "SummaryReportSettings");
        }
    }
}
