/*
 * Classifies exceptions: finds typed inner exceptions, decides whether a failure means lost
 * connectivity, and recognises specific rendering and theme crashes from exception objects or from
 * their logged text. The connectivity checks build on each other. The wrapper overload unwraps the
 * response data, that overload relies on IsNoInternetException, and IsNoInternetException in turn
 * uses HasInnerExceptionOfType.
 */
using System.Net.Http;
using System.Net.Sockets;
using Garlelio.Shared.Exceptions;
using Garlelio.Shared.Model;

namespace Garlelio.Shared.Extensions;

public static class ExceptionExtensions
{
    public static bool HasInnerExceptionOfType<TType>(this Exception exception, out TType? innerException) where TType : Exception
    {
        innerException = null;

        if (exception == null)
        {
            return false;
        }

        var currentException = exception;

        // Only the InnerException at each level is tested, never the starting exception itself,
        // and the first (outermost) match is returned.
        while (currentException != null)
        {
            if (currentException.InnerException is TType typedException)
            {
                innerException = typedException;
                return true;
            }

            currentException = currentException.InnerException;
        }

        return false;
    }

    public static bool IsNoInternetException(this Exception exception)
    {
        if (exception is ConnectionLostException)
        {
            return true;
        }

        // Any other exception returns false, including a SocketException that is not wrapped in an
        // HttpRequestException.
        return exception is HttpRequestException && exception.HasInnerExceptionOfType<SocketException>(out var socketException)
            && socketException!.ErrorCode == 11001;
    }

    public static bool IsConnectivityFailure(this Exception exception, bool requireNeverDelivered = false)
    {
        // Exceptions other than HttpWrapperException are never treated as connectivity failures.
        return exception is HttpWrapperException wrapperException
            && IsConnectivityFailure(wrapperException.ResponseData, requireNeverDelivered);
    }

    public static bool IsConnectivityFailure(this HttpResponseData? data, bool requireNeverDelivered = false)
    {
        // A no-internet exception always counts. A missing status code counts only when
        // requireNeverDelivered is false, so setting the flag leaves the no-internet exception as
        // the only trigger.
        return data is not null
            && (data.Exception?.IsNoInternetException() == true || !requireNeverDelivered && data.StatusCode == null);
    }

    /// <summary>
    /// Walks the exception chain looking for the global DWM failure HRESULT 0x80263001.
    /// </summary>
    public static bool IsDwmException(this Exception? ex)
    {
        if (ex == null) return false;

        // unchecked turns the HRESULT, which is above int.MaxValue, into the negative int that
        // ErrorCode reports.
        if (ex is System.Runtime.InteropServices.COMException comEx
            && comEx.ErrorCode == unchecked((int)0x80263001))
        {
            return true;
        }

        return ex.InnerException?.IsDwmException() == true;
    }

    /// <summary>
    /// Walks the exception chain looking for the render thread failure HRESULT 0x88980406.
    /// </summary>
    public static bool IsRenderThreadFailureException(this Exception? ex)
    {
        if (ex == null) return false;

        if (ex is System.Runtime.InteropServices.COMException comEx
            && comEx.ErrorCode == unchecked((int)0x88980406))
        {
            return true;
        }

        return ex.InnerException?.IsRenderThreadFailureException() == true;
    }

    /// <summary>
    /// Walks the exception chain looking for a NullReferenceException thrown from
    /// SetupDefaultValueConverter or PropertyPathWorker.ReplaceItem.
    /// </summary>
    public static bool IsWpfThemeChangeCrash(this Exception? ex)
    {
        if (ex == null) return false;

        // StackTrace is null for an exception that was never thrown, so such an exception never
        // matches.
        if (ex is NullReferenceException
            && ex.StackTrace != null
            && (ex.StackTrace.Contains("SetupDefaultValueConverter")
                || ex.StackTrace.Contains("PropertyPathWorker.ReplaceItem")))
        {
            return true;
        }

        return ex.InnerException?.IsWpfThemeChangeCrash() == true;
    }

    /// <summary>
    /// Text-level check for the same DWM / render-thread / theme-teardown crashes.
    /// </summary>
    public static bool IsSuppressedExceptionText(this string? exceptionText)
    {
        if (string.IsNullOrEmpty(exceptionText))
            return false;

        // Matches ignore case, and the HRESULTs are matched as hex text. A NullReferenceException
        // also needs one of the two method names, as in IsWpfThemeChangeCrash.
        bool Has(string value) => exceptionText.Contains(value, System.StringComparison.OrdinalIgnoreCase);

        return Has("0x80263001")
            || Has("0x88980406")
            || (Has("System.NullReferenceException")
                && (Has("SetupDefaultValueConverter") || Has("PropertyPathWorker.ReplaceItem")));
    }
}
