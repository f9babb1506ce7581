/*
 * Declares one synchronous conversion that takes a barcode string and returns a string.
 */
namespace MobileInventory.Services
{
    public interface IBarcodeService
    {
        string CalculateBarcodeFromGtin14(string barcode);
    }
}
