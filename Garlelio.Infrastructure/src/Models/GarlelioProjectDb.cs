using Garlelio.Shared.Model;
using Garlelio.Shared.Model.Base;
using Garlelio.Shared.Enums;

namespace Garlelio.Infrastructure.Models
{
    public class GarlelioProjectDb : BaseModel
    {
        public string ContainerId { get; set; }
        public bool Archived { get; set; }
        public bool Billable { get; set; }
        public int TasksCount { get; set; }
        public string ClientId { get; set; }
        public string ClientName { get; set; }
        public string Color { get; set; }
        public string Duration { get; set; }
        public bool Favorite { get; set; }
        public bool IsInFavoritesSection { get; set; }
        public bool IsPublic { get; set; }
        public string Name { get; set; }
        public bool NeedsFavoriteUpdate { get; set; }
        public string Note { get; set; }
        public bool PermissionDenied { get; set; }
        public SaveOperation SaveOperation { get; set; }
        public bool Template { get; set; }
        public string GroupName { get; set; }
        public string WorkspaceId { get; set; }

        public GarlelioProjectDb()
        {
        }

        public GarlelioProjectDb(Project domainModel)
        {
            if (domainModel == null)
            {
                // A null project leaves every property at its default, including a null id.
                return;
            }

            // Appending "_fav" keeps the favorites copy from colliding with the regular row:
            // project "p1" in the favorites section is stored as "p1_fav", otherwise as "p1".
            id = domainModel.IsInFavoritesSection ? domainModel.id + "_fav" : domainModel.id;
            Archived = domainModel.archived;
            Billable = domainModel.billable;
            IsInFavoritesSection = domainModel.IsInFavoritesSection;
            IsPublic = domainModel.isPublic;
            ClientId = domainModel.clientId;
            ClientName = domainModel.clientName;
            Color = domainModel.color;
            Duration = domainModel.duration;
            Favorite = domainModel.favorite;
            GroupName = domainModel.GroupName;
            Name = domainModel.name;
            NeedsFavoriteUpdate = domainModel.NeedsFavoriteUpdate;
            Note = domainModel.note;
            PermissionDenied = domainModel.PermissionDenied;
            SaveOperation = domainModel.SaveOperation;
            Template = domainModel.template;
            WorkspaceId = domainModel.workspaceId;
            TasksCount = domainModel.taskCount;
        }

        public Project ToDomainModel()
        {
            // id is returned exactly as stored, so a favorites row yields a Project whose id still
            // ends in "_fav"; the suffix is not removed here.
            return new Project()
            {
                id = id,
                clientId = ClientId,
                clientName = ClientName,
                archived = Archived,
                billable = Billable,
                color = Color,
                duration = Duration,
                favorite = Favorite,
                IsInFavoritesSection = IsInFavoritesSection,
                isPublic = IsPublic,
                name = Name,
                NeedsFavoriteUpdate = NeedsFavoriteUpdate,
                note = Note,
                PermissionDenied = PermissionDenied,
                SaveOperation = SaveOperation,
                template = Template,
                workspaceId = WorkspaceId,
                GroupName = GroupName,
                taskCount = TasksCount,
            };
        }
    }
}
