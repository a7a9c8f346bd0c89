/*
 * Lets the user set or clear one keyboard shortcut. The button clears a shortcut that has a value,
 * and opens a modal to record one when it is empty. Every non-null value assigned to Shortcut is
 * also passed to ShortcutHandler.AddToTempList by OnPropertyChanged, so ShortcutHandler should be
 * bound before Shortcut.
 */
using System;
using System.Windows;
using RenraNix.Handlers.Interfaces;
using RenraNix.Helpers;
using RenraNix.View.Modals;
using RenraNix.ViewModels;

namespace RenraNix.Controls
{
	public partial class ShortcutControl
	{
		public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(ShortcutControl), new PropertyMetadata(string.Empty));

		public static readonly DependencyProperty ShortcutProperty = DependencyProperty.Register("Shortcut", typeof(Garlelio.Shared.Model.ShortcutModel), typeof(ShortcutControl));

		public static readonly DependencyProperty ShortcutsHandlerProperty
			= DependencyProperty.Register("ShortcutHandler", typeof(IShortcutsHandler), typeof(ShortcutControl));

		public string Text
		{
			get => (string)GetValue(TextProperty);
			set => SetValue(TextProperty, value);
		}

		public Garlelio.Shared.Model.ShortcutModel Shortcut
		{
			get => (Garlelio.Shared.Model.ShortcutModel)GetValue(ShortcutProperty);
			set => SetValue(ShortcutProperty, value);
		}

		public IShortcutsHandler ShortcutHandler
		{
			get => (IShortcutsHandler)GetValue(ShortcutsHandlerProperty);
			set => SetValue(ShortcutsHandlerProperty, value);
		}

		public ShortcutControl()
		{
			InitializeComponent();
		}

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);
			if (e.Property.Name == "Shortcut" && Shortcut != null)
			{
				ShortcutHandler.AddToTempList(Shortcut);
			}
		}

		private async void ClearSetShortcutButtonClick(object sender, RoutedEventArgs e)
		{
			if (Shortcut == null || ShortcutHandler == null)
			{
				throw new Exception("Shortcut or ShortcutHandler is not set");
			}

			// When the shortcut is empty, the modal works on a new model built from the current
			// one, and only a result that was not cancelled replaces Shortcut.
			if (Shortcut.IsEmpty)
			{
				var createShortcutModal = new CreateShortcutModal(new CreateShortcutViewModel(new Garlelio.Shared.Model.ShortcutModel(Shortcut), ShortcutHandler))
				{
					Owner = GarlelioWindow.PreferenceWindow
				};
				var result = await createShortcutModal.ShowModalAsync();

				if (!result.Cancelled)
				{
					Shortcut = new Garlelio.Shared.Model.ShortcutModel(result.Result);
				}
			}
			else
			{
				// The old value leaves the temporary list here. The empty model of the same type
				// assigned next is added back through OnPropertyChanged, because it is not null.
				ShortcutHandler.RemoveFromTempList(Shortcut);
				Shortcut = new Garlelio.Shared.Model.ShortcutModel(Shortcut.ShortcutType, string.Empty);
			}
		}
	}
}
