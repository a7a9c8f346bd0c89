using System.Windows.Automation;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Model;

namespace RenraNix.AutoTracker
{
    /// <summary>
    /// Reads the address bar of a browser window through UI automation.
    /// </summary>
    public class BrowserUrlReader
    {
        /// <summary>
        /// Firefox names its address bar; in Chromium browsers it is the window's first edit box.
        /// </summary>
        private readonly Condition _addressBarCondition;

        public BrowserUrlReader(BrowserType browser)
        {
            Condition editCondition = new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.Edit);
            _addressBarCondition = browser == BrowserType.FIREFOX
                                   ? new AndCondition(editCondition, new PropertyCondition(AutomationElement.AutomationIdProperty, "urlbar-input"))
                                   : editCondition;
        }

        /// <summary>
        /// Sets the item's Url to the address shown in the window when URLs are tracked. The Url
        /// stays as it is when the address cannot be read.
        /// </summary>
        public TrackingItem GetUrl(TrackingItem trackingItem, bool trackUrls, nint handle)
        {
            if (!trackUrls)
            {
                return trackingItem;
            }

            try
            {
                var addressBar = AutomationElement.FromHandle(handle).FindFirst(TreeScope.Descendants, _addressBarCondition);
                if (addressBar?.TryGetCurrentPattern(ValuePattern.Pattern, out var pattern) == true)
                {
                    trackingItem.Url = ((ValuePattern)pattern).Current.Value;
                }
            }
            catch (ElementNotAvailableException ex)
            {
                // The window closed while it was read.
                GarlelioLogger.AddWarning($"Browser address could not be read: {ex.Message}");
            }

            return trackingItem;
        }
    }
}
