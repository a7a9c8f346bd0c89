/*
 * Describes one keyboard shortcut: its type and key text. It raises change notifications for those
 * two values and for the values derived from them. IsGlobal and IsEmpty are computed on each read,
 * so each setter also announces its dependent property so bindings re-read it.
 */
using Garlelio.Shared.Enums;
using Garlelio.Shared.Model.Base;
using System;
using System.ComponentModel;

namespace Garlelio.Shared.Model
{
	[Serializable]
	public class ShortcutModel : BaseModel, INotifyPropertyChanged
	{
		private Shortcuts _shortcutType;

		public Shortcuts ShortcutType
		{
			get { return _shortcutType; }
			set
			{
				_shortcutType = value;
				OnPropertyChanged(nameof(ShortcutType));
				// IsGlobal depends on ShortcutType, so it is announced here too, or bindings would
				// keep a stale value.
				OnPropertyChanged(nameof(IsGlobal));
			}
		}

		/// <summary>
		/// Only the show/hide-app and start/stop-timer shortcuts count as global.
		/// </summary>
		public bool IsGlobal => ShortcutType switch
		{
			Shortcuts.SHOW_HIDE_APP or Shortcuts.START_STOP_TIMER => true,
			_ => false
		};

		/// <summary>
		/// Whitespace-only text also counts as empty.
		/// </summary>
		public bool IsEmpty => string.IsNullOrWhiteSpace(Text);

		[System.NonSerialized]
		public const char KEYS_SPLITTER = '+';

		private string _text;

		public string Text
		{
			get { return _text; }
			set
			{
				_text = value;
				OnPropertyChanged("Text");
				// IsEmpty is derived from Text, so it is announced after every change.
				OnPropertyChanged(nameof(IsEmpty));
			}
		}

		public ShortcutModel()
		{
		}
		public ShortcutModel(ShortcutModel shortcutModel)
		{
			// A null source leaves a default object with no type change and null text.
			if (shortcutModel == null) return;

			// Goes through the setters, so each assignment raises change notifications.
			Text = shortcutModel.Text;
			ShortcutType = shortcutModel.ShortcutType;
		}

		public ShortcutModel(Shortcuts shortcutType, string shortcutText)
		{
			ShortcutType = shortcutType;
			Text = shortcutText;
		}

		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// A null name follows the PropertyChangedEventArgs convention for "all properties".
		/// </summary>
		protected void OnPropertyChanged(string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
