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
}
