/*
 * Holds the single URL of a data center.
 */
namespace Garlelio.Shared.Model
{
    public class DataCenter
    {
        public string url { get; set; }
    }
}
