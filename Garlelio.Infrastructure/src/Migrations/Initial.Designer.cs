using Garlelio.Infrastructure.Repositories.Base;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Garlelio.Infrastructure.Migrations;

[DbContext(typeof(AppDbContext))]
[Migration("20251223131611_Initial")]
public partial class Initial : Migration
{
    /// <inheritdoc />
    protected override void BuildTargetModel(ModelBuilder modelBuilder)
    {
#pragma warning disable 612, 618
        modelBuilder.HasAnnotation("ProductVersion", "10.0.15");

        modelBuilder.Entity("Garlelio.Infrastructure.Models.BootDataDb", b =>
            {
                b.Property<string>("id")
                    .HasColumnType("TEXT");

                b.Property<string>("ApiUrl")
                    .HasColumnType("TEXT");

                b.Property<string>("CakeAccountApiEndpoint")
                    .HasColumnType("TEXT");

                b.Property<string>("CakeAccountWebUrl")
                    .HasColumnType("TEXT");

                b.Property<string>("DataCenters")
                    .HasColumnType("TEXT");

                b.Property<string>("Endpoint")
                    .HasColumnType("TEXT");

                b.Property<string>("FrontendBaseUrl")
                    .HasColumnType("TEXT");

                b.Property<string>("FrontendUrl")
                    .HasColumnType("TEXT");

                b.Property<string>("ScreenShotsEndpoint")
                    .HasColumnType("TEXT");

                b.Property<bool>("SelfHosted")
                    .HasColumnType("INTEGER");

                b.Property<string>("SocketUrl")
                    .HasColumnType("TEXT");

                b.Property<string>("TargetDatacenter")
                    .HasColumnType("TEXT");

                b.Property<string>("Version")
                    .HasColumnType("TEXT");

                b.Property<string>("WebsocketEndpoint")
                    .HasColumnType("TEXT");

                b.Property<string>("WindowsEndpoint")
                    .HasColumnType("TEXT");

                b.Property<string>("WriteEndpoint")
                    .HasColumnType("TEXT");

                b.HasKey("id");

                b.ToTable("Boots");
            });

        modelBuilder.Entity("Garlelio.Infrastructure.Models.CurrencyDb", b =>
            {
                b.Property<string>("id")
                    .HasColumnType("TEXT");

                b.Property<string>("Code")
                    .HasColumnType("TEXT");

                b.Property<string>("ContainerId")
                    .HasColumnType("TEXT");

                b.HasKey("id");

                b.ToTable("Currencies");
            });

        modelBuilder.Entity("Garlelio.Infrastructure.Models.CustomFieldDb", b =>
            {
                b.Property<string>("id")
                    .HasColumnType("TEXT");

                b.PrimitiveCollection<string>("AllowedValues")
                    .HasColumnType("TEXT");

                b.Property<string>("ContainerId")
                    .HasColumnType("TEXT");

                b.Property<string>("Description")
                    .HasColumnType("TEXT");

                b.Property<string>("Name")
                    .HasColumnType("TEXT");

                b.Property<bool>("OnlyAdminCanEdit")
                    .HasColumnType("INTEGER");

                b.Property<string>("Placeholder")
                    .HasColumnType("TEXT");

                b.Property<bool>("Required")
                    .HasColumnType("INTEGER");

                b.Property<string>("Status")
                    .HasColumnType("TEXT");

                b.Property<string>("Type")
                    .HasColumnType("TEXT");

                b.Property<bool>("WorkspaceDefaultValueIsRequired")
                    .HasColumnType("INTEGER");

                b.Property<string>("WorkspaceDefaultValueType")
                    .HasColumnType("TEXT");

                b.Property<string>("WorkspaceDefaultValueValue")
                    .HasColumnType("TEXT");

                b.HasKey("id");

                b.ToTable("CustomFields");
            });

        modelBuilder.Entity("Garlelio.Infrastructure.Models.CustomFieldProjectDefaultValueDb", b =>
            {
                b.Property<string>("id")
                    .HasColumnType("TEXT");

                b.Property<string>("CustomFieldId")
                    .HasColumnType("TEXT");

                b.Property<string>("ProjectId")
                    .HasColumnType("TEXT");

                b.Property<string>("Status")
                    .HasColumnType("TEXT");

                b.Property<bool>("ValueIsRequired")
                    .HasColumnType("INTEGER");

                b.Property<string>("ValueType")
                    .HasColumnType("TEXT");

                b.Property<string>("ValueValue")
                    .HasColumnType("TEXT");

                b.HasKey("id");

                b.ToTable("CustomFieldProjectDefaultValues");
            });

        modelBuilder.Entity("Garlelio.Infrastructure.Models.CustomFieldRequestDb", b =>
            {
                b.Property<string>("id")
                    .HasColumnType("TEXT");

                b.Property<string>("CustomFieldId")
                    .HasColumnType("TEXT");

                b.Property<bool>("IsValueRequired")
                    .HasColumnType("INTEGER");

                b.Property<string>("Name")
                    .HasColumnType("TEXT");

                b.Property<string>("SourceType")
                    .HasColumnType("TEXT");

                b.Property<string>("TimeEntryId")
                    .HasColumnType("TEXT");

                b.Property<string>("Type")
                    .HasColumnType("TEXT");

                b.Property<string>("ValueType")
                    .HasColumnType("TEXT");

                b.Property<string>("ValueValue")
                    .HasColumnType("TEXT");

                b.HasKey("id");

                b.ToTable("CustomFieldRequests");
            });

        modelBuilder.Entity("Garlelio.Infrastructure.Models.GarlelioContainerDb", b =>
            {
                b.Property<string>("id")
                    .HasColumnType("TEXT");

                b.Property<int>("AllEntriesCount")
                    .HasColumnType("INTEGER");

                b.Property<string>("DurationMap")
                    .HasColumnType("TEXT");

                b.Property<string>("PeriodStatusMap")
                    .HasColumnType("TEXT");

                b.Property<string>("UserId")
                    .HasColumnType("TEXT");

                b.Property<string>("WeekStatusMap")
                    .HasColumnType("TEXT");

                b.Property<string>("WorkCapacity")
                    .HasColumnType("TEXT");

                b.HasKey("id");

                b.ToTable("Containers");
            });

        modelBuilder.Entity("Garlelio.Infrastructure.Models.GarlelioProjectDb", b =>
            {
                b.Property<string>("id")
                    .HasColumnType("TEXT");

                b.Property<bool>("Archived")
                    .HasColumnType("INTEGER");

                b.Property<bool>("Billable")
                    .HasColumnType("INTEGER");

                b.Property<string>("ClientId")
                    .HasColumnType("TEXT");

                b.Property<string>("ClientName")
                    .HasColumnType("TEXT");

                b.Property<string>("Color")
                    .HasColumnType("TEXT");

                b.Property<string>("ContainerId")
                    .HasColumnType("TEXT");

                b.Property<string>("Duration")
                    .HasColumnType("TEXT");

                b.Property<bool>("Favorite")
                    .HasColumnType("INTEGER");

                b.Property<string>("GroupName")
                    .HasColumnType("TEXT");

                b.Property<bool>("IsInFavoritesSection")
                    .HasColumnType("INTEGER");

                b.Property<bool>("IsPublic")
                    .HasColumnType("INTEGER");

                b.Property<string>("Name")
                    .HasColumnType("TEXT");

                b.Property<bool>("NeedsFavoriteUpdate")
                    .HasColumnType("INTEGER");

                b.Property<string>("Note")
                    .HasColumnType("TEXT");

                b.Property<bool>("PermissionDenied")
                    .HasColumnType("INTEGER");

                b.Property<int>("SaveOperation")
                    .HasColumnType("INTEGER");

                b.Property<int>("TasksCount")
                    .HasColumnType("INTEGER");

                b.Property<bool>("Template")
                    .HasColumnType("INTEGER");

                b.Property<string>("WorkspaceId")
                    .HasColumnType("TEXT");

                b.HasKey("id");

                b.ToTable("Projects");
            });

        modelBuilder.Entity("Garlelio.Infrastructure.Models.NotSyncTimeEntryDb", b =>
            {
                b.Property<string>("id")
                    .HasColumnType("TEXT");

                b.Property<string>("ApprovalRequestId")
                    .HasColumnType("TEXT");

                b.Property<bool>("Billable")
                    .HasColumnType("INTEGER");

                b.Property<string>("CustomFieldRequests")
                    .HasColumnType("TEXT");

                b.Property<string>("Description")
                    .HasColumnType("TEXT");

                b.Property<string>("Duration")
                    .HasColumnType("TEXT");

                b.Property<DateTime?>("End")
                    .HasColumnType("TEXT");

                b.Property<bool>("HasMissingRequiredFields")
                    .HasColumnType("INTEGER");

                b.Property<bool>("IsEntityArchived")
                    .HasColumnType("INTEGER");

                b.Property<bool>("IsLocked")
                    .HasColumnType("INTEGER");

                b.Property<string>("Project")
                    .HasColumnType("TEXT");

                b.Property<string>("ProjectId")
                    .HasColumnType("TEXT");

                b.Property<int>("SaveOperation")
                    .HasColumnType("INTEGER");

                b.Property<DateTime>("Start")
                    .HasColumnType("TEXT");

                b.Property<string>("Tags")
                    .HasColumnType("TEXT");

                b.Property<string>("TaskId")
                    .HasColumnType("TEXT");

                b.Property<string>("TimeZone")
                    .HasColumnType("TEXT");

                b.Property<string>("TrackingItemId")
                    .HasColumnType("TEXT");

                b.Property<string>("Type")
                    .HasColumnType("TEXT");

                b.Property<string>("UserId")
                    .HasColumnType("TEXT");

                b.Property<string>("WorkspaceId")
                    .HasColumnType("TEXT");

                b.HasKey("id");

                b.ToTable("NotSyncTimeEntries");
            });

        modelBuilder.Entity("Garlelio.Infrastructure.Models.RoleDb", b =>
            {
                b.Property<string>("id")
                    .HasColumnType("TEXT");

                b.Property<string>("ContainerId")
                    .HasColumnType("TEXT");

                b.Property<string>("Role")
                    .HasColumnType("TEXT");

                b.PrimitiveCollection<string>("RoleEntitieIds")
                    .HasColumnType("TEXT");

                b.HasKey("id");

                b.ToTable("Roles");
            });

        modelBuilder.Entity("Garlelio.Infrastructure.Models.TimeEntryDb", b =>
            {
                b.Property<string>("id")
                    .HasColumnType("TEXT");

                b.Property<string>("ApprovalRequestId")
                    .HasColumnType("TEXT");

                b.Property<bool>("Billable")
                    .HasColumnType("INTEGER");

                b.Property<string>("ContainerId")
                    .HasColumnType("TEXT");

                b.Property<int>("CustomFieldRequestsCount")
                    .HasColumnType("INTEGER");

                b.Property<string>("Description")
                    .HasColumnType("TEXT");

                b.Property<string>("Duration")
                    .HasColumnType("TEXT");

                b.Property<DateTime?>("End")
                    .HasColumnType("TEXT");

                b.Property<bool>("HasMissingRequiredFields")
                    .HasColumnType("INTEGER");

                b.Property<bool>("IsEntityArchived")
                    .HasColumnType("INTEGER");

                b.Property<bool>("IsLocked")
                    .HasColumnType("INTEGER");

                b.Property<string>("ProjectId")
                    .HasColumnType("TEXT");

                b.Property<int>("SaveOperation")
                    .HasColumnType("INTEGER");

                b.Property<DateTime>("Start")
                    .HasColumnType("TEXT");

                b.Property<int>("TagsCount")
                    .HasColumnType("INTEGER");

                b.Property<string>("TaskId")
                    .HasColumnType("TEXT");

                b.Property<string>("TimeZone")
                    .HasColumnType("TEXT");

                b.Property<string>("TrackingItemId")
                    .HasColumnType("TEXT");

                b.Property<string>("Type")
                    .HasColumnType("TEXT");

                b.Property<string>("UserId")
                    .HasColumnType("TEXT");

                b.Property<string>("WorkspaceId")
                    .HasColumnType("TEXT");

                b.HasKey("id");

                b.ToTable("TimeEntries");
            });

        modelBuilder.Entity("Garlelio.Infrastructure.Models.TimeEntryTagDb", b =>
            {
                b.Property<string>("TimeEntryId")
                    .HasColumnType("TEXT");

                b.Property<string>("TagId")
                    .HasColumnType("TEXT");

                b.HasKey("TimeEntryId", "TagId");

                b.ToTable("TimeEntryTags");
            });

        modelBuilder.Entity("Garlelio.Infrastructure.Models.WorkspaceDb", b =>
            {
                b.Property<string>("id")
                    .HasColumnType("TEXT");

                b.Property<bool>("AccessEnabled")
                    .HasColumnType("INTEGER");

                b.Property<string>("CakeOrganizationId")
                    .HasColumnType("TEXT");

                b.Property<string>("ContainerId")
                    .HasColumnType("TEXT");

                b.Property<string>("FeatureSubscriptionType")
                    .HasColumnType("TEXT");

                b.PrimitiveCollection<string>("Memberships")
                    .HasColumnType("TEXT");

                b.Property<string>("Name")
                    .HasColumnType("TEXT");

                b.Property<bool>("OnSubdomain")
                    .HasColumnType("INTEGER");

                b.Property<string>("Reason")
                    .HasColumnType("TEXT");

                b.Property<bool>("SubdomainEnabled")
                    .HasColumnType("INTEGER");

                b.Property<string>("SubdomainName")
                    .HasColumnType("TEXT");

                b.Property<string>("WorkspaceSettingsId")
                    .HasColumnType("TEXT");

                b.HasKey("id");

                b.ToTable("Workspaces");
            });

        modelBuilder.Entity("Garlelio.Infrastructure.Models.WorkspaceSettingsDb", b =>
            {
                b.Property<string>("id")
                    .HasColumnType("TEXT");

                b.Property<bool>("ActiveBillableHours")
                    .HasColumnType("INTEGER");

                b.Property<bool>("ApprovalEnabled")
                    .HasColumnType("INTEGER");

                b.Property<string>("ApprovalPeriod")
                    .HasColumnType("TEXT");

                b.Property<bool>("BreaksEnabled")
                    .HasColumnType("INTEGER");

                b.Property<bool>("DecimalFormat")
                    .HasColumnType("INTEGER");

                b.Property<bool>("DefaultBillableProjects")
                    .HasColumnType("INTEGER");

                b.Property<string>("DefaultBreakProjectId")
                    .HasColumnType("TEXT");

                b.Property<string>("DefaultBreakTaskId")
                    .HasColumnType("TEXT");

                b.Property<bool>("ForceDescription")
                    .HasColumnType("INTEGER");

                b.Property<bool>("ForceProjects")
                    .HasColumnType("INTEGER");

                b.Property<bool>("ForceTags")
                    .HasColumnType("INTEGER");

                b.Property<bool>("ForceTasks")
                    .HasColumnType("INTEGER");

                b.Property<bool>("HighResolutionScreenshots")
                    .HasColumnType("INTEGER");

                b.Property<bool>("IsProjectPublicByDefault")
                    .HasColumnType("INTEGER");

                b.Property<DateTime?>("LockTimeEntries")
                    .HasColumnType("TEXT");

                b.Property<bool>("MultiFactorEnabled")
                    .HasColumnType("INTEGER");

                b.Property<string>("NumberFormat")
                    .HasColumnType("TEXT");

                b.Property<bool>("OnlyAdminsCanChangeBillableStatus")
                    .HasColumnType("INTEGER");

                b.Property<bool>("OnlyAdminsCreateProject")
                    .HasColumnType("INTEGER");

                b.Property<bool>("OnlyAdminsCreateTag")
                    .HasColumnType("INTEGER");

                b.Property<bool>("OnlyAdminsCreateTask")
                    .HasColumnType("INTEGER");

                b.Property<bool>("ProjectFavorites")
                    .HasColumnType("INTEGER");

                b.Property<string>("ProjectGroupingLabel")
                    .HasColumnType("TEXT");

                b.Property<string>("ProjectLabel")
                    .HasColumnType("TEXT");

                b.Property<bool>("RegularUserCanSeeOtherUsersTimeOff")
                    .HasColumnType("INTEGER");

                b.Property<bool>("ScreenshotsEnabled")
                    .HasColumnType("INTEGER");

                b.Property<bool>("TaskBillableEnabled")
                    .HasColumnType("INTEGER");

                b.Property<string>("TaskLabel")
                    .HasColumnType("TEXT");

                b.Property<bool>("TimeOffActive")
                    .HasColumnType("INTEGER");

                b.Property<string>("TimeTrackingMode")
                    .HasColumnType("TEXT");

                b.Property<string>("TimeViewMode")
                    .HasColumnType("TEXT");

                b.Property<bool>("TrackTimeDownToSecond")
                    .HasColumnType("INTEGER");

                b.Property<string>("WhoCanCreateProjectsAndClients")
                    .HasColumnType("TEXT");

                b.Property<string>("WhoCanCreateTags")
                    .HasColumnType("TEXT");

                b.Property<string>("WhoCanCreateTasks")
                    .HasColumnType("TEXT");

                b.PrimitiveCollection<string>("WorkingDays")
                    .HasColumnType("TEXT");

                b.HasKey("id");

                b.ToTable("WorkspaceSettings");
            });

        modelBuilder.Entity("Garlelio.Shared.Model.AppConfigKeyValue", b =>
            {
                b.Property<string>("id")
                    .HasColumnType("TEXT");

                b.Property<string>("Key")
                    .HasColumnType("TEXT");

                b.Property<string>("Value")
                    .HasColumnType("TEXT");

                b.HasKey("id");

                b.ToTable("AppConfigs");
            });

        modelBuilder.Entity("Garlelio.Shared.Model.AppUpdateInfo", b =>
            {
                b.Property<string>("id")
                    .HasColumnType("TEXT");

                b.Property<string>("AppName")
                    .HasColumnType("TEXT");

                b.Property<string>("AppVersionInstalled")
                    .HasColumnType("TEXT");

                b.Property<string>("Description")
                    .HasColumnType("TEXT");

                b.Property<string>("DownloadLink")
                    .HasColumnType("TEXT");

                b.Property<string>("DownloadLocalPath")
                    .HasColumnType("TEXT");

                b.Property<string>("DownloadSignature")
                    .HasColumnType("TEXT");

                b.Property<bool>("IsCriticalUpdate")
                    .HasColumnType("INTEGER");

                b.Property<string>("MIMEType")
                    .HasColumnType("TEXT");

                b.Property<string>("OperatingSystemString")
                    .HasColumnType("TEXT");

                b.Property<DateTime>("PublicationDate")
                    .HasColumnType("TEXT");

                b.Property<string>("ReleaseNotesHtml")
                    .HasColumnType("TEXT");

                b.Property<string>("ReleaseNotesLink")
                    .HasColumnType("TEXT");

                b.Property<string>("ReleaseNotesSignature")
                    .HasColumnType("TEXT");

                b.Property<string>("ShortVersion")
                    .HasColumnType("TEXT");

                b.Property<string>("Title")
                    .HasColumnType("TEXT");

                b.Property<long>("UpdateSize")
                    .HasColumnType("INTEGER");

                b.Property<string>("Version")
                    .HasColumnType("TEXT");

                b.HasKey("id");

                b.ToTable("AppUpdateInfos");
            });

        modelBuilder.Entity("Garlelio.Shared.Model.Client", b =>
            {
                b.Property<string>("id")
                    .HasColumnType("TEXT");

                b.Property<int>("SaveOperation")
                    .HasColumnType("INTEGER");

                b.Property<string>("address")
                    .HasColumnType("TEXT");

                b.Property<bool>("archived")
                    .HasColumnType("INTEGER");

                b.Property<string>("currencyId")
                    .HasColumnType("TEXT");

                b.Property<string>("email")
                    .HasColumnType("TEXT");

                b.Property<string>("name")
                    .HasColumnType("TEXT");

                b.Property<string>("note")
                    .HasColumnType("TEXT");

                b.Property<string>("workspaceId")
                    .HasColumnType("TEXT");

                b.HasKey("id");

                b.ToTable("Clients");
            });

        modelBuilder.Entity("Garlelio.Shared.Model.DataAnalytics", b =>
            {
                b.Property<string>("id")
                    .HasColumnType("TEXT");

                b.Property<string>("appVersion")
                    .HasColumnType("TEXT");

                b.Property<string>("event")
                    .HasColumnType("TEXT");

                b.Property<string>("eventTimeStamp")
                    .HasColumnType("TEXT");

                b.Property<string>("featureName")
                    .HasColumnType("TEXT");

                b.Property<string>("location")
                    .HasColumnType("TEXT");

                b.Property<string>("moduleName")
                    .HasColumnType("TEXT");

                b.Property<string>("networkType")
                    .HasColumnType("TEXT");

                b.Property<string>("osType")
                    .HasColumnType("TEXT");

                b.Property<string>("osVersion")
                    .HasColumnType("TEXT");

                b.Property<string>("platform")
                    .HasColumnType("TEXT");

                b.Property<string>("screenResolution")
                    .HasColumnType("TEXT");

                b.Property<string>("sessionId")
                    .HasColumnType("TEXT");

                b.Property<string>("userId")
                    .HasColumnType("TEXT");

                b.Property<string>("workspaceId")
                    .HasColumnType("TEXT");

                b.Property<int?>("wsUsers")
                    .HasColumnType("INTEGER");

                b.Property<int?>("wsUsersActivated")
                    .HasColumnType("INTEGER");

                b.Property<int?>("wsUsersDeactivated")
                    .HasColumnType("INTEGER");

                b.Property<int?>("wsUsersInvited")
                    .HasColumnType("INTEGER");

                b.HasKey("id");

                b.ToTable("DataAnalytics");
            });

        modelBuilder.Entity("Garlelio.Shared.Model.DomainInfo", b =>
            {
                b.Property<string>("id")
                    .HasColumnType("TEXT");

                b.Property<string>("ActiveWorkspaceId")
                    .HasColumnType("TEXT");

                b.Property<string>("BaseUrl")
                    .HasColumnType("TEXT");

                b.Property<string>("SubdomainName")
                    .HasColumnType("TEXT");

                b.HasKey("id");

                b.ToTable("DomainInfos");
            });

        modelBuilder.Entity("Garlelio.Shared.Model.GarlelioTag", b =>
            {
                b.Property<string>("id")
                    .HasColumnType("TEXT");

                b.Property<bool>("IsChecked")
                    .HasColumnType("INTEGER");

                b.Property<int>("SaveOperation")
                    .HasColumnType("INTEGER");

                b.Property<bool>("archived")
                    .HasColumnType("INTEGER");

                b.Property<string>("name")
                    .HasColumnType("TEXT");

                b.Property<string>("workspaceId")
                    .HasColumnType("TEXT");

                b.HasKey("id");

                b.ToTable("Tags");
            });

        modelBuilder.Entity("Garlelio.Shared.Model.GarlelioTask", b =>
            {
                b.Property<string>("id")
                    .HasColumnType("TEXT");

                b.Property<bool>("NeedsFavoriteUpdate")
                    .HasColumnType("INTEGER");

                b.Property<int>("SaveOperation")
                    .HasColumnType("INTEGER");

                b.PrimitiveCollection<string>("assigneeIds")
                    .HasColumnType("TEXT");

                b.Property<bool>("billable")
                    .HasColumnType("INTEGER");

                b.Property<string>("estimate")
                    .HasColumnType("TEXT");

                b.Property<bool>("favorite")
                    .HasColumnType("INTEGER");

                b.Property<string>("name")
                    .HasColumnType("TEXT");

                b.Property<string>("projectId")
                    .HasColumnType("TEXT");

                b.Property<string>("status")
                    .HasColumnType("TEXT");

                b.HasKey("id");

                b.ToTable("Tasks");
            });

        modelBuilder.Entity("Garlelio.Shared.Model.OfflineSurveyData", b =>
            {
                b.Property<string>("id")
                    .HasColumnType("TEXT");

                b.Property<string>("Models")
                    .HasColumnType("TEXT");

                b.Property<string>("PrimaryGoals")
                    .HasColumnType("TEXT");

                b.Property<string>("Sizes")
                    .HasColumnType("TEXT");

                b.Property<string>("WorkspaceId")
                    .HasColumnType("TEXT");

                b.HasKey("id");

                b.ToTable("OfflineSurveyData");
            });

        modelBuilder.Entity("Garlelio.Shared.Model.Permission", b =>
            {
                b.Property<string>("id")
                    .HasColumnType("TEXT");

                b.Property<string>("name")
                    .HasColumnType("TEXT");

                b.Property<string>("userId")
                    .HasColumnType("TEXT");

                b.HasKey("id");

                b.ToTable("Permissions");
            });

        modelBuilder.Entity("Garlelio.Shared.Model.PomodoroBreakEntry", b =>
            {
                b.Property<string>("id")
                    .HasColumnType("TEXT");

                b.Property<string>("UserId")
                    .HasColumnType("TEXT");

                b.Property<string>("WorkspaceId")
                    .HasColumnType("TEXT");

                b.HasKey("id");

                b.ToTable("PomodoroBreakEntries");
            });

        modelBuilder.Entity("Garlelio.Shared.Model.ScreenshotModel", b =>
            {
                b.Property<string>("id")
                    .HasColumnType("TEXT");

                b.Property<string>("absoluteUrl")
                    .HasColumnType("TEXT");

                b.Property<byte[]>("content")
                    .HasColumnType("BLOB");

                b.Property<string>("dateCreated")
                    .HasColumnType("TEXT");

                b.Property<string>("entryId")
                    .HasColumnType("TEXT");

                b.Property<double>("groupingByDate")
                    .HasColumnType("REAL");

                b.Property<string>("name")
                    .HasColumnType("TEXT");

                b.Property<string>("randomString")
                    .HasColumnType("TEXT");

                b.Property<string>("resolution")
                    .HasColumnType("TEXT");

                b.Property<string>("signature")
                    .HasColumnType("TEXT");

                b.Property<string>("workspaceId")
                    .HasColumnType("TEXT");

                b.HasKey("id");

                b.ToTable("Screenshots");
            });

        modelBuilder.Entity("Garlelio.Shared.Model.Setting.AutoTrackerSettings", b =>
            {
                b.Property<string>("id")
                    .HasColumnType("TEXT");

                b.Property<double>("AutoTrackerHeight")
                    .HasColumnType("REAL");

                b.Property<double>("AutoTrackerWidth")
                    .HasColumnType("REAL");

                b.Property<bool>("GroupByAppAndDescription")
                    .HasColumnType("INTEGER");

                b.Property<bool>("HideAddedItems")
                    .HasColumnType("INTEGER");

                b.Property<bool>("IsAutoStartOn")
                    .HasColumnType("INTEGER");

                b.Property<bool>("IsGroupViewVisible")
                    .HasColumnType("INTEGER");

                b.Property<bool>("IsStarted")
                    .HasColumnType("INTEGER");

                b.Property<int>("MinSeconds")
                    .HasColumnType("INTEGER");

                b.Property<bool>("SpecificLoggingHoursAreSet")
                    .HasColumnType("INTEGER");

                b.Property<bool>("StartAndStopWithGarlelio")
                    .HasColumnType("INTEGER");

                b.Property<DateTime>("StartAutotrackerAt")
                    .HasColumnType("TEXT");

                b.Property<DateTime>("StopAutotrackerAt")
                    .HasColumnType("TEXT");

                b.Property<bool>("TrackOnFriday")
                    .HasColumnType("INTEGER");

                b.Property<bool>("TrackOnMonday")
                    .HasColumnType("INTEGER");

                b.Property<bool>("TrackOnSaturday")
                    .HasColumnType("INTEGER");

                b.Property<bool>("TrackOnSunday")
                    .HasColumnType("INTEGER");

                b.Property<bool>("TrackOnThursday")
                    .HasColumnType("INTEGER");

                b.Property<bool>("TrackOnTuesday")
                    .HasColumnType("INTEGER");

                b.Property<bool>("TrackOnWednesday")
                    .HasColumnType("INTEGER");

                b.Property<bool>("TrackUrLs")
                    .HasColumnType("INTEGER");

                b.Property<string>("UserId")
                    .HasColumnType("TEXT");

                b.HasKey("id");

                b.ToTable("LocalAutoTrackerSettings");
            });

        modelBuilder.Entity("Garlelio.Shared.Model.Setting.GeneralSettings", b =>
            {
                b.Property<string>("id")
                    .HasColumnType("TEXT");

                b.Property<bool>("AlwaysOnTop")
                    .HasColumnType("INTEGER");

                b.Property<DateTime>("AppBlockingDueTime")
                    .HasColumnType("TEXT");

                b.Property<double>("AppHeight")
                    .HasColumnType("REAL");

                b.Property<int?>("AppLocationX")
                    .HasColumnType("INTEGER");

                b.Property<int?>("AppLocationY")
                    .HasColumnType("INTEGER");

                b.Property<double>("AppWidth")
                    .HasColumnType("REAL");

                b.Property<string>("ChosenTheme")
                    .HasColumnType("TEXT");

                b.PrimitiveCollection<string>("DiscardedScreenshotBanner")
                    .HasColumnType("TEXT");

                b.Property<bool>("ForceOffline")
                    .HasColumnType("INTEGER");

                b.Property<bool>("IsHideShowShortcutChecked")
                    .HasColumnType("INTEGER");

                b.Property<bool>("IsStartStopGarlelioShortcutChecked")
                    .HasColumnType("INTEGER");

                b.Property<int?>("Language")
                    .HasColumnType("INTEGER");

                b.Property<string>("ShowHideAppShortcut")
                    .HasColumnType("TEXT");

                b.Property<bool>("StartGarlelioWhenPCStarts")
                    .HasColumnType("INTEGER");

                b.Property<string>("StartStopTimerShortcut")
                    .HasColumnType("TEXT");

                b.Property<string>("UserId")
                    .HasColumnType("TEXT");

                b.HasKey("id");

                b.ToTable("GeneralSettings");
            });

        modelBuilder.Entity("Garlelio.Shared.Model.Setting.LocalAccountSettings", b =>
            {
                b.Property<string>("id")
                    .HasColumnType("TEXT");

                b.Property<bool>("AutoTimeZone")
                    .HasColumnType("INTEGER");

                b.Property<string>("UserId")
                    .HasColumnType("TEXT");

                b.HasKey("id");

                b.ToTable("LocalAccountSettings");
            });

        modelBuilder.Entity("Garlelio.Shared.Model.Setting.LocalWorkspaceSettings", b =>
            {
                b.Property<string>("id")
                    .HasColumnType("TEXT");

                b.Property<string>("DefaultProject")
                    .HasColumnType("TEXT");

                b.Property<int?>("DefaultProjectOption")
                    .HasColumnType("INTEGER");

                b.Property<string>("DefaultTask")
                    .HasColumnType("TEXT");

                b.Property<bool>("IsDefaultProjectEnabled")
                    .HasColumnType("INTEGER");

                b.Property<string>("LastUsedEntry")
                    .HasColumnType("TEXT");

                b.Property<string>("LastUsedProject")
                    .HasColumnType("TEXT");

                b.Property<string>("WorkspaceId")
                    .HasColumnType("TEXT");

                b.HasKey("id");

                b.ToTable("LocalUserWorkspaceSettings");
            });

        modelBuilder.Entity("Garlelio.Shared.Model.Setting.TimeTrackingSettings", b =>
            {
                b.Property<string>("id")
                    .HasColumnType("TEXT");

                b.Property<bool>("AutoStopTimerLock")
                    .HasColumnType("INTEGER");

                b.Property<bool>("AutoStopTimerShutDown")
                    .HasColumnType("INTEGER");

                b.Property<bool>("AutoStopTimerSleep")
                    .HasColumnType("INTEGER");

                b.Property<bool>("IdleDetectionEnabled")
                    .HasColumnType("INTEGER");

                b.Property<int>("IdleDetectionMinimum")
                    .HasColumnType("INTEGER");

                b.Property<bool>("IsReminderOn")
                    .HasColumnType("INTEGER");

                b.Property<int>("PomodoroBreakTime")
                    .HasColumnType("INTEGER");

                b.Property<bool>("PomodoroTimerEnabled")
                    .HasColumnType("INTEGER");

                b.Property<int>("PomodoroTimerTime")
                    .HasColumnType("INTEGER");

                b.Property<int>("RemindMeEveryXMinutes")
                    .HasColumnType("INTEGER");

                b.Property<bool>("RemindMeOnFriday")
                    .HasColumnType("INTEGER");

                b.Property<bool>("RemindMeOnMonday")
                    .HasColumnType("INTEGER");

                b.Property<bool>("RemindMeOnSaturday")
                    .HasColumnType("INTEGER");

                b.Property<bool>("RemindMeOnSunday")
                    .HasColumnType("INTEGER");

                b.Property<bool>("RemindMeOnThursday")
                    .HasColumnType("INTEGER");

                b.Property<bool>("RemindMeOnTuesday")
                    .HasColumnType("INTEGER");

                b.Property<bool>("RemindMeOnWednesday")
                    .HasColumnType("INTEGER");

                b.Property<bool>("ShutDownReminderServiceForUpdate")
                    .HasColumnType("INTEGER");

                b.Property<DateTime>("StartRemindingMeAt")
                    .HasColumnType("TEXT");

                b.Property<bool>("StartTimerWhenAppStarts")
                    .HasColumnType("INTEGER");

                b.Property<DateTime>("StopRemindingMeAt")
                    .HasColumnType("TEXT");

                b.Property<string>("UserId")
                    .HasColumnType("TEXT");

                b.HasKey("id");

                b.ToTable("TimeTrackingSettings");
            });

        modelBuilder.Entity("Garlelio.Shared.Model.Settings", b =>
            {
                b.Property<string>("id")
                    .HasColumnType("TEXT");

                b.Property<bool>("alerts")
                    .HasColumnType("INTEGER");

                b.Property<bool>("approval")
                    .HasColumnType("INTEGER");

                b.Property<bool>("collapseAllProjectLists")
                    .HasColumnType("INTEGER");

                b.Property<bool>("darkTheme")
                    .HasColumnType("INTEGER");

                b.Property<bool>("dashboardPinToTop")
                    .HasColumnType("INTEGER");

                b.Property<string>("dashboardSelection")
                    .HasColumnType("TEXT");

                b.Property<string>("dashboardViewType")
                    .HasColumnType("TEXT");

                b.Property<string>("dateFormat")
                    .HasColumnType("TEXT");

                b.Property<bool>("groupSimilarEntriesDisabled")
                    .HasColumnType("INTEGER");

                b.Property<bool>("invoiceReminders")
                    .HasColumnType("INTEGER");

                b.Property<bool>("isCompactViewOn")
                    .HasColumnType("INTEGER");

                b.Property<string>("lang")
                    .HasColumnType("TEXT");

                b.Property<bool>("longRunning")
                    .HasColumnType("INTEGER");

                b.Property<bool>("multiFactorEnabled")
                    .HasColumnType("INTEGER");

                b.Property<string>("myStartOfDay")
                    .HasColumnType("TEXT");

                b.Property<bool>("onboarding")
                    .HasColumnType("INTEGER");

                b.Property<int?>("projectListCollapse")
                    .HasColumnType("INTEGER");

                b.Property<bool>("projectPickerSpecialFilter")
                    .HasColumnType("INTEGER");

                b.Property<bool>("pto")
                    .HasColumnType("INTEGER");

                b.Property<bool>("reminders")
                    .HasColumnType("INTEGER");

                b.Property<bool>("scheduledReports")
                    .HasColumnType("INTEGER");

                b.Property<bool>("scheduling")
                    .HasColumnType("INTEGER");

                b.Property<bool>("sendNewsletter")
                    .HasColumnType("INTEGER");

                b.Property<bool>("showOnlyWorkingDays")
                    .HasColumnType("INTEGER");

                b.Property<string>("summaryReportSettingsid")
                    .HasColumnType("TEXT");

                b.Property<string>("theme")
                    .HasColumnType("TEXT");

                b.Property<string>("timeFormat")
                    .HasColumnType("TEXT");

                b.Property<bool>("timeTrackingManual")
                    .HasColumnType("INTEGER");

                b.Property<string>("timeZone")
                    .HasColumnType("TEXT");

                b.Property<string>("weekStart")
                    .HasColumnType("TEXT");

                b.Property<bool>("weeklyUpdates")
                    .HasColumnType("INTEGER");

                b.HasKey("id");

                b.HasIndex("summaryReportSettingsid");

                b.ToTable("UserSettings");
            });

        modelBuilder.Entity("Garlelio.Shared.Model.StopEntryData", b =>
            {
                b.Property<string>("id")
                    .HasColumnType("TEXT");

                b.Property<DateTime>("EndTime")
                    .HasColumnType("TEXT");

                b.Property<string>("EntryId")
                    .HasColumnType("TEXT");

                b.Property<string>("UserId")
                    .HasColumnType("TEXT");

                b.Property<string>("WorkspaceId")
                    .HasColumnType("TEXT");

                b.HasKey("id");

                b.ToTable("StopEntryDatas");
            });

        modelBuilder.Entity("Garlelio.Shared.Model.SummaryReportSettings", b =>
            {
                b.Property<string>("id")
                    .HasColumnType("TEXT");

                b.Property<string>("group")
                    .HasColumnType("TEXT");

                b.Property<string>("subgroup")
                    .HasColumnType("TEXT");

                b.HasKey("id");

                b.ToTable("SummaryReportSettings");
            });

        modelBuilder.Entity("Garlelio.Shared.Model.Token.AuthToken", b =>
            {
                b.Property<string>("id")
                    .HasColumnType("TEXT");

                b.Property<string>("refreshToken")
                    .HasColumnType("TEXT");

                b.Property<string>("token")
                    .HasColumnType("TEXT");

                b.Property<string>("userId")
                    .HasColumnType("TEXT");

                b.HasKey("id");

                b.ToTable("Tokens");
            });

        modelBuilder.Entity("Garlelio.Shared.Model.TrackingItem", b =>
            {
                b.Property<string>("id")
                    .HasColumnType("TEXT");

                b.Property<string>("AppTitle")
                    .HasColumnType("TEXT");

                b.Property<int>("Browser")
                    .HasColumnType("INTEGER");

                b.Property<bool?>("CheckedState")
                    .HasColumnType("INTEGER");

                b.Property<string>("Description")
                    .HasColumnType("TEXT");

                b.Property<DateTime?>("End")
                    .HasColumnType("TEXT");

                b.Property<byte[]>("Icon")
                    .HasColumnType("BLOB");

                b.Property<int>("IdleSeconds")
                    .HasColumnType("INTEGER");

                b.Property<bool>("IsActive")
                    .HasColumnType("INTEGER");

                b.Property<bool>("IsEntryCreated")
                    .HasColumnType("INTEGER");

                b.Property<long>("LastInput")
                    .HasColumnType("INTEGER");

                b.Property<string>("Name")
                    .HasColumnType("TEXT");

                b.Property<DateTime?>("Start")
                    .HasColumnType("TEXT");

                b.Property<TimeSpan>("TotalTime")
                    .HasColumnType("TEXT");

                b.Property<string>("Url")
                    .HasColumnType("TEXT");

                b.Property<bool>("UrlAccessDenied")
                    .HasColumnType("INTEGER");

                b.HasKey("id");

                b.ToTable("AutoTrackerItems");
            });

        modelBuilder.Entity("Garlelio.Shared.Model.User", b =>
            {
                b.Property<string>("id")
                    .HasColumnType("TEXT");

                b.Property<string>("email")
                    .HasColumnType("TEXT");

                b.Property<bool>("isAdmin")
                    .HasColumnType("INTEGER");

                b.Property<bool>("isProjectManager")
                    .HasColumnType("INTEGER");

                b.Property<string>("name")
                    .HasColumnType("TEXT");

                b.Property<string>("profilePicture")
                    .HasColumnType("TEXT");

                b.Property<string>("settingsid")
                    .HasColumnType("TEXT");

                b.Property<string>("status")
                    .HasColumnType("TEXT");

                b.HasKey("id");

                b.HasIndex("settingsid");

                b.ToTable("Users");
            });

        modelBuilder.Entity("Garlelio.Shared.Model.Settings", b =>
            {
                b.HasOne("Garlelio.Shared.Model.SummaryReportSettings", "summaryReportSettings")
                    .WithMany()
                    .HasForeignKey("summaryReportSettingsid");

                b.Navigation("summaryReportSettings");
            });

        modelBuilder.Entity("Garlelio.Shared.Model.User", b =>
            {
                b.HasOne("Garlelio.Shared.Model.Settings", "settings")
                    .WithMany()
                    .HasForeignKey("settingsid");

                b.Navigation("settings");
            });
#pragma warning restore 612, 618
    }
}
