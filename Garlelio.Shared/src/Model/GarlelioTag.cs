/*
 * A tag record whose IsChecked flag raises PropertyChanged, which suits it to selection lists;
 * ToString renders the name with a leading '#'. The copy constructor copies id, name, workspace,
 * checked state, save operation and archived flag, so a copy can be checked or unchecked without
 * touching the source tag.
 */
using Garlelio.Shared.Enums;
using Garlelio.Shared.JsonConverters;
using Garlelio.Shared.Model.Base;
using System;
using System.ComponentModel;

namespace Garlelio.Shared.Model
{
    [Serializable]
    public class GarlelioTag : BaseModel, INotifyPropertyChanged, IOfflineModel, IBaseModel
    {
        private bool isChecked;

        public GarlelioTag()
        {
            
        }

        public GarlelioTag(GarlelioTag garlelioTag)
        {
            id = garlelioTag.id;
            name = garlelioTag.name;
            workspaceId = garlelioTag.workspaceId;
            // This goes through the setter, so PropertyChanged fires, though no handler can be
            // attached yet.
            IsChecked = garlelioTag.IsChecked;
            SaveOperation = garlelioTag.SaveOperation;
            archived = garlelioTag.archived;
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        [ArchiveCustom]
        public bool archived { get; set; }
        public bool IsChecked
        {
            get { return isChecked; }
            set 
            { 
                isChecked = value;
                OnPropertyChanged(nameof(IsChecked));
            }
        }
        public string name { get; set; }
        public SaveOperation SaveOperation { get; set; } = SaveOperation.NONE;
        public string workspaceId { get; set; }                        
        
        public override string ToString()
        {
            // For example, a tag named work displays as "#work", and a null name gives "#".
            return $"#{name}";
        }

        protected void OnPropertyChanged(string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
