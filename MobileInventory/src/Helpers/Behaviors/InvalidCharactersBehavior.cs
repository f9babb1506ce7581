/*
 * Keeps characters from a fixed set out of an Entry while the user types, by dropping the last
 * character whenever the new text contains any of them.
 */
using System.Linq;
using Xamarin.Forms;

namespace MobileInventory.Helpers.Behaviors
{
    public class InvalidCharactersBehavior : Behavior<Entry>
    {
        const string invalidCharacters = "'/\\%*‘;$£&^@|?+=<>\\\"";

        protected override void OnAttachedTo(Entry entry)
        {
            entry.TextChanged += OnEntryTextChanged;
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(entry);
        }

        static void OnEntryTextChanged(object sender, TextChangedEventArgs args)
        {
            // Null, empty and whitespace-only text is left alone.
            if (!string.IsNullOrWhiteSpace(args.NewTextValue))
            {
                // Only the final character is removed, and setting Text raises TextChanged again,
                // so "ab$c" becomes "ab$" and then "ab".
                var isValid = args.NewTextValue.ToCharArray().All(x => !invalidCharacters.Contains(x));
                ((Entry)sender).Text = isValid ? args.NewTextValue : args.NewTextValue.Remove(args.NewTextValue.Length - 1);
            }
        }
    }
}
