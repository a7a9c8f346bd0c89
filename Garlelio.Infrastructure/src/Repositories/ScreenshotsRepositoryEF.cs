/*
 * Stores screenshots through the shared EF base, adding re-pointing by time entry id and deletion
 * by age. Each method creates its own short-lived context, so calls share no tracked state.
 */
using Garlelio.Infrastructure.Repositories.Base;
using Garlelio.Shared.Model;
using Garlelio.Shared.Repositories.Base;
using Garlelio.Shared.Repositories.EFRepositories;
using Microsoft.EntityFrameworkCore;

namespace Garlelio.Infrastructure.Repositories;

public class ScreenshotsRepositoryEF : EFRepositoryBase<ScreenshotModel>, IScreenshotsRepositoryEF
{
    public ScreenshotsRepositoryEF(IDbContextFactory<AppDbContext> context) : base(context)
    {
    }

    public async Task ReplaceTimeEntryIdAsync(string timeEntryId, string newTimeEntryId)
    {
        using var dbContext = await _dbContextFactory.CreateDbContextAsync();

        var items = dbContext.Screenshots.Where(e => e.entryId == timeEntryId);
        // Any runs a query, and the foreach runs it again, loading tracked rows so the edits are
        // saved together.
        if (items == null || !items.Any()) return;
        foreach (var item in items)
        {
            item.entryId = newTimeEntryId;
        }

        await dbContext.SaveChangesAsync();
    }

    public async Task<int> DeleteScreenshotsOlderThanAsync(int days)
    {
        // A negative age deletes nothing and reports zero.
        if (days < 0) return 0;
        // With days = 30 the cutoff is 30 days before now in Unix seconds. ExecuteDeleteAsync then
        // removes the older rows in the database without loading them and returns the count.
        var cutoffUnixSeconds = DateTimeOffset.UtcNow.AddDays(-days).ToUnixTimeSeconds();
        using var dbContext = await _dbContextFactory.CreateDbContextAsync();
        return await dbContext.Screenshots
            .Where(x => x.groupingByDate < cutoffUnixSeconds)
            .ExecuteDeleteAsync();
    }
}
