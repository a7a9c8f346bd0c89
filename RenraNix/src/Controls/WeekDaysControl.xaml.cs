/*
 * Shows a row of day-of-week toggle buttons, ordered from StartDay. RenderWeekDays rebuilds the
 * whole row in the constructor and again each time StartDay changes. It asks DateTimeUtil for the
 * ordered days, makes one equal star column per day, and creates a WeekDayToggleButton for each
 * day. Each button's DataContext is this control, and its IsChecked binds to that day's Checked
 * property. The checked flags live on the control rather than on the buttons, so rebuilding the
 * row keeps the selection.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using RenraNix.Localization;
using ToggleButton = System.Windows.Controls.Primitives.ToggleButton;

namespace RenraNix.Controls
{
	public partial class WeekDaysControl
	{
		public static readonly DependencyProperty FridayCheckedProperty = DependencyProperty.Register("FridayChecked", typeof(bool),
			typeof(WeekDaysControl), new PropertyMetadata(false));

		public static readonly DependencyProperty MondayCheckedProperty = DependencyProperty.Register("MondayChecked", typeof(bool),
			typeof(WeekDaysControl), new PropertyMetadata(false));

		public static readonly DependencyProperty SaturdayCheckedProperty = DependencyProperty.Register("SaturdayChecked", typeof(bool),
			typeof(WeekDaysControl), new PropertyMetadata(false));

		/// <summary>
		/// Sunday is the default first day, so a control with no StartDay set starts its row on
		/// Sunday.
		/// </summary>
		public static readonly DependencyProperty StartDayProperty = DependencyProperty.Register("StartDay", typeof(DayOfWeek),
			typeof(WeekDaysControl), new PropertyMetadata(DayOfWeek.Sunday));

		public static readonly DependencyProperty SundayCheckedProperty = DependencyProperty.Register("SundayChecked", typeof(bool),
			typeof(WeekDaysControl), new PropertyMetadata(false));

		public static readonly DependencyProperty ThursdayCheckedProperty = DependencyProperty.Register("ThursdayChecked", typeof(bool),
			typeof(WeekDaysControl), new PropertyMetadata(false));

		public static readonly DependencyProperty TuesdayCheckedProperty = DependencyProperty.Register("TuesdayChecked", typeof(bool),
			typeof(WeekDaysControl), new PropertyMetadata(false));

		public static readonly DependencyProperty WednesdayCheckedProperty = DependencyProperty.Register("WednesdayChecked", typeof(bool),
			typeof(WeekDaysControl), new PropertyMetadata(false));

		public static readonly DependencyProperty HasErrorProperty = DependencyProperty.Register("HasError", typeof(bool), typeof(WeekDaysControl));

		public bool FridayChecked
		{
			get => (bool)GetValue(FridayCheckedProperty);
			set => SetValue(FridayCheckedProperty, value);
		}

		public bool MondayChecked
		{
			get => (bool)GetValue(MondayCheckedProperty);
			set => SetValue(MondayCheckedProperty, value);
		}

		public bool SaturdayChecked
		{
			get => (bool)GetValue(SaturdayCheckedProperty);
			set => SetValue(SaturdayCheckedProperty, value);
		}

		public DayOfWeek StartDay
		{
			get => (DayOfWeek)GetValue(StartDayProperty);
			set => SetValue(StartDayProperty, value);
		}

		public bool SundayChecked
		{
			get => (bool)GetValue(SundayCheckedProperty);
			set => SetValue(SundayCheckedProperty, value);
		}

		public bool ThursdayChecked
		{
			get => (bool)GetValue(ThursdayCheckedProperty);
			set => SetValue(ThursdayCheckedProperty, value);
		}

		public bool TuesdayChecked
		{
			get => (bool)GetValue(TuesdayCheckedProperty);
			set => SetValue(TuesdayCheckedProperty, value);
		}

		public bool WednesdayChecked
		{
			get => (bool)GetValue(WednesdayCheckedProperty);
			set => SetValue(WednesdayCheckedProperty, value);
		}

		public bool HasError
		{
			get => (bool)GetValue(HasErrorProperty);
			set => SetValue(HasErrorProperty, value);
		}

		public WeekDaysControl()
		{
			InitializeComponent();
			RenderWeekDays();
		}

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);

			if (e.Property.Name == "StartDay")
			{
				RenderWeekDays();
			}
		}

		/// <summary>
		/// Maps a day to its localized label and the name of its Checked property. The Monday
		/// values set first are what any value outside the seven cases gets.
		/// </summary>
		private static void GetDayTitleAndCheckedPath(DayOfWeek dayOfWeek, out string title, out string checkedPath)
		{
			title = LocalizationStrings.Monday;
			checkedPath = "MondayChecked";

			switch (dayOfWeek)
			{
				case DayOfWeek.Sunday:
					title = LocalizationStrings.Sunday;
					checkedPath = "SundayChecked";
					break;
				case DayOfWeek.Monday:
					title = LocalizationStrings.Monday;
					checkedPath = "MondayChecked";
					break;
				case DayOfWeek.Tuesday:
					title = LocalizationStrings.Tuesday;
					checkedPath = "TuesdayChecked";
					break;
				case DayOfWeek.Wednesday:
					title = LocalizationStrings.Wednesday;
					checkedPath = "WednesdayChecked";
					break;
				case DayOfWeek.Thursday:
					title = LocalizationStrings.Thursday;
					checkedPath = "ThursdayChecked";
					break;
				case DayOfWeek.Friday:
					title = LocalizationStrings.Friday;
					checkedPath = "FridayChecked";
					break;
				case DayOfWeek.Saturday:
					title = LocalizationStrings.Saturday;
					checkedPath = "SaturdayChecked";
					break;
			}
		}

		public void RenderWeekDays()
		{
			// Without the container there is nowhere to put the row, so the call does nothing.
			if (WeekDaysContainer == null)
			{
				return;
			}

			// Invoke on the current thread's dispatcher runs the delegate synchronously when
			// called from that thread, so the row is in place when RenderWeekDays returns.
			Dispatcher.CurrentDispatcher.Invoke(new Action(() =>
			{
				var daysOfWeek = Garlelio.Shared.Helpers.DateTimeUtil.GetListOfWeekDays(StartDay);

				// Star widths are relative, so equal values give equal columns. With seven days,
				// each value is 100 / 7 ≈ 14.29.
				var width = 100d / daysOfWeek.Count;
				var grid = new Grid();

				for (var i = 0; i < daysOfWeek.Count; i++)
				{
					grid.ColumnDefinitions.Add(new ColumnDefinition
					{
						Width = new GridLength(width, GridUnitType.Star)
					});
				}

				for (var i = 0; i < daysOfWeek.Count; i++)
				{
					GetDayTitleAndCheckedPath(daysOfWeek[i], out var title, out var checkedPath);

					var toggleButton = new WeekDayToggleButton
					{
						Content = title,
						DataContext = this,
						CornerRadius = GetCornerRadiusForDay(i),
						Style = (Style)Application.Current.Resources["DaysButtonStyle"],
					};

					// A string path binds against the DataContext set above, which is this
					// control. IsChecked binds two-way by default in WPF, so clicking a button
					// updates the matching property.
					toggleButton.SetBinding(ToggleButton.IsCheckedProperty, checkedPath);
					grid.Children.Add(toggleButton);
					Grid.SetColumn(toggleButton, i);
				}

				// Replacing the child discards the previous buttons and their bindings.
				WeekDaysContainer.Child = grid;
			}));
		}

		/// <summary>
		/// Takes a column index. Index 0 gets the container's left corners and index 6 gets its
		/// right corners, so with seven days the row's outer rounding matches the container. Every
		/// other index is square.
		/// </summary>
		private CornerRadius GetCornerRadiusForDay(int day)
		{
			if (day == 0)
			{
				return new CornerRadius(WeekDaysContainer.CornerRadius.TopLeft, 0, 0, WeekDaysContainer.CornerRadius.BottomLeft);
			}
			if (day == 6)
			{
				return new CornerRadius(0, WeekDaysContainer.CornerRadius.TopRight, WeekDaysContainer.CornerRadius.BottomRight, 0);
			}

			return new CornerRadius(0);
		}
	}
}
