/*
 * Raises PropertyChanged for subclasses; OnPropertyChanged defaults the property name to the
 * calling member.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Garlelio.Shared.Model.Base
{
    public class NotifyObject : INotifyPropertyChanged
    {
        /// <summary>
        /// The backing field is skipped during serialization, so subscribers are not serialized
        /// with the object.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
