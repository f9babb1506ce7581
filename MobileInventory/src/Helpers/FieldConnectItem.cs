/*
 * Bindable row describing one field and the field it is connected to, with display settings (font
 * size, text colour), export and required flags, and a list of destination options. Each setter
 * stores the new value and raises PropertyChanged only when it differs from the old one, so bound
 * views update once per real change and assigning the same value again is silent.
 * OnPropertyChanged takes the property name from CallerMemberName, so setters call it with no
 * argument.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MobileInventory.Helpers
{
    public class FieldConnectItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields, written only through the matching property setters so that every change
        /// is announced.
        /// </summary>
        private string field;
        private string fieldName;
        private string connectedField;
        private bool isForExport;
        private double fieldFontSize;
        private Color fieldTextColor;
        private bool isForExportEnabled;
        private bool isRequired;
        private List<string> destinationOptions;

        public string Field
        {
            get { return field; }
            set
            {
                if (field != value)
                {
                    field = value;
                    OnPropertyChanged();
                }
            }
        }

        public string FieldName
        {
            get { return fieldName; }
            set
            {
                if (fieldName != value)
                {
                    fieldName = value;
                    OnPropertyChanged();
                }
            }
        }

        public string ConnectedField
        {
            get { return connectedField; }
            set
            {
                if (connectedField != value)
                {
                    connectedField = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool IsForExport
        {
            get { return isForExport; }
            set
            {
                if (isForExport != value)
                {
                    isForExport = value;
                    OnPropertyChanged();
                }
            }
        }

        public double FieldFontSize
        {
            get { return fieldFontSize; }
            set
            {
                // A double comparison: NaN is never equal to itself, so assigning NaN raises the
                // event on every assignment.
                if (fieldFontSize != value)
                {
                    fieldFontSize = value;
                    OnPropertyChanged();
                }
            }
        }

        public Color FieldTextColor
        {
            get { return fieldTextColor; }
            set
            {
                if (fieldTextColor != value)
                {
                    fieldTextColor = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool IsForExportEnabled
        {
            get { return isForExportEnabled; }
            set
            {
                if (isForExportEnabled != value)
                {
                    isForExportEnabled = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool IsRequired
        {
            get { return isRequired; }
            set
            {
                if (isRequired != value)
                {
                    isRequired = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Compared by reference: assigning a new list raises PropertyChanged, but adding or
        /// removing entries in the same list does not, so bound views only see changes when a new
        /// list is assigned.
        /// </summary>
        public List<string> DestinationOptions
        {
            get { return destinationOptions; }
            set
            {
                if (destinationOptions != value)
                {
                    destinationOptions = value;
                    OnPropertyChanged();
                }

            }
        }

        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Public, so other code can raise a notification for any property name; with no
        /// subscribers the null-conditional call does nothing.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
