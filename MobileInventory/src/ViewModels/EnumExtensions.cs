/*
 * Looks up the localized text for an enum value in the AppResources resources, using the key
 * "TypeName_ValueName": for example, StockChange.Add uses the key "StockChange_Add".
 */
using System;
using System.Resources;
using System.Text;
using MobileInventory.Resources;

namespace MobileInventory.ViewModels
{
    public static class EnumExtensions
    {
        public static string GetLocalizedEnum(this Enum enumValue)
        {
            var resourceManager = new System.Resources.ResourceManager(typeof(AppResources));
            return resourceManager.GetString($"{enumValue.GetType().Name}_{enumValue}");
        }
    }
}
