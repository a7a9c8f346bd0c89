/*
 * Holds one tracked item over time: its name, description, url, browser, icon bytes, start and
 * end, total time and idle time. Most setters raise PropertyChanged so bound views refresh. Idle
 * is derived from IdleSeconds and TotalTime as a percentage string. RefreshStartEndTotalTime and
 * OnPropertyChangedPublic let outside code force notifications without changing any values.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;
using System.Xml.Serialization;

using Garlelio.Shared.Helpers;
using Garlelio.Shared.Model.Base;

namespace Garlelio.Shared.Model
{
    [Serializable]
    public class TrackingItem : BaseModel, INotifyPropertyChanged, ISelectable, ITimelineAware
    {
        /// <summary>
        /// Description and url default to "-" rather than an empty string, so unset items still
        /// show a placeholder.
        /// </summary>
        private string _description = "-";

        private DateTime? _end;

        private byte[] _icon;
        private int _idleSeconds;
        private bool _isActive;
        private bool _isEntryCreated;
        private string _name = string.Empty;

        /// <summary>
        /// Starts as false, not null; null is the third state of this bool? value.
        /// </summary>
        private bool? _checkedState = false;

        private DateTime? _start;

        private TimeSpan _totalTime = TimeSpan.Zero;

        private string _url = "-";

        public TrackingItem()
        {
            // Start and End each take their own UtcNow reading, so they can differ by the time
            // that passes between the two calls.
            Start = DateTime.UtcNow;
            End = DateTime.UtcNow;
            TotalTime = TimeSpan.Zero;
            AppTitle = string.Empty;
            Icon = Array.Empty<byte>();
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public string AppIcon
        {
            get
            {
                // A null or empty icon gives the literal "default".
                if (_icon == null || _icon.Length <= 0)
                {
                    return "default";
                }
                else
                {
                    var chars = new char[_icon.Length];
                    for (var i = 0; i < _icon.Length; i++)
                    {
                        // Each byte becomes the char with the same code, with no text decoding, so
                        // bytes 0x41 0x42 give "AB".
                        chars[i] = (char)_icon[i];
                    }

                    return new string(chars);
                }
            }
        }

        public BrowserType Browser { get; set; }

        public bool? CheckedState
        {
            get => _checkedState;

            set
            {
                if (_checkedState == value)
                {
                    return;
                }
                _checkedState = value;
                OnPropertyChanged(nameof(CheckedState));
            }
        }

        public string AppTitle { get; set; }

        public string Description
        {
            get => _description;

            set
            {
                // Raises no PropertyChanged, so bindings pick up new text only when something else
                // notifies.
                _description = value;
            }
        }

        public DateTime? End
        {
            get => _end;

            set
            {
                // The static object.Equals compares the nullable values, so setting null over
                // null, or the same time again, counts as no change and raises nothing.
                if (Equals(value, _end))
                {
                    return;
                }

                _end = value;
                OnPropertyChanged(nameof(End));
            }
        }

        public byte[] Icon
        {
            get => _icon;

            set
            {
                _icon = value;
            }
        }

        public string Idle
        {
            get
            {
                // Example: 30 idle seconds over a 120-second total gives 3000 / 120 = 25, shown as
                // "25%".
                var percentage = (int)Math.Floor(IdleSeconds * 100 / TotalTime.TotalSeconds);
                // Values above 100 are divided by 100 and floored until they fit: 250 becomes 2,
                // and 15000 becomes 150 and then 1.
                while (percentage > 100)
                {
                    percentage = (int)Math.Floor(percentage / 100d);
                }

                // Negative results are clamped to 0.
                if (percentage < 0)
                {
                    percentage = 0;
                }

                return $"{percentage}%";
            }
        }

        public int IdleSeconds
        {
            get => _idleSeconds;

            set
            {
                // There is no equality check here, so every set notifies both IdleSeconds and the
                // Idle text derived from it.
                _idleSeconds = value;
                OnPropertyChanged(nameof(IdleSeconds));
                OnPropertyChanged(nameof(Idle));
            }
        }

        public bool IsActive
        {
            get => _isActive;

            set
            {
                // Notifies only on an actual change, as IsEntryCreated does below.
                if (value == _isActive)
                {
                    return;
                }

                _isActive = value;
                OnPropertyChanged(nameof(IsActive));
            }
        }

        public bool IsEntryCreated
        {
            get => _isEntryCreated;

            set
            {
                if (value == _isEntryCreated)
                {
                    return;
                }

                _isEntryCreated = value;
                OnPropertyChanged(nameof(IsEntryCreated));
            }
        }

        public long LastInput { get; set; }

        public string Name
        {
            get => _name;

            set
            {
                // Setting Name raises nothing, even though TimelineColorKey and NameAndDescription
                // are derived from it.
                _name = value;
            }
        }

        public bool UrlAccessDenied { get; set; }

        public DateTime? Start
        {
            get => _start;

            set
            {
                if (Equals(value, _start))
                {
                    return;
                }

                _start = value;
                OnPropertyChanged(nameof(Start));
            }
        }

        [JsonIgnore]
        [XmlIgnore]
        public string TimelineColorKey => Name;

        [JsonIgnore]
        [XmlIgnore]
        public string NameAndDescription => Name + "-" + Description;

        public TimeSpan TotalTime
        {
            get => _totalTime;

            set
            {
                // The value is stored as DateTimeUtil.GetTimeIgnoreMilliseconds returns it, so
                // reading it back may not equal what was set; every set raises a notification.
                _totalTime = DateTimeUtil.GetTimeIgnoreMilliseconds(value);
                OnPropertyChanged(nameof(TotalTime));
            }
        }

        public string Url
        {
            get => _url;

            set
            {
                _url = value;
                OnPropertyChanged(nameof(Url));
            }
        }

        /// <summary>
        /// Re-notifies Start, End and TotalTime without changing them, so listeners re-read the
        /// current values.
        /// </summary>
        public void RefreshStartEndTotalTime()
        {
            OnPropertyChanged(nameof(Start));
            OnPropertyChanged(nameof(End));
            OnPropertyChanged(nameof(TotalTime));
        }

        public override string ToString()
        {
            return Description;
        }

        /// <summary>
        /// There is no CallerMemberName here, so each caller passes the property name; a null name
        /// is passed through to the event.
        /// </summary>
        protected void OnPropertyChanged(string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void OnPropertyChangedPublic(string propertyName = null)
        {
            OnPropertyChanged(propertyName);
        }
    }
}
