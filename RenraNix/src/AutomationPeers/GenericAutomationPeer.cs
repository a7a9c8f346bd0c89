using System.Windows;
using System.Windows.Automation.Peers;

namespace RenraNix.AutomationPeers
{
    /// <summary>
    /// Exposes an element that has no automation peer of its own to UI automation, under its class
    /// name, with its children.
    /// </summary>
    public class GenericAutomationPeer : FrameworkElementAutomationPeer
    {
        public GenericAutomationPeer(FrameworkElement owner) : base(owner)
        {
        }

        protected override string GetClassNameCore()
        {
            return Owner.GetType().Name;
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Custom;
        }
    }
}
