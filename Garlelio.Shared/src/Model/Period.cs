/*
 * A serializable date range paired with its total, which is stored as a string.
 */
using System;
using Garlelio.Shared.Model.Base;

namespace Garlelio.Shared.Model
{
    [Serializable]
    public class Period : BaseModel
    {
        public DateRange dateRange { get; set; }
        public string total { get; set; }
    }
}
