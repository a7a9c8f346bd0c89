/*
 * Holds the Entity Framework Core model for the app's local store, with one table set per stored
 * type. OnModelCreating turns some dictionary and object properties into JSON text columns through
 * HasJsonConversion. That helper pairs the JSON converter with a comparer, so change tracking
 * judges those values by their serialized text rather than by reference. It also gives
 * TimeEntryTagDb a two-part key. AppDbContextFactory builds a SQLite-backed context for
 * design-time tooling, while runtime contexts receive their options from the caller.
 */
using Garlelio.Infrastructure.Models;
using Garlelio.Shared.Enums;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Model;
using Garlelio.Shared.Model.Setting;
using Garlelio.Shared.Model.Token;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Garlelio.Infrastructure.Repositories.Base;

public class AppDbContext : DbContext
{
    public AppDbContext(DbContextOptions<AppDbContext> options)
        : base(options)
    {
    }

    public DbSet<AppUpdateInfo> AppUpdateInfos { get; set; }
    public DbSet<AutoTrackerSettings> LocalAutoTrackerSettings { get; set; }
    public DbSet<GeneralSettings> GeneralSettings { get; set; }
    public DbSet<TimeTrackingSettings> TimeTrackingSettings { get; set; }
    public DbSet<LocalWorkspaceSettings> LocalUserWorkspaceSettings { get; set; }
    public DbSet<AppConfigKeyValue> AppConfigs { get; set; }
    public DbSet<TrackingItem> AutoTrackerItems { get; set; }
    public DbSet<BootDataDb> Boots { get; set; }
    public DbSet<DataAnalytics> DataAnalytics { get; set; }
    public DbSet<ScreenshotModel> Screenshots { get; set; }
    public DbSet<AuthToken> Tokens { get; set; }
    public DbSet<PomodoroBreakEntry> PomodoroBreakEntries { get; set; }
    public DbSet<TimeEntryDb> TimeEntries { get; set; }
    public DbSet<NotSyncTimeEntryDb> NotSyncTimeEntries { get; set; }

    public DbSet<GarlelioContainerDb> Containers { get; set; }
    public DbSet<GarlelioProjectDb> Projects { get; set; }
    public DbSet<GarlelioTag> Tags { get; set; }
    public DbSet<GarlelioTask> Tasks { get; set; }
    public DbSet<Client> Clients { get; set; }
    public DbSet<CustomFieldDb> CustomFields { get; set; }
    public DbSet<CustomFieldProjectDefaultValueDb> CustomFieldProjectDefaultValues { get; set; }
    public DbSet<CustomFieldRequestDb> CustomFieldRequests { get; set; }

    public DbSet<WorkspaceDb> Workspaces { get; set; }
    public DbSet<WorkspaceSettingsDb> WorkspaceSettings { get; set; }

    public DbSet<Permission> Permissions { get; set; }
    public DbSet<User> Users { get; set; }
    public DbSet<Settings> UserSettings { get; set; }


    public DbSet<TimeEntryTagDb> TimeEntryTags { get; set; }
    public DbSet<RoleDb> Roles { get; set; }
    public DbSet<DomainInfo> DomainInfos { get; set; }

    public DbSet<StopEntryData> StopEntryDatas { get; set; }
    public DbSet<OfflineSurveyData> OfflineSurveyData { get; set; }
    public DbSet<SummaryReportSettings> SummaryReportSettings { get; set; }
    public DbSet<LocalAccountSettings> LocalAccountSettings { get; set; }

    public DbSet<CurrencyDb> Currencies { get; set; }

    /// <summary>
    /// Dictionaries and the copies of server objects that a not-synced entry carries are stored as
    /// JSON columns; a time entry's tags are keyed by the entry and the tag together.
    /// </summary>
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        base.OnModelCreating(modelBuilder);

        // DataCenters is saved as one JSON text column rather than as related rows;
        // HasJsonConversion requires a reference type.
        modelBuilder.Entity<BootDataDb>().Property(x => x.DataCenters).HasJsonConversion();

        modelBuilder.Entity<GarlelioContainerDb>(entity =>
        {
            entity.Property(x => x.DurationMap).HasJsonConversion();
            entity.Property(x => x.WeekStatusMap).HasJsonConversion();
            entity.Property(x => x.PeriodStatusMap).HasJsonConversion();
        });

        modelBuilder.Entity<OfflineSurveyData>(entity =>
        {
            entity.Property(x => x.Models).HasJsonConversion();
            entity.Property(x => x.PrimaryGoals).HasJsonConversion();
            entity.Property(x => x.Sizes).HasJsonConversion();
        });

        // Because the key is the pair of ids, one tag can link to one entry only once, and a
        // second identical link fails on insert.
        modelBuilder.Entity<TimeEntryTagDb>().HasKey(x => new { x.TimeEntryId, x.TagId });

        modelBuilder.Entity<NotSyncTimeEntryDb>(entity =>
        {
            // These snapshots live inside the entry's own row, so reading a not-synced entry back
            // needs no joins.
            entity.Property(x => x.Project).HasJsonConversion();
            entity.Property(x => x.Tags).HasJsonConversion();
            entity.Property(x => x.CustomFieldRequests).HasJsonConversion();
        });
    }
}

internal static class JsonColumnExtensions
{
    /// <summary>
    /// One shared options instance keeps saving, loading and comparing on identical settings;
    /// IgnoreCycles writes a back-reference as null instead of throwing, so such a reference comes
    /// back null after loading.
    /// </summary>
    private static readonly JsonSerializerOptions _jsonOptions = new() { ReferenceHandler = ReferenceHandler.IgnoreCycles };

    /// <summary>
    /// Stores the value as JSON text; two values are equal when their JSON is.
    /// </summary>
    public static PropertyBuilder<T> HasJsonConversion<T>(this PropertyBuilder<T> property) where T : class
    {
        // Without this comparer EF would compare references, so adding a key to a dictionary in
        // place would go unnoticed and unsaved. Here the snapshot is a deep copy made by a JSON
        // round trip, and equality compares JSON strings. If DurationMap gains an entry, its JSON
        // no longer matches the snapshot's, so the column is written. Two dictionaries with the
        // same entries in a different insertion order serialize differently and count as changed.
        property.HasConversion(
            value => JsonSerializer.Serialize(value, _jsonOptions),
            json => JsonSerializer.Deserialize<T>(json, _jsonOptions),
            new ValueComparer<T>(
                (left, right) => JsonSerializer.Serialize(left, _jsonOptions) == JsonSerializer.Serialize(right, _jsonOptions),
                value => value == null ? 0 : JsonSerializer.Serialize(value, _jsonOptions).GetHashCode(),
                value => value == null ? null : JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(value, _jsonOptions), _jsonOptions)));
        // Returns the same builder so further property configuration can be chained.
        return property;
    }
}

/// <summary>
/// Design-time tools such as migrations use this to build a context without the app's dependency
/// injection.
/// </summary>
public class AppDbContextFactory : IDesignTimeDbContextFactory<AppDbContext>
{
    public AppDbContext CreateDbContext(string[] args)
    {
        var optionsBuilder = new DbContextOptionsBuilder<AppDbContext>();
        // The database file location comes from ApplicationFilesPaths.EFDataBasePath.
        optionsBuilder.UseSqlite(
            $"Data Source={ApplicationFilesPaths.EFDataBasePath}");
        return new AppDbContext(optionsBuilder.Options);
    }
}
