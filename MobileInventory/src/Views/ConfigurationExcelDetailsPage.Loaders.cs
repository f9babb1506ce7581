/*
 * Declares the page fields its layout fills with controls for choosing a file and setting its
 * header row, separator, record delimiter and image size, so the page's code can read and change
 * them. Each field is null until assigned.
 */
using MobileInventory.Services;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;

namespace MobileInventory.Views
{
    /// <summary>
    /// The named elements the layout (ConfigurationExcelDetailsPage.Layout) makes.
    /// </summary>
    public partial class ConfigurationExcelDetailsPage
    {
        private CustomLabelFixedFont titleText;
        private Label tipLabel;
        private SfButton uploadButton;
        private Label loadedFileLabel;
        private Label loadedFilePath;
        private Grid headersSwitchGrid;
        private Switch headersSwitch;
        private Entry separatorEntry;
        private SfTextInputLayout separatorEntryLayout;
        private Label recordDelimiterTitle;
        private StackLayout recordDelimiterLayout;
        /// <summary>
        /// The pair offers the two line endings a record can have: carriage return plus line feed,
        /// or line feed alone.
        /// </summary>
        private SfRadioButton recordDelimiterCRLF;
        private SfRadioButton recordDelimiterLF;
        private Entry imageWidthEntry;
        private SfTextInputLayout imageWidthEntryLayout;
        private Entry imageHeightEntry;
        private SfTextInputLayout imageHeightEntryLayout;
    }
}
