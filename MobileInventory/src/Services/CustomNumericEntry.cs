using Xamarin.Forms;

namespace MobileInventory.Services
{
    /// <summary>
    /// Custom field entry for numbers.
    /// </summary>
    public class CustomNumericEntry : MyEntry
    {
        public CustomNumericEntry()
        {
            Keyboard = Keyboard.Numeric;
        }
    }
}
