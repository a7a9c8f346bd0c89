namespace RenraNix.Helpers
{
    public static class ResourcesApp
    {
        /// <summary>
        /// The title the app's info modals show, as the other modals pass it.
        /// </summary>
        public const string GarlelioLogo = "Garlelio";
    }
}
