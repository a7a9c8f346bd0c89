/*
 * A serializable start and end DateTime pair, shared by periods and approvals.
 */
using System;
using Garlelio.Shared.Model.Base;

namespace Garlelio.Shared.Model
{
    [Serializable]
    public class DateRange : BaseModel
    {
        public DateTime end { get; set; }
        public DateTime start { get; set; }
    }
}
