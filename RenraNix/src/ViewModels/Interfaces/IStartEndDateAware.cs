/*
 * Gives a selected date and the start, end and duration text boxes.
 */
#nullable enable
using System;
using System.Windows.Controls;

namespace RenraNix.ViewModels.Interfaces
{
	public interface IStartEndDateAware
	{
		DateTime? SelectedDate { get; set; }

		TextBox StartTimeTextBox { get; }

		TextBox EndTimeTextBox { get; }

		TextBox DurationTextBox { get; }
	}
}
