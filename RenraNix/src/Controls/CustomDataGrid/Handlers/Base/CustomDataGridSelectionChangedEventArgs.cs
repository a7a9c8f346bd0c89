/*
 * Carries a selection change in a custom data grid: the rows whose state changed, the rows
 * selected afterwards, and the header checkbox state, with null as its third value. The getters
 * return the lists that were passed in, and items must implement ISelectable.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Model.Base;
using RenraNix.Controls.Base;

namespace RenraNix.Controls.CustomDataGrid.Handlers.Base
{
    public class CustomDataGridSelectionChangedEventArgs<TItem> : EventArgs where TItem : ISelectable
    {
        public CustomDataGridSelectionChangedEventArgs(List<TItem> affectedItems, List<TItem> selectedItems, bool? headerCheckBoxState)
        {
            AffectedItems = affectedItems;
            SelectedItems = selectedItems;
            HeaderCheckBoxState = headerCheckBoxState;
        }

        public List<TItem> AffectedItems { get; }
        public List<TItem> SelectedItems { get; }
        public bool? HeaderCheckBoxState { get; }
    }
}
