/*
 * A task record whose favorite flag raises PropertyChanged, kept next to a separate
 * NeedsFavoriteUpdate marker. The copy constructor copies id, assignees, billable, favorite,
 * estimate, name, project, save operation, status and the update marker. ToString shows the name.
 */
using Garlelio.Shared.Enums;
using Garlelio.Shared.JsonConverters;
using Garlelio.Shared.Model.Base;
using System;
using System.ComponentModel;

namespace Garlelio.Shared.Model
{
    [Serializable]
    public class GarlelioTask : BaseModel, IOfflineModel, INotifyPropertyChanged, IFavoriteAware
    {
        private bool _favorite;

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        public string[] assigneeIds { get; set; }
        [JsonCustom]
        public bool billable { get; set; }
        [JsonCustom]
        public bool favorite
        {
            get => _favorite;
            set
            {
                _favorite = value;
                OnPropertyChanged(nameof(favorite));
            }
        }

        /// <summary>
        /// This is a plain flag with no change notification; nothing in this class sets it except
        /// the copy constructor.
        /// </summary>
        public bool NeedsFavoriteUpdate { get; set; }
        public string name { get; set; }
        public string projectId { get; set; }
        public SaveOperation SaveOperation { get; set; } = SaveOperation.NONE;
        public string status { get; set; }
        public string estimate { get; set; }
        public GarlelioTask(GarlelioTask garlelioTask)
        {
            id = garlelioTask.id;
            // The array reference is shared, so changing its elements affects both the copy and
            // the source.
            assigneeIds = garlelioTask.assigneeIds;
            billable = garlelioTask.billable;
            // This goes through the setter, so PropertyChanged fires, though no handler is
            // attached yet.
            favorite = garlelioTask.favorite;
            estimate = garlelioTask.estimate;
            NeedsFavoriteUpdate = garlelioTask.NeedsFavoriteUpdate;
            name = garlelioTask.name;
            projectId = garlelioTask.projectId;
            SaveOperation = garlelioTask.SaveOperation;
            status = garlelioTask.status;
        }

        public GarlelioTask()
        {
        }

        public override string ToString()
        {
            return name;
        }

        protected void OnPropertyChanged(string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
