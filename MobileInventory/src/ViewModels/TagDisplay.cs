/*
 * Holds the bindable state of one tag row: its id, name, badge and icon letters, two selection
 * flags, three colours and a touch effect. Every setter compares the new value with the stored one
 * and raises PropertyChanged only on a change, so assigning the same value again notifies nobody.
 * OnPropertyChanged takes the property name from CallerMemberName, so the setters pass no
 * argument. Nothing in this class ties the two selection flags together, so whoever changes one
 * must set the other in the same step or bindings on them will disagree.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Syncfusion.XForms.EffectsView;
using Xamarin.Forms;

namespace MobileInventory.ViewModels
{
    /// <summary>
    /// Bindable row for one tag. IsSelected and NotSelected are set together as opposites.
    /// </summary>
    public class TagDisplay : INotifyPropertyChanged
    {
        /// <summary>
        /// Nullable, so a row made with no database id keeps null here, like the placeholder
        /// TagSelectViewModel sends when the chosen tag is tapped again.
        /// </summary>
        private int? tagId;
        private string name;
        private string badgeText;
        private string iconText;
        private bool isSelected;
        private bool notSelected;
        private Color backgroundColor;
        private Color iconBackgroundColor;
        private Color textColor;
        private SfEffects touchDownEffect;

        public int? TagId
        {
            get => tagId;
            set
            {
                if (tagId != value)
                {
                    tagId = value;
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

        public string IconText
        {
            get => iconText;
            set
            {
                if (iconText != value)
                {
                    iconText = value;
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
                // Color is a struct with its own equality operators, so this compares colour
                // values, not references.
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

        public SfEffects TouchDownEffect
        {
            get => touchDownEffect;
            set
            {
                // SfEffects is an enum, so this is a plain value comparison. None and Ripple are
                // the values the view models switch between.
                if (touchDownEffect != value)
                {
                    touchDownEffect = value;
                    OnPropertyChanged();
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // With no subscriber, the null-conditional call skips raising the event, so setting
            // values on a row before it is bound is harmless.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
