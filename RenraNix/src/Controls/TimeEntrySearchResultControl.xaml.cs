/*
 * Draws one search result as a horizontal row: the description, a coloured project dot, then the
 * project, task and client names. The row is rebuilt from scratch whenever TimeEntrySearchResult
 * or Width changes, and nothing is drawn until there is both a result and a positive width. Text
 * blocks for blank values are left out. The width left after the dot is shared among the remaining
 * text blocks by SetValidWidthsToTextBlocks, and character ellipsis trims text that does not fit.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using RenraNix.Extensions;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Model;

namespace RenraNix.Controls
{
	public class TimeEntrySearchResultControl : StackPanel
	{
		public static readonly DependencyProperty TimeEntrySearchResultProperty = DependencyProperty.Register("TimeEntrySearchResult", typeof(TimeEntrySearchResult),
			typeof(TimeEntrySearchResultControl));

		public TimeEntrySearchResult TimeEntrySearchResult
		{
			get => (TimeEntrySearchResult)GetValue(TimeEntrySearchResultProperty);
			set => SetValue(TimeEntrySearchResultProperty, value);
		}

		public TimeEntrySearchResultControl()
		{
			Orientation = Orientation.Horizontal;
			Margin = new Thickness(0);
			HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
			Background = new SolidColorBrush(Colors.Transparent);
		}

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);
			if (e.Property.Name == "TimeEntrySearchResult")
			{
				RenderElements(TimeEntrySearchResult);
			}
			else if (e.Property.Name == "Width")
			{
				RenderElements(TimeEntrySearchResult);
			}
		}

		private void RenderElements(TimeEntrySearchResult timeEntrySearchResult)
		{
			var width = this.GetValidWidth();

			if (timeEntrySearchResult == null || width <= 0)
			{
				return;
			}

			// Clearing only happens after the guard above, so a null result or a zero width keeps
			// the previous children.
			Children.Clear();

			var descriptionTextBlock = GetBaseTextBlock(timeEntrySearchResult.description);
			var projectNameTextBlock = GetBaseTextBlock(timeEntrySearchResult.projectName);
			var taskNameTextBlock = GetBaseTextBlock(timeEntrySearchResult.TaskNameForComboBox);
			var clientNameTextBlock = GetBaseTextBlock(timeEntrySearchResult.ClientNameForComboBox);
			var projectCircle = GetProjectCircle(timeEntrySearchResult);
			var textBlocks = new List<TextBlock>();

			AddToListIfNotNull(descriptionTextBlock, textBlocks);
			AddToListIfNotNull(projectNameTextBlock, textBlocks);
			AddToListIfNotNull(taskNameTextBlock, textBlocks);
			AddToListIfNotNull(clientNameTextBlock, textBlocks);

			AddChildIfNotNull(descriptionTextBlock);
			AddChildIfNotNull(projectCircle);
			AddChildIfNotNull(projectNameTextBlock);
			AddChildIfNotNull(taskNameTextBlock);
			AddChildIfNotNull(clientNameTextBlock);

			// The dot is always present and takes 10 plus a 5 + 5 margin. For example, a width of
			// 320 leaves 300 for the text blocks.
			SetValidWidthsToTextBlocks(textBlocks, width - projectCircle.Width - projectCircle.Margin.Left - projectCircle.Margin.Right);

			// The tooltip shows the trimmed combo-box text, and there is no tooltip when that text
			// is blank.
			var tooltip = timeEntrySearchResult.GetDescriptionComboBoxText()?.Trim();
			ToolTip = !string.IsNullOrWhiteSpace(tooltip) ? tooltip : null;
		}

		/// <summary>
		/// Works in two passes. In the first, each block whose measured width fits an equal share
		/// keeps that width and gives back what it does not use. In the second, the remaining
		/// blocks split what is left; any of them narrower than its share keeps its own width and
		/// adds the surplus to the share of the blocks after it. Example with 300 and widths 50,
		/// 200, 120: the share is 100, so the 50 fits and leaves 250. The share becomes 125, so 200
		/// is cut to 125 and 120 keeps 120, which raises the share to 130 for any later block.
		/// </summary>
		private static void SetValidWidthsToTextBlocks(List<TextBlock> textBlocks, double controlMaxWidth)
		{
			var maxAllowedWidthPerElement = controlMaxWidth / textBlocks.Count;

			var smallElementReAdjustedWidth = new List<Tuple<TextBlock, double>>();
			var reAdjustedWidthLeft = controlMaxWidth;

			foreach (var textBlock in textBlocks)
			{
				var originalWidth = textBlock.MeasureString().Width;

				if (originalWidth <= maxAllowedWidthPerElement)
				{
					textBlock.Width = originalWidth;

					reAdjustedWidthLeft -= originalWidth;
					continue;
				}

				smallElementReAdjustedWidth.Add(new Tuple<TextBlock, double>(textBlock, originalWidth));
			}

			var readjustedWidthForLargeElements = reAdjustedWidthLeft / smallElementReAdjustedWidth.Count;

			foreach (var element in smallElementReAdjustedWidth)
			{
				var originalWidth = element.Item2;
				var textBlock = element.Item1;

				if (originalWidth < readjustedWidthForLargeElements)
				{
					readjustedWidthForLargeElements += readjustedWidthForLargeElements - originalWidth;

					textBlock.Width = originalWidth;
				}
				else
				{
					textBlock.Width = readjustedWidthForLargeElements;
				}
			}
		}

		private void AddChildIfNotNull(FrameworkElement child)
		{
			if (child == null)
			{
				return;
			}

			Children.Add(child);
		}

		private static void AddToListIfNotNull(TextBlock textBlock, List<TextBlock> textBlocks)
		{
			if (textBlock == null)
			{
				return;
			}

			textBlocks.Add(textBlock);
		}

		private static TextBlock GetBaseTextBlock(string text)
		{
			return string.IsNullOrWhiteSpace(text)
				? (TextBlock)null
				: new TextBlock
				{
					Text = text,
					TextTrimming = TextTrimming.CharacterEllipsis,
					VerticalAlignment = VerticalAlignment.Center,
					HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch
				};
		}

		private static Ellipse GetProjectCircle(TimeEntrySearchResult timeEntrySearchResult)
		{
			var ellipse = new Ellipse
			{
				Width = 10,
				Height = 10,
				Margin = new Thickness(5, 0, 5, 0),
				VerticalAlignment = VerticalAlignment.Center
			};

			// The fill is parsed from projectColor through ColorConverter.
			ellipse.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(timeEntrySearchResult.projectColor));

			return ellipse;
		}
	}
}
