/*
 * A search box that can collapse to a square icon and widen into a text box, and that runs a bound
 * command on the entered text. Text changes go through a 600 ms wait before icon visibility is
 * refreshed and the command is run, either with the text when SearchImmediately is set or with
 * null once the text is empty; otherwise Enter runs it. IsInSearchMode, WithExtendAnimation,
 * DefaultWidth and DefaultHeight together decide the control's width through SetValidControlWidth,
 * which either sets it or animates it.
 */
#nullable enable
using RenraNix.Helpers;
using RenraNix.Localization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace RenraNix.Controls
{
	/// <summary>
	/// Interaction logic for SearchTextBox.xaml
	/// </summary>
	public partial class SearchTextBox : UserControl
	{
		#region Dependency properties

		/// <summary>
		/// Prefix for the icon image paths; RefreshIconsSource appends "/x_icon.png" or
		/// "/Search.png" to it.
		/// </summary>
		public static readonly DependencyProperty AssetsBasePathProperty =
			DependencyProperty.Register("AssetsBasePath", typeof(string), typeof(SearchTextBox), new PropertyMetadata("/Assets/LightTheme"));

		/// <summary>
		/// Shortest text that Enter will search for; the SearchImmediately path does not check it.
		/// </summary>
		public static readonly DependencyProperty MinSearchTextLengthProperty =
			DependencyProperty.Register("MinSearchTextLength", typeof(int), typeof(SearchTextBox), new PropertyMetadata(1));

		public static readonly DependencyProperty DefaultHeightProperty =
			DependencyProperty.Register("DefaultHeight", typeof(double), typeof(SearchTextBox), new PropertyMetadata(32.0));

		/// <summary>
		/// Width of the expanded control; the collapsed width is DefaultHeight, which makes the
		/// control square.
		/// </summary>
		public static readonly DependencyProperty DefaultWidthProperty =
			DependencyProperty.Register("DefaultWidth", typeof(double), typeof(SearchTextBox), new PropertyMetadata(177.0));

		public static readonly DependencyProperty PlaceholderProperty =
			DependencyProperty.Register("Placeholder", typeof(string), typeof(SearchTextBox), new PropertyMetadata($"{LocalizationStrings.Search}..."));

		public static readonly DependencyProperty SearchCommandProperty =
			DependencyProperty.Register("SearchCommand", typeof(ICommand), typeof(SearchTextBox), new PropertyMetadata(null));

		/// <summary>
		/// Milliseconds, used both for the width animation and for the wait before the text box
		/// gets focus.
		/// </summary>
		public static readonly DependencyProperty WidthAnimationDurationProperty =
			DependencyProperty.Register("WidthAnimationDuration", typeof(double), typeof(SearchTextBox), new PropertyMetadata(150.0));

		private static readonly DependencyProperty IsInSearchModeProperty =
			DependencyProperty.Register("IsInSearchMode", typeof(bool), typeof(SearchTextBox), new PropertyMetadata(false));

		private static readonly DependencyProperty SearchImmediatelyProperty =
			DependencyProperty.Register("SearchImmediately", typeof(bool), typeof(SearchTextBox), new PropertyMetadata(false));

		/// <summary>
		/// When false the control always keeps DefaultWidth and never leaves search mode on losing
		/// focus.
		/// </summary>
		private static readonly DependencyProperty WithExtendAnimationProperty =
			DependencyProperty.Register("WithExtendAnimation", typeof(bool), typeof(SearchTextBox), new PropertyMetadata(false));

		#endregion

		#region Constructors

		/// <summary>
		/// Width is set here without animation, because there is no rendered width yet to animate
		/// from.
		/// </summary>
		public SearchTextBox()
		{
			InitializeComponent();
			RefreshIconsSource();
			RefreshSearchModeState();
			SetValidControlWidth(false);
			this.Height = DefaultHeight;
		}

		#endregion

		#region Properties

		public string AssetsBasePath
		{
			get { return (string)this.GetValue(AssetsBasePathProperty); }
			set { this.SetValue(AssetsBasePathProperty, value); }
		}

		public bool IsInSearchMode
		{
			get { return (bool)this.GetValue(IsInSearchModeProperty); }
			set { this.SetValue(IsInSearchModeProperty, value); }
		}

		public bool IsMainTextBoxEmpty
		{
			get { return string.IsNullOrEmpty(mainTextBox.Text); }
		}

		public int MinSearchTextLength
		{
			get { return (int)this.GetValue(MinSearchTextLengthProperty); }
			set { this.SetValue(MinSearchTextLengthProperty, value); }
		}

		public double DefaultWidth
		{
			get { return (double)this.GetValue(DefaultWidthProperty); }
			set { this.SetValue(DefaultWidthProperty, value); }
		}

		public double DefaultHeight
		{
			get { return (double)this.GetValue(DefaultHeightProperty); }
			set { this.SetValue(DefaultHeightProperty, value); }
		}

		public string Placeholder
		{
			get { return (string)this.GetValue(PlaceholderProperty); }
			set { this.SetValue(PlaceholderProperty, value); }
		}

		public ICommand SearchCommand
		{
			get { return (ICommand)this.GetValue(SearchCommandProperty); }
			set { this.SetValue(SearchCommandProperty, value); }
		}

		public double WidthAnimationDuration
		{
			get { return (double)this.GetValue(WidthAnimationDurationProperty); }
			set { this.SetValue(WidthAnimationDurationProperty, value); }
		}

		public bool SearchImmediately
		{
			get { return (bool)this.GetValue(SearchImmediatelyProperty); }
			set { this.SetValue(SearchImmediatelyProperty, value); }
		}

		public bool WithExtendAnimation
		{
			get { return (bool)this.GetValue(WithExtendAnimationProperty); }
			set { this.SetValue(WithExtendAnimationProperty, value); }
		}

		#endregion

		#region Protected methods

		protected override void OnPreviewLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
		{
			base.OnPreviewLostKeyboardFocus(e);

			// Only the expanding variant collapses when focus goes; the change goes through
			// OnPropertyChanged, which shrinks the control.
			if (WithExtendAnimation)
			{
				IsInSearchMode = false;
			}
		}

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);

			if (e.Property.Name == nameof(IsInSearchMode))
			{
				// Runs on both entering and leaving search mode, so the width follows the new
				// state.
				SetValidControlWidth(true);

				if (IsInSearchMode)
				{
					// Focus waits for the widening animation (150 ms by default) so the text box
					// is already at its full width.
					Dispatcher.Invoke(new System.Func<Task>(async () =>
					{
						await Task.Delay((int)WidthAnimationDuration);

						mainTextBox.Focus();
					}));
				}
			}
			else if (e.Property.Name == nameof(AssetsBasePath))
			{
				RefreshIconsSource();
			}
			else if (e.Property.Name == nameof(DefaultHeight))
			{
				this.Height = DefaultHeight;
			}
			else if (e.Property.Name == nameof(DefaultWidth))
			{
				SetValidControlWidth(true);
			}
			else if (e.Property.Name == nameof(WithExtendAnimation))
			{
				// Turning the animation on or off changes the valid width at once, for example
				// from 177 to 32 when not in search mode.
				SetValidControlWidth(true);
				RefreshSearchModeState();
			}
		}

		#endregion

		#region Event listeneres

		private void MainTextBoxIsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			mainTextBoxBorder.BorderBrush = mainTextBox.IsKeyboardFocused ? Application.Current.Resources["FocusedSearchTextBoxBorderColor"] as SolidColorBrush
																		  : Application.Current.Resources["BorderColor"] as SolidColorBrush;
		}

		/// <summary>
		/// Any text change that comes while this wait runs is ignored; the command then sees the
		/// text as it is when the wait ends.
		/// </summary>
		private const int TYPING_DELAY_MILISECONDS = 600;

		/// <summary>
		/// Set only during ClearSearchSilently, so that clearing makes the change handler return at
		/// once.
		/// </summary>
		private bool _silentSearchTextClear = false;

		private bool IsSearchInProgress => _typingTask != null;

		private Task? _typingTask = null;

		private async void MainTextBoxTextChanged(object sender, TextChangedEventArgs e)
		{
			// A change during a running wait starts no second wait, so typing "abc" quickly gives
			// one run with "abc".
			if (_silentSearchTextClear || IsSearchInProgress)
			{
				return;
			}

			try
			{
				_typingTask = Task.Delay(TYPING_DELAY_MILISECONDS);

				await _typingTask;

				RefreshSearchModeState();

				// In this mode every change searches, with the current text and no
				// MinSearchTextLength check.
				if (SearchImmediately)
				{
					if (SearchCommand != null && SearchCommand.CanExecute(mainTextBox.Text))
					{
						SearchCommand.Execute(mainTextBox.Text);
					}

					return;
				}

				// Without SearchImmediately only an emptied box runs the command, with null, so
				// the search resets; non-empty text waits for Enter.
				if (string.IsNullOrEmpty(mainTextBox.Text) && SearchCommand != null && SearchCommand.CanExecute(null))
				{
					SearchCommand.Execute(null);
				}
			}
			finally
			{
				// Cleared in finally so that a throwing command still lets later changes through.
				_typingTask = null;
			}
		}

		private void OnKeyUp(object sender,
							 KeyEventArgs e)
		{
			if (e.Key == Key.Enter || e.Key == Key.Return)
			{
				// Enter searches only in search mode and only when the text is long enough; a null
				// text fails the length test.
				if (IsInSearchMode && !SearchImmediately && CanExecuteSearchCommand())
				{
					SearchCommand.Execute(mainTextBox.Text);
				}
			}
		}

		private void PrimaryMagnifierIconMouseUp(object sender, MouseButtonEventArgs e)
		{
			IsInSearchMode = true;
		}

		private void XIconMouseUp(object sender, MouseButtonEventArgs e)
		{
			if (IsMainTextBoxEmpty)
			{
				return;
			}

			// With the extend animation the box stays open after clearing; without it, search mode
			// ends.
			if (!WithExtendAnimation)
			{
				IsInSearchMode = false;
			}

			// This sets off the text change handler, which resets the search after the wait.
			mainTextBox.Text = string.Empty;
		}

		private bool CanExecuteSearchCommand()
		{
			return SearchCommand != null && (mainTextBox.Text?.Length >= MinSearchTextLength) && SearchCommand.CanExecute(mainTextBox.Text);
		}

		#endregion

		#region Public methods

		public void ClearSearch()
		{
			mainTextBox.Text = null;
		}

		public void ClearSearchSilently()
		{
			try
			{
				// The flag is reset in finally, so a throw while clearing does not leave later
				// changes ignored.
				_silentSearchTextClear = true;
				ClearSearch();
			}
			finally
			{
				_silentSearchTextClear = false;
			}
		}

		#endregion

		#region Private methods

		private void RefreshIconsSource()
		{
			xIcon.Source = Accessories.GetImageSourceFromResources(AssetsBasePath + "/x_icon.png");
			secondryMagnifierIcon.Source = Accessories.GetImageSourceFromResources(AssetsBasePath + "/Search.png");
			primaryMagnifierIcon.Source = Accessories.GetImageSourceFromResources(AssetsBasePath + "/Search.png");
		}

		private void RefreshSearchModeState()
		{
			(xIcon.Parent as UIElement).Visibility = IsMainTextBoxEmpty ? Visibility.Collapsed : Visibility.Visible;
			(secondryMagnifierIcon.Parent as UIElement).Visibility = IsMainTextBoxEmpty ? Visibility.Visible : Visibility.Collapsed;
		}

		private void SetValidControlWidth(bool animate = true)
		{
			// With defaults 177 and 32, an expanding box out of search mode gets width 32; all
			// other cases get 177.
			double validWidth = (IsInSearchMode || !WithExtendAnimation ? DefaultWidth : DefaultHeight);

			if (!animate || !WithExtendAnimation)
			{
				this.Width = validWidth;
			}
			else
			{
				// Starts from the current rendered width, so a change midway through an animation
				// does not jump.
				var animation = new DoubleAnimation(this.ActualWidth, validWidth, new Duration(System.TimeSpan.FromMilliseconds(WidthAnimationDuration)));

				this.BeginAnimation(FrameworkElement.WidthProperty, animation);
			}
		}

		#endregion
	}
}
