/*
 * Holds the workspace name and date range of an approval that is pending.
 */
using Garlelio.Shared.Model.Base;

namespace Garlelio.Shared.Model
{
    public class PendingApproval : BaseModel
    {
        public string workspaceName { get; set; }
        public DateRange dateRange { get; set; }
    }
}
