namespace Garlelio.Shared.Helpers;

public static partial class DeviceInfoUtils
{
    private static string? _deviceModel;
    public static string? DeviceModel
    {
        get
        {
            // Only a non-empty model is cached; null or empty is looked up again on the next read.
            if (!string.IsNullOrEmpty(_deviceModel))
            {
                return _deviceModel;
            }

            _deviceModel = GetDeviceModel();
            return _deviceModel;
        }
    }

    /// <summary>
    /// The machine's product name as the firmware reports it: the BIOS key on Windows, the DMI file
    /// elsewhere.
    /// </summary>
    private static string? GetDeviceModel()
    {
        try
        {
            if (OperatingSystem.IsWindows())
                return Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\HARDWARE\DESCRIPTION\System\BIOS", "SystemProductName", null) as string;

            const string productNamePath = "/sys/devices/virtual/dmi/id/product_name";
            return File.Exists(productNamePath) ? File.ReadAllText(productNamePath).Trim() : null;
        }
        catch (Exception)
        {
            return null;
        }
    }
}
