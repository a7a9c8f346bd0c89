/*
 * Links one tag id to one time entry id as a plain pair, with no id of its own and no mapping
 * methods.
 */
namespace Garlelio.Infrastructure.Models
{
    public class TimeEntryTagDb
    {
        public string TagId { get; set; }
        public string TimeEntryId { get; set; }

        public TimeEntryTagDb()
        {

        }
    }
}
