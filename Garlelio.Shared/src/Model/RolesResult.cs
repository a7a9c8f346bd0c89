/*
 * Wraps the list of the user's roles.
 */
using System;
using System.Collections.Generic;

namespace Garlelio.Shared.Model
{
    [Serializable]
    public class RolesResult
    {
        public List<Role> userRoles { get; set; }
    }
}
