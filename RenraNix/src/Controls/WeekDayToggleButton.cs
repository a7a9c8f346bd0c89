/*
 * A toggle button with two extra dependency properties, CornerRadius and CheckedBrush, that a
 * style or template can bind to. WeekDaysControl sets CornerRadius by position so that only the
 * outer ends of the day row are rounded.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ToggleButton = System.Windows.Controls.Primitives.ToggleButton;

namespace RenraNix.Controls
{
	public class WeekDayToggleButton : ToggleButton
	{
		public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius),
			typeof(WeekDayToggleButton));

		public static readonly DependencyProperty CheckedBrushProperty = DependencyProperty.Register("CheckedBrush", typeof(Brush),
				typeof(WeekDayToggleButton));

		public CornerRadius CornerRadius
		{
			get => (CornerRadius)GetValue(CornerRadiusProperty);
			set => SetValue(CornerRadiusProperty, value);
		}

		public Brush CheckedBrush
		{
			get => (Brush)GetValue(CheckedBrushProperty);
			set => SetValue(CheckedBrushProperty, value);
		}
	}
}
