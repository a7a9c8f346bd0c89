/*
 * Gives a Border a generic automation peer so UI automation can see the element.
 */
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using RenraNix.AutomationPeers;

namespace RenraNix.Controls;

public class AutomationBorder : Border
{
    protected override AutomationPeer OnCreateAutomationPeer()
    {
        return new GenericAutomationPeer(this);
    }
}
