#nullable enable
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Model.Base;
using RenraNix.Extensions;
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
		protected const string PopupName = "PART_Popup";

		public static readonly DependencyProperty SelectedItemCustomProperty = DependencyProperty.Register(
			nameof(SelectedItemCustom),
			typeof(object),
			typeof(CustomComboBoxBase),
			new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		protected CustomComboBoxBase()
		{
			Loaded += (_, _) => OnLoaded();
			Unloaded += (_, _) => OnUnloaded();
		}

		/// <summary>
		/// The item the subclass selects itself; SelectedItem only follows the highlighted row of the
		/// drop-down.
		/// </summary>
		public object? SelectedItemCustom
		{
			get { return GetValue(SelectedItemCustomProperty); }
			set { SetValue(SelectedItemCustomProperty, value); }
		}

		public TextBox? EditableTextBox => this.GetTemplateChildOrDefault<TextBox>(EditableTextBoxName);

		public ScrollViewer? ScrollViewerControl => this.GetTemplateChildOrDefault<ScrollViewer>(SCROLL_VIEWER_NAME);

		/// <summary>
		/// Completed once the template is applied, so the template parts can be awaited.
		/// </summary>
		protected TaskCompletionSource<bool> TemplateApplyTaskCompletionSource { get; } = new TaskCompletionSource<bool>();

		protected virtual string EditableTextBoxName => EDITABLE_TEXT_BOX_NAME;

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// A CustomRichTextBox in the template reports its clearing to the subclass.
			if (this.GetChildOfType<CustomRichTextBox>() is CustomRichTextBox customRichTextBox)
			{
				customRichTextBox.OnTextCleared -= CustomRichTextBoxOnTextCleared;
				customRichTextBox.OnTextCleared += CustomRichTextBoxOnTextCleared;
			}

			TemplateApplyTaskCompletionSource.TrySetResult(true);
		}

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
			if (ScrollViewerControl == null)
			{
				return;
			}

			// Delay lets the drop-down finish opening and laying out before scrolling, otherwise
			// the scroll can be lost.
			await Task.Delay(200);

			ScrollViewerControl.ScrollToHome();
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

		/// <summary>
		/// A left click on an item of the drop-down goes to HandleLeftMouseClickAsync; a click
		/// elsewhere, for example in the text box, keeps the default handling.
		/// </summary>
		protected override async void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			base.OnPreviewMouseLeftButtonUp(e);

			var clickedFrameworkElement = (DependencyObject)e.OriginalSource;
			if (ContainerFromElement(clickedFrameworkElement) is not ComboBoxItem itemContainer)
			{
				return;
			}

			Task<bool> handleLeftMouseClickTask = HandleLeftMouseClickAsync(ItemContainerGenerator.ItemFromContainer(itemContainer), clickedFrameworkElement);

			// A click that is not taken at once keeps the combo box's own selection.
			if (handleLeftMouseClickTask.IsCompletedSuccessfully && !handleLeftMouseClickTask.Result)
			{
				return;
			}

			// Marked handled before the await, because the item would otherwise select itself first.
			e.Handled = true;
			await handleLeftMouseClickTask;
		}

		/// <summary>
		/// Returns true when the click was handled and the combo box's own selection must not run.
		/// </summary>
		protected virtual Task<bool> HandleLeftMouseClickAsync(object? clickedItem, DependencyObject clickedFrameworkElement)
		{
			return Task.FromResult(false);
		}

		protected virtual void CustomRichTextBoxOnTextCleared()
		{
		}

		protected virtual void OnLoaded()
		{
		}

		protected virtual void OnUnloaded()
		{
		}

		protected T? GetTemplateChildOrDefault<T>(string childName) where T : DependencyObject
		{
			return GetTemplateChild(childName) as T;
		}

		protected string? GetText()
		{
			return EditableTextBox?.Text;
		}

		protected void SetText(string text)
		{
			if (EditableTextBox != null)
			{
				EditableTextBox.Text = text;
			}
		}

		protected void PositionCursorToTheEndOfTheText()
		{
			DeselectTextBox(EditableTextBox);
		}

		protected bool IsIndexInValidRange(int index)
		{
			return index >= 0 && index < Items.Count;
		}

		/// <summary>
		/// Models are matched by id; other items by Equals.
		/// </summary>
		protected static bool AreItemsEqual(object? item1, object? item2)
		{
			if (item1 is IBaseModel model1 && item2 is IBaseModel model2)
			{
				return model1.id == model2.id;
			}

			return Equals(item1, item2);
		}

		protected static bool IsItemNullOrEmptyElement(object? item)
		{
			return item == null || (item is IBaseModel model && model.IsEmptyElement());
		}
	}
}
