/*
 * Draws a horizontal timeline into two WPF grids. The main grid holds one star-sized column per
 * hour step, with divider borders and a colored Border per item, and the times grid holds hour
 * labels centered under the dividers. RenderAll first rebuilds the skeleton, which records the
 * start, end, step and total spans, and then redraws the items using those spans. Each item's
 * column comes from its local start hour, and its offset and width are pixel values derived from
 * the grid's current width. Colors follow a shuffled order of the supplied list and are remembered
 * per TimelineColorKey until reset.
 */
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Model.Base;
using RenraNix.Extensions;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace RenraNix.Controls.Timeline.Renderer.Base
{
    public abstract class GridBasedTimelineRendererBase<TItem> : ITimelineRenderer<TItem> where TItem : ITimelineAware
    {
        public event Action<TItem> OnItemClicked;

        /// <summary>
        /// Holds the positions 0..n-1 of the color list, reordered once by Shuffle in the
        /// constructor. New color keys take colors in this order.
        /// </summary>
        private readonly List<int> _shuffledColorsIndexes = new List<int>();
        /// <summary>
        /// The locks are static, so rendering is serialized across every renderer instance, not
        /// only within this one.
        /// </summary>
        private static readonly Lock _renderLockObject = new();
        private static readonly Lock _renderSingleItemLockObject = new();
        private static readonly Lock _renderAllLockObject = new();

        /// <summary>
        /// Maps TimelineColorKey to a color string, so items sharing a key get the same color until
        /// ClearColorsDictionary runs.
        /// </summary>
        protected readonly Dictionary<string, string> _itemColorsDictionary = [];
        protected readonly Grid _mainGrid;
        protected readonly Grid _timesGrid;
        protected readonly IList<string> _itemColorsList;

        protected TimeSpan _startTimelineSpan;
        protected TimeSpan _endTimelineSpan;
        protected TimeSpan _stepTimelineSpan;
        protected TimeSpan _totalTimelineTime;

        /// <summary>
        /// Pixels per second of timeline, read from MainGrid's valid width; for example, a 1000 px
        /// grid over 8:00-18:00 (36000 s) gives about 0.028. It depends on _totalTimelineTime,
        /// which RenderTimelineSkeleton sets.
        /// </summary>
        protected double OneSecondPixels => (_mainGrid.GetValidWidth() / _totalTimelineTime.TotalSeconds);
        private int _currentColorIndex;

        public GridBasedTimelineRendererBase(Grid mainGrid, Grid timesGrid, IList<string> colorsList)
        {
            _mainGrid = mainGrid;
            _timesGrid = timesGrid;
            _itemColorsList = colorsList;

            for (int i = 0; i < colorsList.Count; i++)
            {
                _shuffledColorsIndexes.Add(i);
            }

            _shuffledColorsIndexes.Shuffle();
        }

        /// <summary>
        /// Zero-pads one-digit hours, so 8 gives 08:00 and 14 gives 14:00.
        /// </summary>
        internal virtual string GetHourStepDisplay(int step)
        {
            var stepString = step.ToString();

            if (stepString.Length > 1)
            {
                return stepString + ":00";
            }

            return "0" + stepString + ":00";
        }

        /// <summary>
        /// Rebuilds both grids from scratch and stores the spans RenderSingleItem relies on, so it
        /// must run before items are drawn for a new range.
        /// </summary>
        public void RenderTimelineSkeleton(int startHour, int endHour, int step)
        {
            using (_renderLockObject.EnterScope())
            {
                _startTimelineSpan = new TimeSpan(startHour, 0, 0);
                _endTimelineSpan = new TimeSpan(endHour, 0, 0);
                _stepTimelineSpan = new TimeSpan(step, 0, 0);
                _totalTimelineTime = new TimeSpan(endHour - startHour, 0, 0);

                _mainGrid.ColumnDefinitions.Clear();
                _mainGrid.Children.Clear();

                _timesGrid.ColumnDefinitions.Clear();
                _timesGrid.Children.Clear();

                // Example: 8 to 18 with step 2 gives 5 main columns of 20 stars each and 6 time
                // columns, with the two outer ones at 10 stars. Integer division drops any partial
                // step.
                var columsCount = (endHour - startHour) / step;
                var mainColumnDefinitionWidth = (double)100 / columsCount;
                var timesColumnCount = columsCount + 1;
                var timesLeftRightColumnDefinitionWidth = mainColumnDefinitionWidth / 2;

                for (int i = 0; i < columsCount; i++)
                {
                    _mainGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(mainColumnDefinitionWidth, GridUnitType.Star) });
                }

                // The half-width outer columns shift the time grid by half a column, so each inner
                // time column is centered on a main-grid divider. In the example, time column 1
                // covers 10-30 and centers on 20, the boundary at hour 10.
                for (int i = 0; i < timesColumnCount; i++)
                {
                    _timesGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(
                        i > 0 && i < timesColumnCount - 1 ? mainColumnDefinitionWidth : timesLeftRightColumnDefinitionWidth, GridUnitType.Star) });
                }

                // Every column except the last gets a 1 px right border as its divider.
                // SetResourceReference keeps the brush following resource and theme changes.
                for (int i = 0; i < columsCount; i++)
                {
                    var border = new Border()
                    {
                        BorderThickness = i == (columsCount - 1) ? new Thickness(0) : new Thickness(0, 0, 1, 0)
                    };

                    border.SetResourceReference(Border.BorderBrushProperty, "ATTimeLineForeground");

                    _mainGrid.Children.Add(border);
                    Grid.SetColumn(border, i);
                }

                // Adds one label per main column start (8, 10, 12, 14, 16 in the example), placed
                // in time columns 0 through columnCount-1.
                for (int j = 0; j < timesColumnCount - 1; j++)
                {
                    var timeText = new TextBlock() { Text = GetHourStepDisplay(startHour + (j * step)) };
                    timeText.SetResourceReference(TextBlock.ForegroundProperty, "ForegroundColor");

                    // The first label is left-aligned in the half-width leading column, so it
                    // starts at the grid's left edge.
                    if (j == 0)
                    {
                        timeText.HorizontalAlignment = HorizontalAlignment.Left;
                    }
                    else if (j == timesColumnCount - 1)
                    {
                        timeText.HorizontalAlignment = HorizontalAlignment.Right;
                    }
                    else
                    {
                        timeText.HorizontalAlignment = HorizontalAlignment.Center;
                    }

                    _timesGrid.Children.Add(timeText);
                    Grid.SetColumn(timeText, j);
                }
            }
        }

        /// <summary>
        /// Returns early when there is no list or the grid has no width yet, because widths and
        /// margins are computed from that width.
        /// </summary>
        public void RenderTimelineItems(IList<TItem> items, bool forceColorsChange = false)
        {
            using (_renderLockObject.EnterScope())
            {
                if (items == null || _mainGrid.ActualWidth <= 0)
                {
                    return;
                }

                // Removes only children tagged with an item, so the skeleton's divider borders
                // stay.
                _mainGrid.Children.RemoveItemsWhere(x => (x as FrameworkElement)?.Tag is TItem);

                // When forced, colors are reassigned from the start of the shuffled order, so a
                // key may get a different color than before.
                if (forceColorsChange)
                {
                    ClearColorsDictionary();
                }

                for (int i = 0; i < items.Count; i++)
                {
                    RenderSingleItem(items[i]);
                }
            }
        }

        public void RenderSingleItem(TItem item)
        {
            using (_renderSingleItemLockObject.EnterScope())
            {
                if (item == null || item.Start == null || item.End == null || _mainGrid.ActualWidth <= 0)
                {
                    return;
                }

                // Both times are converted from UTC to the configured zone, and only their time of
                // day is used, so the date is ignored.
                var itemStartSpan = item.Start.Value.ConvertFromUtc(TimeZoneUtil.TimeZone).TimeOfDay;
                var itemEndSpan = item.End.Value.ConvertFromUtc(TimeZoneUtil.TimeZone).TimeOfDay;

                // Items starting outside the timeline range are skipped. The end is not checked
                // here; the column span is limited by the clamp below instead.
                if (itemStartSpan < _startTimelineSpan || itemStartSpan > _endTimelineSpan)
                {
                    return;
                }

                // Example with 8-18 and step 2: a start of 9:30 falls in sector (9-8)/2 = 0, which
                // begins at 8:00, and an end of 13:15 falls in sector (13-8)/2 = 2.
                var itemStartSectorNo = GetSectorNumber(itemStartSpan, _startTimelineSpan, _stepTimelineSpan);
                var itemStartSectorStartSpan = GetSectorStartTime(itemStartSectorNo, _startTimelineSpan, _stepTimelineSpan);
                var itemEndSectorEndSectorNo = GetSectorNumber(itemEndSpan, _startTimelineSpan, _stepTimelineSpan);

                // The span covers the start sector through the end sector (2 - 0 + 1 = 3 in the
                // example) and is held between 1 and the column count.
                var columnSpan = Math.Clamp(itemEndSectorEndSectorNo - itemStartSectorNo + 1, 1, _mainGrid.ColumnDefinitions.Count);
                // Width comes from TotalTime, not from the start and end times, with a minimum of
                // 1 px so very short items stay visible.
                var width = Math.Clamp(item.TotalTime.TotalSeconds * OneSecondPixels, 1, 1000000000);

                // The left margin offsets the border within its start column by the seconds since
                // that sector began; 9:30 in a sector starting at 8:00 gives 5400 s times
                // OneSecondPixels. Tag marks the border as an item for later removal and lookup.
                var border = new Border()
                {
                    Background = new SolidColorBrush(GetItemColor(item)),
                    Width = width,
                    BorderThickness = new Thickness(0),
                    Padding = new Thickness(0, 0.5, 0, 0.5),
                    ToolTip = GetItemToolTip(item),
                    Tag = item,
                    Margin = new Thickness((itemStartSpan.TotalSeconds - itemStartSectorStartSpan.TotalSeconds) * OneSecondPixels,
                    0, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Left
                };

                // The handler captures this item and raises OnItemClicked with it on mouse up.
                border.MouseUp += (object o, MouseButtonEventArgs e) => OnItemClicked?.Invoke(item);
                _mainGrid.Children.Add(border);
                Grid.SetColumn(border, itemStartSectorNo);
                Grid.SetRow(border, 0);
                Grid.SetColumnSpan(border, columnSpan);
            }
        }

        /// <summary>
        /// Matches any child whose Tag equals the item under that item's Equals.
        /// </summary>
        public bool ItemAlreadyRendered(TItem item)
        {
            return _mainGrid.Children.Contains(x => (x as FrameworkElement)?.Tag?.Equals(item) == true);
        }

        /// <summary>
        /// The skeleton goes first because item placement reads the spans and column count that it
        /// sets.
        /// </summary>
        public void RenderAll(IList<TItem> items, int startHour, int endHour, int step, bool forceColorsChange = false)
        {
            using (_renderAllLockObject.EnterScope())
            {
                RenderTimelineSkeleton(startHour, endHour, step);
                RenderTimelineItems(items, forceColorsChange);
            }
        }

        /// <summary>
        /// Uses only the Hours part of each span: sector 2 with a start of 8:00 and a 2 h step
        /// begins at 12:00.
        /// </summary>
        internal static TimeSpan GetSectorStartTime(int sectorNo, TimeSpan timelineStartSpan, TimeSpan timelineStepSpan)
        {
            return new TimeSpan(timelineStartSpan.Hours + (sectorNo * timelineStepSpan.Hours), 0, 0);
        }

        /// <summary>
        /// End is the start plus one step, so sector 2 in that example ends at 14:00.
        /// </summary>
        internal static TimeSpan GetSectorEndTime(int sectorNo, TimeSpan timelineStartSpan, TimeSpan timelineStepSpan)
        {
            return GetSectorStartTime(sectorNo, timelineStartSpan, timelineStepSpan).Add(timelineStepSpan);
        }

        /// <summary>
        /// Divides whole hours with integer division, dropping minutes, so 9:00 and 9:59 both fall
        /// in sector 0 for a start of 8:00 and a 2 h step.
        /// </summary>
        internal static int GetSectorNumber(TimeSpan itemStartSpan, TimeSpan timelineStartSpan, TimeSpan timelineStepSpan)
        {
            return (itemStartSpan.Hours - timelineStartSpan.Hours) / timelineStepSpan.Hours;
        }

        /// <summary>
        /// A known key reuses its stored color, while a new key takes the next shuffled color and
        /// records it.
        /// </summary>
        private Color GetItemColor(TItem item)
        {
            if (_itemColorsDictionary.TryGetValue(item.TimelineColorKey, out var color))
            {
                return (Color)ColorConverter.ConvertFromString(color);
            }

            try
            {
                var newColor = _itemColorsList[_shuffledColorsIndexes[_currentColorIndex++]];
                _itemColorsDictionary.Add(item.TimelineColorKey, newColor);

                return (Color)ColorConverter.ConvertFromString(newColor);
            }
            catch (Exception exc)
            {
                // On any failure, such as the counter running past the end of the list, the
                // counter restarts and the first shuffled color is returned without being stored
                // for the key.
                GarlelioLogger.AddError(exc, $"Getting color for { item.TimelineColorKey } failed. First available color will be taken.");
                _currentColorIndex = 0;

                return (Color)ColorConverter.ConvertFromString(_itemColorsList[_shuffledColorsIndexes[_currentColorIndex++]]);
            }
        }

        /// <summary>
        /// Resetting both the map and the counter makes the next keys take colors from the start of
        /// the shuffled order again.
        /// </summary>
        private void ClearColorsDictionary()
        {
            _itemColorsDictionary.Clear();
            _currentColorIndex = 0;
        }

        protected abstract string GetItemToolTip(TItem item);
    }
}
