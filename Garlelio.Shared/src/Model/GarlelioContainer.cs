/*
 * Bundles the data sets loaded together into one serializable object: clients, custom fields, bulk
 * time entries, permissions, projects, tags, workspaces, roles, currencies, work capacity and the
 * user. Any member that is not assigned stays null.
 */
using System;
using System.Collections.Generic;

namespace Garlelio.Shared.Model
{
    [Serializable]
    public class GarlelioContainer
    {
        public List<Client> Clients { get; set; }
        public List<CustomField> CustomFields { get; set; }
        public TimeEntriesBulk Data { get; set; }
        public List<Permission> Permissions { get; set; }
        public List<Project> Projects { get; set; }
        public List<GarlelioTag> Tags { get; set; }
        public User User { get; set; }
        public List<Workspace> Workspaces { get; set; }
        public RolesResult Roles { get; set; }
        public UserWorkCapacity UserWorkCapacity { get; set; }
        public List<Currency> Currencies { get; set; }
    }
}
