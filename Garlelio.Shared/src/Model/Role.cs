/*
 * Holds a role name and the entities it applies to.
 */
using System;
using System.Collections.Generic;

namespace Garlelio.Shared.Model
{
    [Serializable]
    public class Role
    {
        public string role { get; set; }
        public List<RoleEntities> entities { get; set; }
    }
}
