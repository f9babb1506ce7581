namespace MobileInventory.ViewModels
{
    /// <summary>
    /// The camera scanner's side of list detail; pages address it in the "ReInitializeScanner"
    /// message.
    /// </summary>
    public class ScannerViewModel
    {
    }
}
