using System.Net;
using Garlelio.Infrastructure.Extensions;
using Garlelio.Infrastructure.Http;
using Garlelio.Infrastructure.Repositories;
using Garlelio.Infrastructure.Repositories.Base;
using Garlelio.Infrastructure.Services;
using Garlelio.Shared.Handlers;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Http.Base;
using Garlelio.Shared.Repositories.Base;
using Garlelio.Shared.Repositories.EFRepositories;
using Garlelio.Shared.Services;
using Garlelio.Shared.Services.Interfaces;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Garlelio.Tests;

/// <summary>
/// The services the programs register, on a SQLite file in a temporary folder, with the test's own
/// HTTP handler behind the HTTP wrapper and a network that is always up.
/// </summary>
public sealed class TestServices : IDisposable
{
    /// <summary>
    /// With migrate false the database is left unmigrated, so a test can prepare it first and call
    /// Migrate itself.
    /// </summary>
    public TestServices(bool migrate = true)
    {
        Folder = Directory.CreateTempSubdirectory("garlelio-tests").FullName;
        DatabasePath = Path.Combine(Folder, "GarlelioDB_v2.db");

        var services = new ServiceCollection();
        // Every client created through the factory shares Http, so each test can script responses
        // and inspect every request.
        services.AddSingleton<IHttpClientFactory>(new TestHttpClientFactory(Http));
        services.AddDbContextFactory<AppDbContext>(options =>
            options.UseSqlite($"Data Source={DatabasePath};Pooling=False"), ServiceLifetime.Singleton);
        services.AddSingleton<IGarlelioHttpWrapper, GarlelioHttpWrapper>();
        services.AddSingleton<IUnitOfWork, UnitOfWork>();
        services.AddSingleton<INetworkService, ConnectedNetwork>();
        services.AddSingleton<ITokenRepositoryEF, TokenRepositoryEF>();
        services.AddSingleton<IBootRepositoryEF, BootRepositoryEF>();
        services.AddSingleton<IAppConfigRepositoryEF, AppConfigRepositoryEF>();
        services.AddSingleton<ITimeTrackingSettingsRepositoryEF, TimeTrackingSettingsRepositoryEF>();
        services.AddSingleton<IGeneralSettingsRepositoryEF, GeneralSettingsRepositoryEF>();
        services.AddSingleton<IAutoTrackerSettingsRepositoryEF, AutoTrackerSettingsRepositoryEF>();
        services.AddSingleton<ILocalWorkspaceSettingsRepositoryEF, LocalWorkspaceSettingsRepositoryEF>();
        services.AddSingleton<IGarlelioContainerRepositoryEF, GarlelioContainerRepositoryEF>();
        services.AddSingleton<IDomainInfoRepositoryEF, DomainInfoRepositoryEF>();
        services.AddSingleton<IAutoTrackerRepositoryEF, AutoTrackerRepositoryEF>();
        services.AddSingleton<IPomodoroBreakEntryRepositoryEF, PomodoroBreakEntryRepositoryEF>();
        services.AddSingleton<IDataAnalyticsRepositoryEF, DataAnalyticsRepositoryEF>();
        services.AddSingleton<IScreenshotsRepositoryEF, ScreenshotsRepositoryEF>();
        services.AddSingleton<IAppUpdateRepositoryEF, AppUpdateRepositoryEF>();
        services.AddSingleton<ITokenHandler, TokenHandler>();
        services.AddSingleton<IBootHandler, BootHandler>();
        services.AddSingleton<IUserHandler, UserHandler>();
        services.AddSingleton<IAppConfigHandler, AppConfigHandler>();
        services.AddSingleton<ISettingsHandler, SettingsHandler>();
        services.AddSingleton<ILocalDataHandler, LocalDataHandler>();
        services.AddSingleton<IDomainInfoHandler, DomainInfoHandler>();
        services.AddSingleton<IAutoTrackerDataBaseHandler, AutoTrackerDataBaseHandler>();
        services.AddSingleton<IPomodoroBreakEntriesHandler, PomodoroBreakEntriesHandler>();
        services.AddSingleton<IDbMigratorService, DbMigratorService>();
        // Everything is a singleton, so repeated Get calls on one instance return the same handler
        // and its in-memory state.
        Provider = services.BuildServiceProvider();

        if (migrate)
            Migrate();
    }

    public string Folder { get; }
    public string DatabasePath { get; }
    public TestHttpHandler Http { get; } = new();
    public ServiceProvider Provider { get; }

    public T Get<T>() => Provider.GetRequiredService<T>();

    /// <summary>
    /// Stores the desktop app's App.config appSettings as the app does at start, with the API base
    /// on this machine.
    /// </summary>
    public IUserHandler SignedInUserHandler()
    {
        var root = AppContext.BaseDirectory;
        // This walks up from the output folder to the solution root. If no parent holds
        // Garlelio.sln, root becomes null and Path.Combine throws.
        while (!File.Exists(Path.Combine(root, "Garlelio.sln")))
            root = Path.GetDirectoryName(root);
        var appSettings = new System.Collections.Specialized.NameValueCollection();
        // Every <add> element is copied. A repeated key adds a second value under that key instead
        // of replacing the first.
        foreach (var add in System.Xml.Linq.XDocument.Load(Path.Combine(root, "RenraNix", "App.config")).Descendants("add"))
            appSettings.Add((string)add.Attribute("key"), (string)add.Attribute("value"));
        Get<IAppConfigHandler>().SaveConfiguration(appSettings);

        var userHandler = Get<IUserHandler>();
        userHandler.Boot = new Garlelio.Shared.Model.BootData { ApiUrl = "http://127.0.0.1:5000/api" };
        return userHandler;
    }

    public void Migrate()
    {
        using var context = Get<IDbContextFactory<AppDbContext>>().CreateDbContext();
        context.MigrateDatabase();
    }

    public void Dispose()
    {
        // The provider is disposed and the pools are cleared first, so SQLite releases the file
        // before the folder is deleted. A folder that is still locked is left behind without
        // failing the test.
        Provider.Dispose();
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        try { Directory.Delete(Folder, true); } catch (IOException) { }
    }
}

/// <summary>
/// Answers every request with what Respond returns (404 by default) and keeps the requests.
/// </summary>
public class TestHttpHandler : HttpMessageHandler
{
    /// <summary>
    /// Tests replace Respond to script replies. Unscripted requests get 404.
    /// </summary>
    public Func<HttpRequestMessage, HttpResponseMessage> Respond { get; set; } = _ => new HttpResponseMessage(HttpStatusCode.NotFound);
    public List<(HttpMethod Method, string Url, string Body, string Headers)> Requests { get; } = new();

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // The body is read before the reply is produced, so the recorded request stays complete
        // even if the response reuses or disposes the content.
        var body = request.Content == null ? null : await request.Content.ReadAsStringAsync(cancellationToken);
        // Requests can arrive concurrently and List is not thread-safe.
        lock (Requests)
            Requests.Add((request.Method, request.RequestUri?.ToString(), body, request.Headers.ToString()));
        return Respond(request);
    }

    public static HttpResponseMessage Json(string json, HttpStatusCode status = HttpStatusCode.OK) =>
        new(status) { Content = new StringContent(json, System.Text.Encoding.UTF8, "application/json") };
}

public class TestHttpClientFactory(TestHttpHandler handler) : IHttpClientFactory
{
    /// <summary>
    /// disposeHandler is false, so disposing a client leaves the shared handler and its recorded
    /// requests usable.
    /// </summary>
    public HttpClient CreateClient(string name) => new(handler, disposeHandler: false);
}

public class ConnectedNetwork : INetworkService
{
    public CancellationToken ConnectionLostToken => CancellationToken.None;
    /// <summary>
    /// Retries and delays are ignored; the network always reports as connected.
    /// </summary>
    public Task<bool> IsConnectedAsync(int maxRetries = 2, int delayBetweenRetriesMiliseconds = 800, CancellationToken delayCt = default) => Task.FromResult(true);
    public void NotifyConnectionLost() { }
    public void NotifyConnectionRestored() { }
    public bool IsInternetAccessAvailableLocally() => true;
    public string GetNetworkType() => "Ethernet";
}
