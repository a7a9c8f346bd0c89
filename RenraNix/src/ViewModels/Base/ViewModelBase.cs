/*
 * Shared base for view models that keeps the signed-in user, active workspace, token, boot and
 * domain data, socket and theme in static members, so every view model reads the same values. Most
 * static getters derive labels and switches from ActiveWorkspace.workspaceSettings and fall back
 * to empty text, false or a default value when the workspace or its settings are missing. Static
 * changes are announced through StaticPropertyChanged, and instance properties through the
 * ObservableObject-generated ones. Derived view models override the async lifecycle hooks.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using Garlelio.Shared.WebSockets;
using CommunityToolkit.Mvvm.ComponentModel;
using Garlelio.Shared.Enums;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Model;
using Garlelio.Shared.Model.Base;
using Garlelio.Shared.Model.Config;
using Garlelio.Shared.Model.Token;
using Garlelio.Shared.Signing;
using RenraNix.Localization;
using RenraNix.ViewModels.Interfaces;
using Garlelio.Shared.Handlers.Interfaces;

namespace RenraNix.ViewModels.Base;

public abstract partial class ViewModelBase : ObservableObject, IViewModelBase
{
    public static bool _isOffline;

    /// <summary>
    /// Its ConnectionId goes into every config built by CreateDefaultApiConfigData. It is null
    /// while no socket exists.
    /// </summary>
    public static GarlelioSocket Socket;

    private static string _currentTheme;

    private static User _currentUser;

    private static bool _isLightTheme;

    [ObservableProperty]
    private bool _isBusy;

    [ObservableProperty]
    private string _title;

    [ObservableProperty]
    private WindowState _windowState;

    /// <summary>
    /// Raised with a null sender, because these properties belong to no instance.
    /// </summary>
    public static event PropertyChangedEventHandler StaticPropertyChanged;

    public static Workspace ActiveWorkspace { get; set; }

    public static bool BillableVisible
    {
        get
        {
            if (ActiveWorkspace == null)
            {
                return false;
            }
            var settings = ActiveWorkspace.workspaceSettings;
            // Shows billable fields when settings are absent or activeBillableHours is on, and the
            // current user has permission for the workspace. For example, null settings leave only
            // the permission check deciding.
            return (settings == null || settings.activeBillableHours) && CurrentUser.HasPermissionToModifyBillable(ActiveWorkspace);
        }
    }

    public static BootData Boot { get; set; }

    public static string ClientCustomLabel
    {
        get
        {
            if (ActiveWorkspace?.workspaceSettings?.customLabels != null)
            {
                return ActiveWorkspace.workspaceSettings.customLabels.projectGroupingLabel;
            }
            return string.Empty;
        }
    }

    public static ApprovalPeriod CurrentApprovalPeriod
    {
        get
        {
            var workspace = ActiveWorkspace;
            if (workspace?.workspaceSettings == null || workspace.workspaceSettings.approvalSettings == null)
            {
                // Without approval settings this yields the enum's default value.
                return default;
            }
            return workspace.workspaceSettings.approvalSettings.ApprovalPeriodType;
        }
    }

    public static string CurrentTheme
    {
        get => _currentTheme;
        // Set only through IsLightTheme, which keeps the "Light"/"Dark" name in step with the
        // flag.
        private set
        {
            _currentTheme = value;
            NotifyStaticPropertyChanged(nameof(CurrentTheme));
        }
    }

    public static string CurrentThemeAssetsFolderPath => IsLightTheme ? "/Assets/LightTheme" : "/Assets/DarkTheme";

    public static User CurrentUser
    {
        get => _currentUser;
        set
        {
            _currentUser = value;
            // With null settings the user is still stored, but TimeZoneUtil keeps its previous
            // format and zone.
            if (_currentUser?.settings == null)
            {
                return;
            }
            // TimeZoneUtil is global, so assigning a user changes time formatting for all views.
            TimeZoneUtil.TimeFormat = _currentUser.settings.GetWpfTimeFormat();
            TimeZoneUtil.TimeZone = TimeZoneUtil.GetTimeZoneInfo(_currentUser.settings.timeZone);
        }
    }

    public static DurationFormat DurationFormat
    {
        get
        {
            var settings = ActiveWorkspace?.workspaceSettings;
            if (settings == null)
            {
                return default;
            }
            return settings.GetDurationFormat();
        }
    }

    public static bool IsBreakModeEnabled => ActiveWorkspace?.workspaceSettings?.breakSettings?.breaksEnabled ?? false;

    public static bool IsLightTheme
    {
        get => _isLightTheme;
        set
        {
            _isLightTheme = value;
            // CurrentThemeAssetsFolderPath is computed and has no setter, so it is notified
            // explicitly here along with both theme properties.
            CurrentTheme = _isLightTheme ? "Light" : "Dark";
            NotifyStaticPropertyChanged(nameof(IsLightTheme));
            NotifyStaticPropertyChanged(nameof(CurrentThemeAssetsFolderPath));
        }
    }

    /// <summary>
    /// Only derived classes can update these machine-state flags.
    /// </summary>
    public static bool IsMachineInSleep { get; protected set; }

    public static bool IsMachineLocked { get; protected set; }

    public static bool IsScreenShotsEnabled => ActiveWorkspace?.workspaceSettings?.screenshotsEnabled ?? false;

    public static AuthToken Jwt { get; set; }

    public static bool ManualEnabled
    {
        get
        {
            var settings = ActiveWorkspace?.workspaceSettings;
            // Manual entry is allowed only when the mode is exactly "DEFAULT". With no workspace
            // or settings it is false.
            return settings != null && settings.timeTrackingMode == "DEFAULT";
        }
    }

    /// <summary>
    /// The No... labels below are instance properties that fill the localized format with the
    /// workspace's custom label. They are empty when the workspace settings are missing.
    /// </summary>
    public string NoClientsYetLabel => ActiveWorkspace?.workspaceSettings != null
        ? string.Format(LocalizationStrings.NoElementsYet, ClientCustomLabel)
        : string.Empty;

    public string NoMatchingClientsLabel => ActiveWorkspace?.workspaceSettings != null
        ? string.Format(LocalizationStrings.NoMatchingElements, ClientCustomLabel)
        : string.Empty;

    public string NoMatchingProjectsLabel => ActiveWorkspace?.workspaceSettings != null
        ? string.Format(LocalizationStrings.NoMatchingElements, ProjectCustomLabel)
        : string.Empty;

    public string NoMatchingTasksLabel => ActiveWorkspace?.workspaceSettings != null
        ? string.Format(LocalizationStrings.NoMatchingElements, TaskCustomLabel)
        : string.Empty;

    public string NoProjectsYetLabel => ActiveWorkspace?.workspaceSettings != null
        ? string.Format(LocalizationStrings.NoElementsYet, ProjectCustomLabel)
        : string.Empty;

    public string NoTasksYetLabel => ActiveWorkspace?.workspaceSettings != null
        ? string.Format(LocalizationStrings.NoElementsYet, TaskCustomLabel)
        : string.Empty;

    /// <summary>
    /// If customLabels or taskLabel is null, the result ends with a trailing space.
    /// </summary>
    public string NoTaskLabel => ActiveWorkspace?.workspaceSettings != null
        ? LocalizationStrings.NoTaskPicker + " " + ActiveWorkspace.workspaceSettings.customLabels?.taskLabel
        : string.Empty;

    /// <summary>
    /// Falls back to "COMMA_PERIOD" until workspace settings are loaded.
    /// </summary>
    public static string NumberFormat => ActiveWorkspace?.workspaceSettings == null
        ? "COMMA_PERIOD"
        : ActiveWorkspace.workspaceSettings.numberFormat;

    public static string ProjectCustomLabel
    {
        get
        {
            if (ActiveWorkspace?.workspaceSettings?.customLabels != null)
            {
                return ActiveWorkspace.workspaceSettings.customLabels.projectLabel;
            }
            return string.Empty;
        }
    }

    public static DomainInfo DomainInfo { get; set; }

    public static string TaskCustomLabel
    {
        get
        {
            if (ActiveWorkspace?.workspaceSettings?.customLabels != null)
            {
                return ActiveWorkspace.workspaceSettings.customLabels.taskLabel;
            }
            return string.Empty;
        }
    }

    /// <summary>
    /// With settings present this is the opposite of ManualEnabled. With no workspace, null !=
    /// "DEFAULT" makes it true while ManualEnabled is false.
    /// </summary>
    public static bool WithForceTimer => ActiveWorkspace?.workspaceSettings?.timeTrackingMode != "DEFAULT";

    /// <summary>
    /// Reads the token, subdomain and socket id at call time, so a config built before login
    /// carries nulls for them.
    /// </summary>
    public static ApiCallConfig CreateDefaultApiConfigData(IHttpErrorHandler httpErrorHandler = null, GarlelioSignature signature = null, bool obtainNewTokenIfCurrentIsInvalid = true, RetryData internetConnectionCheckRetryData = null, RetryData retryData = null)
    {
        return new ApiCallConfig(Jwt?.token, DomainInfo?.SubdomainName, httpErrorHandler, Socket?.ConnectionId, signature, obtainNewTokenIfCurrentIsInvalid, internetConnectionCheckRetryData, retryData);
    }

    /// <summary>
    /// The three lifecycle hooks below do nothing here and return completed tasks for derived view
    /// models to override.
    /// </summary>
    public virtual Task InitializeAsync(Window window)
    {
        return Task.CompletedTask;
    }

    public virtual Task OnClosedAsync(bool closeFromTitleBar)
    {
        return Task.CompletedTask;
    }

    public virtual Task OnClosingAsync(bool closeFromTitleBar)
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// Null and empty-element models count as equal to each other. IBaseModel pairs match by id, so
    /// two distinct instances with the same id are the same. Any other pair falls back to reference
    /// equality on object.
    /// </summary>
    internal static bool AreTwoModelsTheSame(object model1, object model2)
    {
        if (IsNullOrEmptyElement(model1) && IsNullOrEmptyElement(model2))
        {
            return true;
        }
        if (model1 is IBaseModel first && model2 is IBaseModel second)
        {
            return first.id == second.id;
        }
        return model1 == model2;
    }

    internal static bool IsNullOrEmptyElement(object item)
    {
        if (item == null)
        {
            return true;
        }
        // Non-null items that are not IBaseModel are never treated as empty.
        return item is IBaseModel model && model.IsEmptyElement();
    }

    public static void ReplaceBootAndDomainInfo(BootData newBoot, DomainInfo newDomainInfo, IBootHandler bootHandler, IDomainInfoHandler domainInfoHandler, IUserHandler userHandler)
    {
        // Persists through the handlers before updating the statics, so an exception in SaveBoot
        // or ReplaceDomainInfo leaves Boot and DomainInfo unchanged.
        bootHandler.SaveBoot(newBoot);
        domainInfoHandler.ReplaceDomainInfo(newDomainInfo);
        DomainInfo = newDomainInfo;
        Boot = newBoot;
        // The user handler receives the same boot instance that is now stored in Boot.
        userHandler.Boot = Boot;
    }

    /// <summary>
    /// When no name is given, CallerMemberName supplies the calling property's name. Passing a name
    /// explicitly lets a setter announce other properties.
    /// </summary>
    protected static void NotifyStaticPropertyChanged([CallerMemberName] string name = null)
    {
        StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs(name));
    }
}
