/*
 * Holds one bindable row of the provider picker. Besides the provider enum it carries a name,
 * badge image, two selection flags and colours. Each setter raises PropertyChanged only when the
 * new value differs from the stored one. IsSelected and NotSelected are independent fields, so the
 * two stay opposite only if callers set both. The add page also uses this type as a placeholder
 * row, with just a name and text colour set.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using MobileInventory.Models;

namespace MobileInventory.ViewModels
{
    /// <summary>
    /// Bindable row for one provider a configuration can use (Excel, CSV, JSON or an SQL server).
    /// </summary>
    public class ImportExportConfigurationProviderDisplay : INotifyPropertyChanged
    {
        /// <summary>
        /// The value the add page copies into the configuration on Next; it stays at the enum's
        /// default when a row is built without it.
        /// </summary>
        private ImportExportConfigurationProvider provider;
        private string name;
        private ImageSource badgeIcon;
        private bool isSelected;
        private bool notSelected;
        private Color iconBackgroundColor;
        private Color textColor;

        public ImportExportConfigurationProvider Provider
        {
            get => provider;
            set
            {
                // The check makes re-assigning the same value silent, which keeps repeated
                // refreshes of the list from redrawing unchanged rows.
                if (provider != value)
                {
                    provider = value;
                    OnPropertyChanged();
                }
            }
        }

        public string Name
        {
            get => name;
            set
            {
                if (name != value)
                {
                    name = value;
                    OnPropertyChanged();
                }
            }
        }

        public ImageSource BadgeIcon
        {
            get => badgeIcon;
            set
            {
                // ImageSource is compared with !=, so assigning another instance of the same image
                // still counts as a change.
                if (badgeIcon != value)
                {
                    badgeIcon = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Kept as a separate field rather than computed from IsSelected, so a binding on it
        /// updates only when a caller assigns it.
        /// </summary>
        public bool NotSelected
        {
            get => notSelected;
            set
            {
                if (notSelected != value)
                {
                    notSelected = value;
                    OnPropertyChanged();
                }
            }
        }

        public Color IconBackgroundColor
        {
            get => iconBackgroundColor;
            set
            {
                if (iconBackgroundColor != value)
                {
                    iconBackgroundColor = value;
                    OnPropertyChanged();
                }
            }
        }

        public Color TextColor
        {
            get => textColor;
            set
            {
                if (textColor != value)
                {
                    textColor = value;
                    OnPropertyChanged();
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name, so each setter's event names the
        /// property it changed.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
