/*
 * Bindable row model. Each setter compares the new value with its backing field and raises
 * PropertyChanged, under its own name, only when they differ, so assigning an equal value triggers
 * no UI update. The properties are independent of each other. IsSelected and NotSelected are set
 * separately by whoever updates the row and are not kept opposite here.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Syncfusion.XForms.EffectsView;
using Xamarin.Forms;

namespace MobileInventory.ViewModels
{
    /// <summary>
    /// Bindable row for one custom field in the custom fields list; Type and CustomFieldFor are their localized names.
    /// </summary>
    public class CFDisplay : INotifyPropertyChanged
    {
        private int? customFieldId;
        private string name;
        private string type;
        private string customFieldFor;
        private string badgeText;
        private bool isSelected;
        private bool notSelected;
        /// <summary>
        /// Color is a struct compared by its components, so assigning an equal colour raises no
        /// event.
        /// </summary>
        private Color backgroundColor;
        private Color iconBackgroundColor;
        private SfEffects touchDownEffect;

        public int? CustomFieldId
        {
            get => customFieldId;
            set
            {
                // Nullable ints compare as equal when both are null, so clearing an id that is
                // already null raises nothing.
                if (customFieldId != value)
                {
                    customFieldId = value;
                    OnPropertyChanged();
                }
            }
        }

        public string Name
        {
            get => name;
            set
            {
                // Strings compare by content, so an equal text assigned again raises no event.
                if (name != value)
                {
                    name = value;
                    OnPropertyChanged();
                }
            }
        }

        public string Type
        {
            get => type;
            set
            {
                if (type != value)
                {
                    type = value;
                    OnPropertyChanged();
                }
            }
        }

        public string CustomFieldFor
        {
            get => customFieldFor;
            set
            {
                if (customFieldFor != value)
                {
                    customFieldFor = value;
                    OnPropertyChanged();
                }
            }
        }

        public string BadgeText
        {
            get => badgeText;
            set
            {
                if (badgeText != value)
                {
                    badgeText = value;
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

        public SfEffects TouchDownEffect
        {
            get => touchDownEffect;
            set
            {
                // This uses the same != check as the other setters, so an equal effect assigned
                // again raises no event.
                if (touchDownEffect != value)
                {
                    touchDownEffect = value;
                    OnPropertyChanged();
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the setters pass no argument.
        /// A call from elsewhere without a name raises the event with a null name, which bindings
        /// treat as all properties changed.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // With no subscribers the event field is null, and ?. skips the call.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
