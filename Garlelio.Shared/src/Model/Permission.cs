/*
 * Links a permission name to a user id.
 */
using System;
using Garlelio.Shared.Model.Base;

namespace Garlelio.Shared.Model
{
    [Serializable]
    public class Permission : BaseModel
    {
        public string name { get; set; }
        public string userId { get; set; }
    }
}
