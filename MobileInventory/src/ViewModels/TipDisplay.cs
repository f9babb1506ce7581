/*
 * Holds one tip card's number, title, text and image for binding. Each setter stores the value and
 * raises PropertyChanged, named through CallerMemberName, only when the value differs from the
 * stored one.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace MobileInventory.ViewModels
{
    /// <summary>
    /// One card of the first-run tips: its number, title, text and picture.
    /// </summary>
    public class TipDisplay : INotifyPropertyChanged
    {
        /// <summary>
        /// Kept as text, not a number. TipsViewModel numbers its four cards "1" to "4".
        /// </summary>
        private string id;
        private string title;
        private string description;
        /// <summary>
        /// TipsViewModel sets no Image, so its cards keep null here unless something assigns one.
        /// </summary>
        private ImageSource image;

        public string Id
        {
            get => id;
            set
            {
                if (id != value)
                {
                    id = value;
                    OnPropertyChanged();
                }
            }
        }

        public string Title
        {
            get => title;
            set
            {
                if (title != value)
                {
                    title = value;
                    OnPropertyChanged();
                }
            }
        }

        public string Description
        {
            get => description;
            set
            {
                if (description != value)
                {
                    description = value;
                    OnPropertyChanged();
                }
            }
        }

        public ImageSource Image
        {
            get => image;
            set
            {
                // ImageSource is a class, so this compares references. A new source for the same
                // picture still counts as a change.
                if (image != value)
                {
                    image = value;
                    OnPropertyChanged();
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
