/*
 * Tag editor modal window over GarlelioTag: the public constructor hands its view model and the
 * "ModalViewTemplate" key to the modal base, while the internal one builds the view without a view
 * model.
 */
using RenraNix.View.Modals.Base;
using RenraNix.ViewModels.EntityEditors;
using Garlelio.Shared.Enums;
using Garlelio.Shared.Model;
using System.Windows;

namespace RenraNix.View.EntityEditors
{
    public partial class TagEditorView : ModalViewBase<GarlelioTag>
    {
        protected override GarlelioWindowEnum RenraNixEnum => GarlelioWindowEnum.TAG_EDITOR;

        public TagEditorView(TagEditorViewModel viewModel) : base(viewModel, "ModalViewTemplate")
        {
            InitializeComponent();
        }

        internal TagEditorView()
        {
            InitializeComponent();
        }
    }
}
