/*
 * Hosts a day timeline of tracking items, which a renderer draws into MainGrid with hour labels in
 * TimesGrid. Assigning AutoTrackerViewModel subscribes to its events, copies its TrackingItems
 * into a private list and redraws everything with fresh colors. After that, the view model's
 * events replace or extend the list and redraw through the dispatcher. Changing StartHour, EndHour
 * or HourStep rebuilds the skeleton and the items, while a grid resize redraws only the items
 * after a short pause. Clicks on drawn items go to ItemClickedCommand, and Dispose detaches the
 * handlers and drops the list.
 */
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Model;
using RenraNix.Controls.Timeline.Renderer;
using RenraNix.Extensions;
using RenraNix.ViewModels.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RenraNix.Controls.Timeline
{
    /// <summary>
    /// Interaction logic for ATTimelineControl.xaml
    /// </summary>
    public partial class ATTimelineControl : UserControl, IDisposable
    {
        #region Dependency Properties

        /// <summary>
        /// The defaults give a full day from midnight to midnight in one-hour columns. These three
        /// values are passed to the renderer on every full redraw.
        /// </summary>
        public static readonly DependencyProperty StartHourProperty = DependencyProperty.Register(
            nameof(StartHour), typeof(int), typeof(ATTimelineControl), new PropertyMetadata(0));

        public static readonly DependencyProperty EndHourProperty = DependencyProperty.Register(
            nameof(EndHour), typeof(int), typeof(ATTimelineControl), new PropertyMetadata(24));

        public static readonly DependencyProperty HourStepProperty = DependencyProperty.Register(
            nameof(HourStep), typeof(int), typeof(ATTimelineControl), new PropertyMetadata(1));

        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            nameof(Title), typeof(string), typeof(ATTimelineControl));

        public static readonly DependencyProperty TimelineHeightProperty = DependencyProperty.Register(
            nameof(TimelineHeight), typeof(double), typeof(ATTimelineControl), new PropertyMetadata(22d));

        public static readonly DependencyProperty AutoTrackerViewModelProperty = DependencyProperty.Register(
            nameof(AutoTrackerViewModel), typeof(IAutoTrackerViewModel), typeof(ATTimelineControl), new PropertyMetadata());

        public static readonly DependencyProperty ItemClickedCommandProperty = DependencyProperty.Register(
            nameof(ItemClickedCommand), typeof(ICommand), typeof(ATTimelineControl), new PropertyMetadata());

        #endregion

        #region Properties

        public int StartHour
        {
            get { return (int)GetValue(StartHourProperty); }
            set { SetValue(StartHourProperty, value); }
        }

        public int EndHour
        {
            get { return (int)GetValue(EndHourProperty); }
            set { SetValue(EndHourProperty, value); }
        }

        public int HourStep
        {
            get { return (int)GetValue(HourStepProperty); }
            set { SetValue(HourStepProperty, value); }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public double TimelineHeight
        {
            get { return (double)GetValue(TimelineHeightProperty); }
            set { SetValue(TimelineHeightProperty, value); }
        }

        public IAutoTrackerViewModel AutoTrackerViewModel
        {
            get { return (IAutoTrackerViewModel)GetValue(AutoTrackerViewModelProperty); }
            set { SetValue(AutoTrackerViewModelProperty, value); }
        }

        public ICommand ItemClickedCommand
        {
            get { return (ICommand)GetValue(ItemClickedCommandProperty); }
            set { SetValue(ItemClickedCommandProperty, value); }
        }

        #endregion

        /// <summary>
        /// Private copy of the items currently drawn. It is null until a view model is assigned and
        /// again after Dispose, and the renderer skips item drawing when it receives null.
        /// </summary>
        private List<TrackingItem> _allItems;
        /// <summary>
        /// Set while a delayed resize redraw is pending, so SizeChanged events that arrive during
        /// the wait are ignored.
        /// </summary>
        private bool _gridSizeChangingInProgress = false;

        private readonly ATTimelineRenderer _aTimelineRenderer;

        public ATTimelineControl()
        {
            InitializeComponent();

            // The renderer keeps references to both grids and clears and refills their columns and
            // children on each render.
            _aTimelineRenderer = new ATTimelineRenderer(MainGrid, TimesGrid, ApplicationConstants.ATTimelineColors);
            _aTimelineRenderer.OnItemClicked += OnTimelineItemClicked;

            MainGrid.SizeChanged += MainGrid_SizeChanged;
        }

        /// <summary>
        /// Detaches the grid, renderer and view model handlers that the constructor and
        /// OnPropertyChanged attached, then clears the view model property and drops the item list.
        /// </summary>
        public void Dispose()
        {
            if (MainGrid != null)
            {
                MainGrid.SizeChanged -= MainGrid_SizeChanged;
            }

            if (_aTimelineRenderer != null)
            {
                _aTimelineRenderer.OnItemClicked -= OnTimelineItemClicked;
            }

            if (AutoTrackerViewModel != null)
            {
                AutoTrackerViewModel.NewTrackingItemAdded -= AutoTrackerViewModel_NewTrackingItemAdded;
                AutoTrackerViewModel.SearchDateChanged -= AutoTrackerViewModel_SearchDateChanged;
            }

            this.ClearValueSafe(AutoTrackerViewModelProperty);
            _allItems = null;
        }

        /// <summary>
        /// Only the items are redrawn here. The skeleton columns are star-sized and resize with the
        /// grid, but item widths and margins are pixel values computed from the current width.
        /// </summary>
        private async void MainGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_gridSizeChangingInProgress)
            {
                return; // Do not want any unnecessary density
            }

            try
            {
                _gridSizeChangingInProgress = true;
                await Task.Delay(TimeSpan.FromSeconds(0.2)); // Timeline rendering itself takes time. It's better to hold rendering a little bit to decrease density.

                // Reads _allItems after the delay, so it draws whatever list is current at that
                // moment.
                _aTimelineRenderer.RenderTimelineItems(_allItems);
            }
            finally
            {
                _gridSizeChangingInProgress = false;
            }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property.Name == nameof(AutoTrackerViewModel))
            {
                if (e.OldValue is IAutoTrackerViewModel oldViewModel)
                {
                    oldViewModel.NewTrackingItemAdded -= AutoTrackerViewModel_NewTrackingItemAdded;
                    oldViewModel.SearchDateChanged -= AutoTrackerViewModel_SearchDateChanged;
                }

                // Setting the property to null leaves the control unsubscribed, with the drawn
                // timeline and _allItems left as they were.
                if (AutoTrackerViewModel == null)
                {
                    return;
                }

                // Handlers are added on every assignment and removed from the previous view
                // model above, so only the current view model stays subscribed.
                AutoTrackerViewModel.NewTrackingItemAdded += AutoTrackerViewModel_NewTrackingItemAdded;
                AutoTrackerViewModel.SearchDateChanged += AutoTrackerViewModel_SearchDateChanged;
                // ToList takes a copy, so items appended later by NewTrackingItemAdded change only
                // this control's list and not the view model's collection.
                _allItems = AutoTrackerViewModel.TrackingItems.ToList();

				// Passing true clears the color assignments, so the new view model's items take
				// colors from the start of the shuffled order.
				_aTimelineRenderer.RenderAll(_allItems, StartHour, EndHour, HourStep, true);
			}
			else if (e.Property.Name == nameof(StartHour)
				|| e.Property.Name == nameof(EndHour) || e.Property.Name == nameof(HourStep))
			{
				// Any of the three range properties rebuilds columns and labels and redraws the
				// items, keeping the existing color assignments.
				_aTimelineRenderer.RenderAll(_allItems, StartHour, EndHour, HourStep);
			}
        }

        /// <summary>
        /// The redraw is queued through App.DispatcherWrapper with this control, because it touches
        /// UI elements. The incoming list is copied before it is drawn.
        /// </summary>
        private void AutoTrackerViewModel_SearchDateChanged(DateTime date, IList<TrackingItem> trackingItemsForDate)
        {
            App.DispatcherWrapper.InvokeAsync(this, () =>
            {
                _allItems = trackingItemsForDate.ToList();
                _aTimelineRenderer.RenderAll(_allItems, StartHour, EndHour, HourStep);
            });
        }

        /// <summary>
        /// Appends to the private list, then redraws the whole timeline rather than only the new
        /// item.
        /// </summary>
        private void AutoTrackerViewModel_NewTrackingItemAdded(TrackingItem newTrackingItem)
        {
            App.DispatcherWrapper.InvokeAsync(this, () =>
            {
                _allItems.Add(newTrackingItem);
                _aTimelineRenderer.RenderAll(_allItems, StartHour, EndHour, HourStep);
            });
        }

        /// <summary>
        /// Nothing happens when no command is bound or when CanExecute refuses the item.
        /// </summary>
        private void OnTimelineItemClicked(TrackingItem trackingItem)
        {
            if (ItemClickedCommand != null && ItemClickedCommand.CanExecute(trackingItem))
            {
                ItemClickedCommand.Execute(trackingItem);
            }
        }
    }
}
