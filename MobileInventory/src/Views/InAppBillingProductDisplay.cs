/*
 * Pairs an in-app billing product with the values used to show it: opacity, availability, touch
 * effect, active text, and free-trial and purchased flags, all freely settable after parameterless
 * construction.
 */
using Plugin.InAppBilling;
using Syncfusion.XForms.EffectsView;

namespace MobileInventory.Views
{
    public class InAppBillingProductDisplay
    {
        public InAppBillingProduct Product { get; set; }
        public double Opacity { get; set; }
        public bool IsAvailable { get; set; }
        public SfEffects TouchDownEffect { get; set; }
        public string ActiveText { get; set; }
        public bool HasFreeTrial { get; set; }
        public bool IsPurchased { get; set; }

        public InAppBillingProductDisplay()
        {
        }
    }
}
