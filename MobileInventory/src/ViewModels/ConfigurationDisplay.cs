/*
 * Holds the display state of one import/export configuration row (its id, name, note, type,
 * provider, icons, default flag, selection flags and colours) and raises PropertyChanged when any
 * of them changes. Every setter compares with the stored value and notifies only on a difference,
 * using the property name supplied by CallerMemberName. The properties are independent: setting
 * Provider does not change BadgeIcon, and setting IsSelected does not change NotSelected or any
 * colour. The code that builds or updates a row must therefore set each related value itself.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using MobileInventory.Models;

namespace MobileInventory.ViewModels
{
    /// <summary>
    /// Bindable row for one import/export configuration; BadgeIcon shows its provider and TypeIcon its kind.
    /// </summary>
    public class ConfigurationDisplay : INotifyPropertyChanged
    {
        /// <summary>
        /// Nullable id; the setter treats null and any number as different, so clearing the id
        /// notifies bindings.
        /// </summary>
        private int? configurationId;
        private string name;
        private string note;
        private ImportExportConfigurationType type;
        private ImportExportConfigurationProvider provider;
        /// <summary>
        /// Kept apart from provider; assigning a new Provider leaves this icon as it was until it
        /// is set too.
        /// </summary>
        private ImageSource badgeIcon;
        private string typeIcon;
        /// <summary>
        /// Only stored and reported here; which configuration is the default is decided by the code
        /// that builds the rows.
        /// </summary>
        private bool isDefault;
        private bool isSelected;
        /// <summary>
        /// Its setter changes only this flag; keep it the opposite of isSelected by setting both.
        /// </summary>
        private bool notSelected;
        private Color backgroundColor;
        private Color iconBackgroundColor;
        private Color textColor;

        public int? ConfigurationId
        {
            get => configurationId;
            set
            {
                if (configurationId != value)
                {
                    configurationId = value;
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

        public string Note
        {
            get => note;
            set
            {
                if (note != value)
                {
                    note = value;
                    OnPropertyChanged();
                }
            }
        }

        public ImportExportConfigurationType Type
        {
            get => type;
            set
            {
                // Enum comparison: setting the same Type again raises no notification.
                if (type != value)
                {
                    type = value;
                    OnPropertyChanged();
                }
            }
        }

        public ImportExportConfigurationProvider Provider
        {
            get => provider;
            set
            {
                if (provider != value)
                {
                    provider = value;
                    OnPropertyChanged();
                }
            }
        }

        public ImageSource BadgeIcon
        {
            get => badgeIcon;
            set
            {
                if (badgeIcon != value)
                {
                    badgeIcon = value;
                    OnPropertyChanged();
                }
            }
        }

        public string TypeIcon
        {
            get => typeIcon;
            set
            {
                if (typeIcon != value)
                {
                    typeIcon = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool IsDefault
        {
            get => isDefault;
            set
            {
                if (isDefault != value)
                {
                    isDefault = value;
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

        public Color BackgroundColor
        {
            get => backgroundColor;
            set
            {
                if (backgroundColor != value)
                {
                    backgroundColor = value;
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
        /// Called with no argument from each setter; CallerMemberName fills in that property's
        /// name, e.g. TypeIcon.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
