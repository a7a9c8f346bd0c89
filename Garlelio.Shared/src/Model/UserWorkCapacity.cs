/*
 * Holds a work capacity string and the working days, both as strings.
 */
using System;

using Garlelio.Shared.Model.Base;

namespace Garlelio.Shared.Model
{
    [Serializable]
    public class UserWorkCapacity : BaseModel
    {
        public string workCapacity { get; set; }

        public string[] workingDays { get; set; }
    }
}
