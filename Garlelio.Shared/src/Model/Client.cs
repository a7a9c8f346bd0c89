/*
 * A client record that raises PropertyChanged only when its name is set, so bound views refresh on
 * name changes but not on other fields. SaveOperation starts at NONE, and ToString shows the name.
 */
using Garlelio.Shared.Enums;
using Garlelio.Shared.JsonConverters;
using Garlelio.Shared.Model.Base;
using System;
using System.ComponentModel;

namespace Garlelio.Shared.Model
{
    [Serializable]
    public class Client : BaseModel, IOfflineModel, INotifyPropertyChanged
    {
        private string _name;

        /// <summary>
        /// The event's backing field is excluded from binary serialization, so subscribers are not
        /// serialized with the client.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        [ArchiveCustom]
        public bool archived { get; set; }
        public string name
        {
            get { return _name; }
            set
            {
                // The event fires on every set, even when the value is unchanged.
                _name = value;
                OnPropertyChanged(nameof(name));
            }
        }
        public string email { get; set; }
        public string address { get; set; }
        public string currencyId { get; set; }
        public string note { get; set; }
        public SaveOperation SaveOperation { get; set; } = SaveOperation.NONE;
        public string workspaceId { get; set; }

        public override string ToString()
        {
            // The display text is the name, which may be null.
            return name;
        }

        protected void OnPropertyChanged(string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
