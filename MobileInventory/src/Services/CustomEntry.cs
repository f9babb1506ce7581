using Xamarin.Forms;

namespace MobileInventory.Services
{
    /// <summary>
    /// Entry drawn without the platform's underline.
    /// </summary>
    public class CustomEntry : Entry
    {
    }
}
