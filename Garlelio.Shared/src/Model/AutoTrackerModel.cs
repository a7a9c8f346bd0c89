/*
 * Pairs an application's window title with its executable path.
 */
namespace Garlelio.Shared.Model
{
    public class AutoTrackerModel
    {
        public string AppTitle { get; set; }
        public string AppExePath { get; set; }
    }
}
