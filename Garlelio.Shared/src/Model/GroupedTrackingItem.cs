/*
 * Represents tracked activity grouped by app and description, with a total duration and a
 * tri-state checkbox value. It raises change notifications through NotifyObject so a bound view
 * can refresh.
 */
using Garlelio.Shared.Model.Base;
using System;
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace Garlelio.Shared.Model
{
    public class GroupedTrackingItem : NotifyObject, ISelectable
    {
        private System.TimeSpan _total;

        public string App { get; set; }
        public string Description { get; set; }
        public string AppIcon { get; set; }
        public string id { get; set; }
        public int TotalNumberOfItems { get; set; }

        public TimeSpan Total
        {
            get => _total;
            // Notifies on every assignment, even when the value does not change.
            set
            {
                _total = value;

                OnPropertyChanged();
            }
        }

        public string Use { get; set; }

        [JsonIgnore]
        [XmlIgnore]
        public string NameAndDescription => App + "-" + Description;

        /// <summary>
        /// The type is nullable, so the checkbox can be indeterminate. It starts unchecked.
        /// </summary>
        private bool? _checkedState = false;

        public bool? CheckedState
        {
            get => _checkedState;
            set
            {
                // Raises no notification when the value is unchanged.
                if(_checkedState == value)
                    return;

                _checkedState = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Raises a change for Total without changing it, so a view can re-read the value.
        /// </summary>
        public void RefreshTotalTime() => OnPropertyChanged(nameof(Total));
    }
}
