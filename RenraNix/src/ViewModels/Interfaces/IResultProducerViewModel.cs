/*
 * Describes a view model that takes typed input and hands back a DialogResult of TResult through a
 * callback.
 */
using RenraNix.View.Modals.Base;
using System;

namespace RenraNix.ViewModels.Interfaces
{
	public interface IResultProducerViewModel<TInputData, TResult> : IViewModelBase
	{
		Action<DialogResult<TResult>> Callback { get; }

		TInputData InputData { get; }
    }
}
