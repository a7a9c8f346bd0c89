/*
 * Task editor modal window over GarlelioTask, identified as TASK_EDITOR; the public constructor
 * passes its view model and the "ModalViewTemplate" key to the modal base.
 */
using RenraNix.View.Modals.Base;
using RenraNix.ViewModels.EntityEditors;
using Garlelio.Shared.Enums;
using Garlelio.Shared.Model;

namespace RenraNix.View.EntityEditors
{
    public partial class TaskEditorView : ModalViewBase<GarlelioTask>
    {
        protected override GarlelioWindowEnum RenraNixEnum => GarlelioWindowEnum.TASK_EDITOR;

        public TaskEditorView(TaskEditorViewModel viewModel) : base(viewModel, "ModalViewTemplate")
        {
            InitializeComponent();
        }

        internal TaskEditorView()
        {
            InitializeComponent();
        }
    }
}
