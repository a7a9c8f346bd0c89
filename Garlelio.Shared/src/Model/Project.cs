/*
 * A workspace project with billing, client, color, favorite and task data, plus helpers used to
 * display and group it in lists. The favorite flag raises PropertyChanged so bound views update.
 * GroupName, Display and SortGroupName are derived through extension methods on each read. The
 * copy constructor lets callers work on a separate Project object.
 */
using Garlelio.Shared.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;
using System.Xml.Serialization;
using Garlelio.Shared.Enums;
using Garlelio.Shared.JsonConverters;
using Garlelio.Shared.Model.Base;

namespace Garlelio.Shared.Model
{
    [Serializable]
    public class Project : BaseModel, IGroupable, IOfflineModel, IBaseModel, IFavoriteAware, INotifyPropertyChanged
    {
        private bool _favorite;

        public Project()
        {
            // Starts with an empty task list, so callers can add tasks without a null check.
            tasks = new List<GarlelioTask>();
        }

        /// <summary>
        /// A null input throws. The tasks list and client are shared references, not duplicated.
        /// groupName, IsInFavoritesSection and NeedsFavoriteUpdate are not carried over.
        /// </summary>
        public Project(Project input)
        {
            archived       = input.archived;
            // Assigning this runs the favorite setter, which raises PropertyChanged, though
            // nothing can be subscribed yet.
            favorite       = input.favorite;
            billable       = input.billable;
            client         = input.client;
            clientId       = input.clientId;
            color          = input.color;
            duration       = input.duration;
            id             = input.id;
            clientName     = input.clientName;
            isPublic       = input.isPublic;
            name           = input.name;
            note           = input.note;
            SaveOperation  = input.SaveOperation;
            tasks          = input.tasks;
            taskCount      = input.taskCount;
            template       = input.template;
            workspaceId    = input.workspaceId;
            PermissionDenied = input.PermissionDenied;
        }

        [ArchiveCustom]
        public bool archived { get; set; }

        [JsonCustom]
        public bool billable { get; set; }

        [NotMapped]
        public Client client { get; set; }

        public string clientId { get; set; }

        public string clientName { get; set; }

        public string color { get; set; }

        public string Display => this.GetComboBoxItemText();

        public string duration { get; set; }

        [JsonCustom]
        public bool favorite
        {
            get => _favorite;
            // Notifies on every assignment, even when the value does not change.
            set
            {
                _favorite = value;

                OnPropertyChanged(nameof(favorite));
            }
        }

        /// <summary>
        /// Marked NonSerialized so that the subscribers are left out when the object is serialized.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        private string groupName;

        public string GroupName
        {
            // Returns empty whenever IsEmptyElement says so, whatever name is stored.
            get => this.IsEmptyElement() ? string.Empty : groupName;
            set => groupName = value;
        }

        /// <summary>
        /// Looks only at clientId, not at the client object.
        /// </summary>
        public bool HasClient => !string.IsNullOrEmpty(clientId);

        [JsonIgnore]
        [XmlIgnore]
        public bool IsAllowed => !archived && !PermissionDenied;

        public bool IsInFavoritesSection { get; set; }

        [JsonCustom]
        public bool isPublic { get; set; }

        public string name { get; set; }

        public bool NeedsFavoriteUpdate { get; set; }

        public string note { get; set; }

        public bool PermissionDenied { get; set; }

        public SaveOperation SaveOperation { get; set; }

        public string SortGroupName => this.GetSortGroupName();

        public List<GarlelioTask> tasks { get; set; }

        public int taskCount { get; set; }

        [JsonCustom]
        public bool template { get; set; }

        public string workspaceId { get; set; }
        public override string ToString() => name;

        [System.NonSerialized]
        public const string BULLET = "●";

        /// <summary>
        /// A null name follows the PropertyChangedEventArgs convention for "all properties".
        /// </summary>
        protected void OnPropertyChanged(string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
