/*
 * Shows a single tag. The constructor gives the view a TagControlViewModel built from the tag and
 * the details view model, and automation uses a GenericAutomationPeer.
 */
using System.Windows.Automation.Peers;
using RenraNix.AutomationPeers;
using RenraNix.ViewModels;
using RenraNix.ViewModels.Interfaces;
using Garlelio.Shared.Model;

namespace RenraNix.Controls
{
	public partial class TagControlView
	{
		public TagControlView(GarlelioTag tag, IDetailsViewModel detailsViewModel)
		{
			InitializeComponent();
			DataContext = new TagControlViewModel(tag, detailsViewModel);
		}

		protected override AutomationPeer OnCreateAutomationPeer()
		{
			return new GenericAutomationPeer(this);
		}
	}
}
