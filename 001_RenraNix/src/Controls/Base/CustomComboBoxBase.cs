#nullable enable
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Logger;
using RenraNix.Helpers;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace RenraNix.Controls.Base
{
	/// <summary>
	/// Base for combo boxes reaching named template parts; these return null until the template is
	/// applied.
	/// </summary>
	public abstract class CustomComboBoxBase : ComboBox
	{
		protected const string ITEMS_PRESENTER_COMPONENT_NAME = nameof(ItemsPresenter);
		protected const string EDITABLE_TEXT_BOX_NAME = "PART_EditableTextBox";
		protected const string SCROLL_VIEWER_NAME = "DropDownScrollViewer";
		protected const double DEFAULT_ITEM_HEIGHT = 32.62;
		protected const int TYPING_DELAY_MILISECONDS = 600;

		public TextBox? EditableTextBox => this.GetTemplateChildOrDefault<TextBox>(EDITABLE_TEXT_BOX_NAME);

		public ScrollViewer? ScrollViewer => this.GetTemplateChildOrDefault<ScrollViewer>(SCROLL_VIEWER_NAME);

		/// <summary>
		/// <para>
		/// Waits until the item containers are generated before returning the items presenter's <see cref="StackPanel"/>.
		/// </para>
		/// <para>
		/// Use this method when you want to be sure that the items are rendered first.
		/// </para>
		/// </summary>
		public async Task<StackPanel?> GetItemsStackAsync()
		{
			try
			{
				// Ready means containers are generated and, if there are items, the first one has
				// a container; an empty list counts as ready at once.
				await TaskUtil.WaitUntil(() =>
				{
					try
					{
						if (ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
						{
							return false;
						}

						if (Items == null || Items.Count == 0)
						{
							return true;
						}

						return ItemContainerGenerator.ContainerFromItem(Items[0]) != null;
					}
					catch (Exception ex)
					{
						GarlelioLogger.AddToLog($"Exception while waiting for items stack to be ready: {ex}", Microsoft.Extensions.Logging.LogLevel.Error);

						// An exception ends the wait instead of blocking the caller forever; the
						// lookup below may then still return null.
						return true;
					}
				});

				// Returns null when the presenter's first visual child is not a StackPanel, for
				// example with a different items panel.
				return VisualTreeHelper.GetChild(this.GetTemplateChildOrDefault<ItemsPresenter>(ITEMS_PRESENTER_COMPONENT_NAME), 0) is StackPanel stackPanel
					? stackPanel
					: null;
			}
			catch (Exception ex)
			{
				Garlelio.Shared.Logger.GarlelioLogger.AddToLog($"Exception while fetching items stack: {ex}", Microsoft.Extensions.Logging.LogLevel.Error);

				return null;
			}
		}

		public async Task ScrollToTheTopAsync()
		{
			if (ScrollViewer == null)
			{
				return;
			}

			// Delay lets the drop-down finish opening and laying out before scrolling, otherwise
			// the scroll can be lost.
			await Task.Delay(200);

			ScrollViewer.ScrollToHome();
		}

		/// <summary>
		/// Ctrl presses and Ctrl+A are filtered so selecting text does not start a search.
		/// </summary>
		internal static bool CanProceedKeyUp(System.Windows.Input.Key key)
		{
			bool isSelectAll = (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) && key == Key.A;
			bool isControlKey = key == Key.LeftCtrl || key == Key.RightCtrl;

			if (isSelectAll || isControlKey)
			{
				return false;
			}

			return true;
		}

		internal static void DeselectTextBox(TextBox? textBox)
		{
			if (textBox == null)
			{
				return;
			}

			textBox.SelectionLength = 0;
			// int.MaxValue moves the caret to the end of the text.
			textBox.CaretIndex = int.MaxValue;
		}

		/// <summary>
		/// Runs synchronously on the UI thread; defaultValue is returned when method is null.
		/// </summary>
		internal static bool InvokeOnMainThread(Func<bool> method, bool defaultValue = true)
		{
			bool result = defaultValue;

			Application.Current.Dispatcher.Invoke(new Action(() =>
			{
				if (method != null)
				{
					result = method();
				}
			}));

			return result;
		}
	}
}
