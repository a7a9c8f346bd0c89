using System.Windows;

namespace RenraNix.Helpers
{
    public static class ResourcesHelper
    {
        /// <summary>
        /// Looks the key up in the application's resources, where the theme dictionaries are
        /// merged; a missing key or a resource of another type gives defaultValue.
        /// </summary>
        public static T GetResource<T>(string key, T defaultValue = default)
        {
            return Application.Current?.TryFindResource(key) is T resource ? resource : defaultValue;
        }
    }
}
