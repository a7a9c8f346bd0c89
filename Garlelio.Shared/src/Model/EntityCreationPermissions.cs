/*
 * Holds the workspace rules for who may create projects and clients, tags and tasks, each stored
 * as a string.
 */
using System;

namespace Garlelio.Shared.Model
{
    [Serializable]
    public class EntityCreationPermissions
    {
        public string whoCanCreateProjectsAndClients { get; set; }
        public string whoCanCreateTags { get; set; }
        public string whoCanCreateTasks { get; set; }
    }
}
