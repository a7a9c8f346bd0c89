/*
 * Hosts the start-time, end-time and duration inputs of a time entry and passes their behaviour to
 * a StartEndDurationHandler. The handler is built from the TimeEntry, DateAwareObject and
 * EntryDurationChangedListener values present when TimeEntry changes. Later changes to the other
 * two properties do not rebuild it, so they need to be set first. Unloading the control disposes
 * the handler, and RefreshControl asks the current handler to refresh.
 */
using System.Windows;
using System.Windows.Automation;
using RenraNix.Handlers;
using RenraNix.ViewModels.Interfaces;
using Garlelio.Shared.Model;

namespace RenraNix.Controls
{
	public partial class StartEndDurationControl
	{
		public static readonly DependencyProperty TimeEntryProperty = DependencyProperty.Register(nameof(TimeEntry), typeof(TimeEntry),
			typeof(StartEndDurationControl));

		public static readonly DependencyProperty EndTimeIsReadonlyProperty = DependencyProperty.Register(nameof(EndTimeIsReadonly), typeof(bool),
			typeof(StartEndDurationControl));

		public static readonly DependencyProperty DateAwareObjectProperty = DependencyProperty.Register(nameof(DateAwareObject), typeof(IDateAware),
			typeof(StartEndDurationControl));

		public static readonly DependencyProperty EntryDurationChangedListenerProperty =
			DependencyProperty.Register(nameof(EntryDurationChangedListener), typeof(IDurationChangedListener), typeof(StartEndDurationControl));

		private StartEndDurationHandler _handler;

		public TimeEntry TimeEntry
		{
			get => (TimeEntry)GetValue(TimeEntryProperty);
			set => SetValue(TimeEntryProperty, value);
		}

		public bool EndTimeIsReadonly
		{
			get => (bool)GetValue(EndTimeIsReadonlyProperty);
			set => SetValue(EndTimeIsReadonlyProperty, value);
		}

		public IDateAware DateAwareObject
		{
			get => (IDateAware)GetValue(DateAwareObjectProperty);
			set => SetValue(DateAwareObjectProperty, value);
		}

		public IDurationChangedListener EntryDurationChangedListener
		{
			get => (IDurationChangedListener)GetValue(EntryDurationChangedListenerProperty);
			set => SetValue(EntryDurationChangedListenerProperty, value);
		}

		public StartEndDurationControl()
		{
			InitializeComponent();
			Unloaded += StartEndDurationControl_Unloaded;
		}

		private void StartEndDurationControl_Unloaded(object sender, RoutedEventArgs e)
		{
			// After this, RefreshControl does nothing until a new TimeEntry value builds another
			// handler.
			_handler?.Dispose();
			_handler = null;
		}

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);

			if (e.Property.Name == "TimeEntry")
			{
				// A new handler is built on every TimeEntry change after disposing the previous
				// one.
				_handler?.Dispose();
				_handler = new StartEndDurationHandler(TimeEntry, DateAwareObject, startTimeControl, endTimeControl, durationControl, App.DispatcherWrapper,
					EntryDurationChangedListener);

				// InitialSetup is called once per handler, directly after it is built.
				_handler.InitialSetup();

				// The automation ids are set again on each rebuild, and they stay the same each
				// time, so UI automation can find the three boxes by fixed names.
				AutomationProperties.SetAutomationId(startTimeControl, "DETAILS_START_TIME_TEXT_BOX_ID");
				AutomationProperties.SetAutomationId(endTimeControl, "DETAILS_END_TIME_TEXT_BOX_ID");
				AutomationProperties.SetAutomationId(durationControl, "DETAILS_TOTAL_TIME_TEXT_BOX_ID");
			}
		}

		public void RefreshControl()
		{
			_handler?.Refresh();
		}
	}
}
