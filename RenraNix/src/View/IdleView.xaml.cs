/*
 * Code-behind for the idle modal. It passes IdleViewModel and the "ModalViewTemplate" key to
 * ModalViewBase typed on IdleOption, and the internal constructor only loads the XAML.
 */
using RenraNix.View.Modals.Base;
using RenraNix.ViewModels;
using Garlelio.Shared.Enums;

namespace RenraNix.View
{
    /// <summary>
    /// Interaction logic for IdleView.xaml
    /// </summary>
    public partial class IdleView : ModalViewBase<IdleOption>
    {
        protected override GarlelioWindowEnum RenraNixEnum { get => GarlelioWindowEnum.IDLE_MODAL; }

        public IdleView(IdleViewModel idleViewModel) : base(idleViewModel, "ModalViewTemplate")
        {
            InitializeComponent();
        }
        internal IdleView()
        {
            InitializeComponent();
        }
    }
}
