using MobileInventory.ViewModels.BaseViewModels;

namespace MobileInventory.ViewModels
{
    /// <summary>
    /// The Excel or CSV details step of a configuration; the page does the work, and IsViewLocked
    /// blocks it while a step is under way.
    /// </summary>
    public class ConfigurationExcelDetailsViewModel : BaseViewModel
    {
    }
}
