/*
 * Base contract that the result producer, time entry control and tracker interfaces extend. It
 * adds a busy flag, window state, async setup and closing hooks, and "No…" label strings.
 */
using System.Threading.Tasks;
using System.Windows;

namespace RenraNix.ViewModels.Interfaces
{
	public interface IViewModelBase
	{
		bool IsBusy { get; set; }

		WindowState WindowState { get; set; }

		Task InitializeAsync(Window window);

		/// <summary>
		/// OnClosingAsync and OnClosedAsync both receive closeFromTitleBar, so implementations can
		/// handle a title bar close differently.
		/// </summary>
		Task OnClosedAsync(bool closeFromTitleBar);

		Task OnClosingAsync(bool closeFromTitleBar);

		string NoClientsYetLabel { get; }

		string NoMatchingClientsLabel { get; }

		string NoMatchingProjectsLabel { get; }

		string NoMatchingTasksLabel { get; }

		string NoProjectsYetLabel { get; }

		string NoTasksYetLabel { get; }

		string NoTaskLabel { get; }
	}
}
