/*
 * Declares reading the current CultureInfo and setting a new one.
 */
using System.Globalization;

namespace MobileInventory.Services
{
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();
        void SetLocale(CultureInfo ci);
    }
}
