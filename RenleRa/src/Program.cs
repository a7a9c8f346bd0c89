/*
 * Builds a generic host for the reminder process, registering an SQLite-backed EF context factory,
 * HTTP and socket services, repositories and handlers as singletons, plus one hosted background
 * service. Main configures the file logger, resolves the reminder handler and the settings
 * handler, and lets the handler's asynchronous initialization decide whether the host runs at all.
 * The host is started only when initialization returns true and the settings do not ask the
 * service to shut down for an update; it then runs until a shutdown signal arrives. The host is
 * disposed on every exit path, including the early returns.
 */
using Garlelio.Infrastructure.Http;
using Garlelio.Infrastructure.Repositories;
using Garlelio.Infrastructure.Repositories.Base;
using Garlelio.Shared.Handlers;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Http.Base;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Repositories.Base;
using Garlelio.Shared.Repositories.EFRepositories;
using Garlelio.Shared.Services;
using Garlelio.Shared.Services.Interfaces;
using RenleRa.Handlers;
using RenleRa.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.DependencyInjection;

namespace RenleRa
{
    public class Program
    {
        public static async Task Main(string[] args)
        {
            var host = CreateHostBuilder(args).Build();

            try
            {
                // The logger is configured before any service is resolved, so messages from
                // handler construction and initialization reach the reminder service log file.
                GarlelioLogger.ConfigureLogger(new FileLogger(LoggerConfig.ReminderServiceConfig));

                var reminderService = host.Services.GetRequiredService<IReminderServiceHandler>();
                var settingsHandler = host.Services.GetRequiredService<ISettingsHandler>();

                if (reminderService == null)
                    return;

                // Initialization runs before the host starts, so the hosted background service and
                // its reminder timer never start when this returns false.
                var shouldStartServiceHost = await reminderService.InitializeAsync();

                // Returning here leaves the host unstarted; the finally block still disposes it.
                if (!shouldStartServiceHost || settingsHandler.TimeTrackingSettings.ShutDownReminderServiceForUpdate)
                    return;

                await host.StartAsync();

                var lifetime = host.Services.GetRequiredService<IHostApplicationLifetime>();
                // Blocks until the console lifetime signals shutdown, for example on Ctrl+C, and
                // then stops the hosted services.
                await host.WaitForShutdownAsync();
            }
            finally
            {
                host?.Dispose();
            }

        }

        private static IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args)
                .UseConsoleLifetime()
                .ConfigureServices((services) =>
                {
                    services.AddHttpClient();
                    // Registered with a singleton lifetime, matching the singleton services below;
                    // Pooling=False turns off SQLite connection pooling, so connections are not
                    // kept open after a context is disposed.
                    services.AddDbContextFactory<AppDbContext>(options =>
                options.UseSqlite($"Data Source={ApplicationFilesPaths.EFDataBasePath};Pooling=False"), ServiceLifetime.Singleton);

                    //Http Provider
                    services.AddSingleton<IGarlelioHttpWrapper, GarlelioHttpWrapper>();

                    //Error handler
                    services.AddSingleton<IHttpErrorHandler, HttpErrorHandler>();

                    //DBProvider
                    services.AddSingleton<IUnitOfWork, UnitOfWork>();
                    services.AddSingleton<INetworkService, NetworkService>();
                    services.AddSingleton<ISocketService, SocketService>();


                    //EF
                    services.AddSingleton<ITokenRepositoryEF, TokenRepositoryEF>();
                    services.AddSingleton<IBootRepositoryEF, BootRepositoryEF>();
                    services.AddSingleton<IAppConfigRepositoryEF, AppConfigRepositoryEF>();
                    services.AddSingleton<ITimeTrackingSettingsRepositoryEF, TimeTrackingSettingsRepositoryEF>();
                    services.AddSingleton<IGeneralSettingsRepositoryEF, GeneralSettingsRepositoryEF>();
                    services.AddSingleton<IAutoTrackerSettingsRepositoryEF, AutoTrackerSettingsRepositoryEF>();
                    services.AddSingleton<ILocalWorkspaceSettingsRepositoryEF, LocalWorkspaceSettingsRepositoryEF>();

                    services.AddSingleton<IGarlelioContainerRepositoryEF, GarlelioContainerRepositoryEF>();
                    services.AddSingleton<IDomainInfoRepositoryEF, DomainInfoRepositoryEF>();

                    services.AddSingleton<ITokenHandler, TokenHandler>();
                    services.AddSingleton<IBootHandler, BootHandler>();
                    services.AddSingleton<IUserHandler, UserHandler>();

                    services.AddSingleton<IAppConfigHandler, AppConfigHandler>();
                    services.AddSingleton<ISettingsHandler, SettingsHandler>();

                    services.AddSingleton<IReminderServiceHandler, ReminderServiceHandler>();
                    services.AddSingleton<IReminderService, ReminderService>();

                    services.AddSingleton<ILocalDataHandler, LocalDataHandler>();

                    services.AddSingleton<IDomainInfoHandler, DomainInfoHandler>();

                    // The host runs this background service during StartAsync, and that is where
                    // the reminder timer begins.
                    services.AddHostedService<WindowsBackgroundService>();
                });
    }
}
