using System;
using MobileInventory.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Services
{
    /// <summary>
    /// XAML markup for a localized text: {services:Translate Key} gives AppResources' text for Key
    /// (the key itself when it has none), upper-cased when IsUpper is set.
    /// </summary>
    [ContentProperty(nameof(Text))]
    public class TranslateExtension : IMarkupExtension<string>
    {
        public string Text { get; set; }
        public bool IsUpper { get; set; }

        public string ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
                return string.Empty;
            var translation = AppResources.ResourceManager.GetString(Text, AppResources.Culture) ?? Text;
            return IsUpper ? translation.ToUpper() : translation;
        }

        /// <summary>
        /// The localized text of a key, for code.
        /// </summary>
        public static string GetValueFromDictionary(string key)
        {
            return new TranslateExtension { Text = key }.ProvideValue(null);
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }
}
