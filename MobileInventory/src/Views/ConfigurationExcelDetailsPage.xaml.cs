/*
 * Drives one step of an import/export configuration wizard for Excel or CSV files. The constructor
 * shows or hides controls based on the configuration's provider (Excel or Csv), its type (Import
 * or Export) and whether it is new (ConfigurationId of 0) or being edited, in which case saved
 * values are copied into the controls. For imports, the upload button must be used before Next:
 * the picked file is held in memory, and Next reads the first row of the first worksheet with
 * XlsIO to build a field list. For exports, Next builds the settings from the image-size or
 * separator and delimiter controls instead. In both cases Next replaces the configuration's
 * provider-specific settings and pushes ConfigurationMappingsPage, while Cancel broadcasts a
 * clean-up message, trims the navigation stack and pops.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Syncfusion.XForms.Buttons;
using Syncfusion.XlsIO;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfigurationExcelDetailsPage : ContentPage
    {
        #region Fields

        /// <summary>
        /// The configuration received from the previous page; Next replaces its
        /// ConfigurationSpecific and hands the same object on to ConfigurationMappingsPage.
        /// </summary>
        private Models.Configuration _configuration;
        /// <summary>
        /// Whole content of the uploaded file, for CSV as well as Excel; set only by
        /// UploadButton_Clicked, and each new pick overwrites it.
        /// </summary>
        private byte[] _loadedExcel;
        /// <summary>
        /// File name of the upload; Next treats null or empty as "no file selected" and checks its
        /// extension again before parsing.
        /// </summary>
        private string _loadedExcelPath;
        /// <summary>
        /// Set only in the constructor when the provider is Csv; it chooses which extensions the
        /// upload accepts and which parse branch Next takes, so any other provider is handled as
        /// Excel.
        /// </summary>
        private bool isCsv;

        #endregion

        #region Constructor

        public ConfigurationExcelDetailsPage(Models.Configuration configuration)
        {
            _configuration = configuration;
            // The view model is assigned before InitializeComponent, so XAML bindings resolve
            // against it as soon as the controls are created.
            BindingContext = new ViewModels.ConfigurationExcelDetailsViewModel();
            InitializeComponent();

            // The casts in this branch assume ConfigurationSpecific holds the type that matches
            // Provider; a mismatched object throws InvalidCastException here, in the constructor.
            if (configuration.ConfigurationId != 0) //Modifying existing configuration
            {
                if (configuration.Provider == Models.ImportExportConfigurationProvider.Excel)
                {
                    Models.ConfigurationExcel configurationExcel = (Models.ConfigurationExcel)configuration.ConfigurationSpecific;
                    headersSwitch.IsToggled = configurationExcel.IsFirstRowHeaders;

                    if (configuration.Type == Models.ImportExportConfigurationType.Export)
                    {
                        // Image size fields exist only for Excel exports, so they are filled and
                        // shown only when both conditions hold.
                        imageHeightEntry.Text = configurationExcel.ImageHeight.ToString();
                        imageWidthEntry.Text = configurationExcel.ImageWidth.ToString();
                        imageWidthEntryLayout.IsVisible = true;
                        imageHeightEntryLayout.IsVisible = true;
                    }
                }
                else if (configuration.Provider == Models.ImportExportConfigurationProvider.Csv)
                {
                    Models.ConfigurationCsv configurationCsv = (Models.ConfigurationCsv)configuration.ConfigurationSpecific;
                    headersSwitch.IsToggled = configurationCsv.IsFirstRowHeaders;
                    separatorEntryLayout.IsVisible = true;
                    separatorEntry.Text = configurationCsv.Separator;
                    recordDelimiterTitle.IsVisible = true;
                    recordDelimiterLayout.IsVisible = true;
                    // Only the exact strings "\r\n" and "\n" tick a box; any other saved delimiter
                    // leaves both radio buttons unchecked.
                    recordDelimiterCRLF.IsChecked = configurationCsv.RecordDelimiter == "\r\n";
                    recordDelimiterLF.IsChecked = configurationCsv.RecordDelimiter == "\n";
                    isCsv = true;
                }
            }
            else //Adding new configuration
            {
                if (configuration.Provider == Models.ImportExportConfigurationProvider.Excel)
                {
                    if (configuration.Type == Models.ImportExportConfigurationType.Export)
                    {
                        imageWidthEntryLayout.IsVisible = true;
                        imageHeightEntryLayout.IsVisible = true;
                    }
                }
                else if (configuration.Provider == Models.ImportExportConfigurationProvider.Csv)
                {
                    separatorEntryLayout.IsVisible = true;
                    // A new CSV configuration starts with ";" as separator and CRLF as record
                    // delimiter.
                    separatorEntry.Text = ";";
                    recordDelimiterTitle.IsVisible = true;
                    recordDelimiterLayout.IsVisible = true;
                    recordDelimiterCRLF.IsChecked = true;
                    isCsv = true;
                }
            }

            // Export needs no source file, so the upload button and the first-row-headers switch
            // are hidden; import only changes the tip and title texts.
            if(configuration.Type == Models.ImportExportConfigurationType.Import)
            {
                tipLabel.Text = configuration.Provider == Models.ImportExportConfigurationProvider.Excel ?
                    string.Format(MobileInventory.Resources.AppResources.SelectExcelTip, MobileInventory.Resources.AppResources.Import.ToLower()) :
                    string.Format(MobileInventory.Resources.AppResources.SelectCsvTip, MobileInventory.Resources.AppResources.Import.ToLower());
                titleText.Text = MobileInventory.Resources.AppResources.SelectFile;
            }
            else if (configuration.Type == Models.ImportExportConfigurationType.Export)
            {
                tipLabel.Text = configuration.Provider == Models.ImportExportConfigurationProvider.Excel ?
                    MobileInventory.Resources.AppResources.ExportOptionsExcelTip : 
                    MobileInventory.Resources.AppResources.ExportOptionsCsvTip;
                titleText.Text = MobileInventory.Resources.AppResources.ExportOptions;
                uploadButton.IsVisible = false;
                headersSwitchGrid.IsVisible = false;
            }
        }

        #endregion

        #region Event Methods

        /// <summary>
        /// Method to toggle headers switch by tapping on the first rows headers label or switch container.
        /// </summary>
        /// <param name="sender">Tap gesture recognizer.</param>
        /// <param name="e">Tap event arguments.</param>
        private void HeadersTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            headersSwitch.IsToggled = !headersSwitch.IsToggled;
        }

        /// <summary>
        /// Method to select and upload a file on button click.
        /// </summary>
        /// <param name="sender">Upload button.</param>
        /// <param name="e">Button click event arguments.</param>
        private async void UploadButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // PickAsync returns null when the picker is dismissed, in which case nothing
                // changes and any earlier upload stays loaded.
                FileResult fileResult = await FilePicker.PickAsync();
                if (fileResult != null)
                {
                    // The match is on the end of the name only, with case ignored: for example
                    // "Stock.XLSX" passes when isCsv is false, and "stock.csv" passes only when
                    // isCsv is true.
                    if ((isCsv && (fileResult.FileName.EndsWith("csv", StringComparison.OrdinalIgnoreCase))) || 
                        (!isCsv && (fileResult.FileName.EndsWith("xlsx", StringComparison.OrdinalIgnoreCase) || fileResult.FileName.EndsWith("xls", StringComparison.OrdinalIgnoreCase))))
                    {
                        using (MemoryStream memoryStream = new MemoryStream())
                        {
                            // The whole file is copied into memory, so Next can reopen it later
                            // without the picker.
                            Stream stream = await fileResult.OpenReadAsync();
                            stream.CopyTo(memoryStream);
                            byte[] copyStreamBytes = memoryStream.ToArray();
                            _loadedExcel = copyStreamBytes;
                            _loadedExcelPath = fileResult.FileName;
                            loadedFilePath.Text = _loadedExcelPath;
                            loadedFilePath.IsVisible = true;
                            loadedFileLabel.IsVisible = true;
                        }
                    }
                    else
                    {
                        await DisplayAlert(MobileInventory.Resources.AppResources.Error, MobileInventory.Resources.AppResources.UnsupportedFileType, MobileInventory.Resources.AppResources.OK);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while picking or reading the file is reported with its exception
                // message instead of being thrown out of the async void handler.
                await DisplayAlert(MobileInventory.Resources.AppResources.Error, ex.Message, MobileInventory.Resources.AppResources.OK);
            }
        }

        /// <summary>
        /// Method to clean up selections made during configuration and return back to configurations list.
        /// </summary>
        /// <param name="sender">Cancel button.</param>
        /// <param name="e">Button click event arguments.</param>
        private async void CancelButton_Clicked(object sender, EventArgs e)
        {
            // The confirmation text differs depending on whether an existing configuration
            // (nonzero id) or a new one is being cancelled.
            string pageMode = _configuration.ConfigurationId != 0 ? MobileInventory.Resources.AppResources.CancelEditConfiguration : MobileInventory.Resources.AppResources.CancelAddConfiguration;
            if (await DisplayAlert(MobileInventory.Resources.AppResources.Cancel, pageMode, MobileInventory.Resources.AppResources.Yes, MobileInventory.Resources.AppResources.No))
            {
                // The message is sent with this page as sender before any page is removed from the
                // stack.
                MessagingCenter.Send(this, "CleanUpConfigurationAdd");
                // When no ImportExportConfigurationsPage is found, FirstOrDefault yields null and
                // IndexOf returns -1; an index of 0 is also treated as not found, so both fall
                // back to ImportExportConfigurationSelectPage.
                int index = Navigation.NavigationStack.ToList().IndexOf(Navigation.NavigationStack.Where(n => n is ImportExportConfigurationsPage).FirstOrDefault()); //Getting the index in navigation stack where ImportExportConfigurationsPage was called from 
                if (index < 1)
                {
                    index = Navigation.NavigationStack.ToList().IndexOf(Navigation.NavigationStack.Where(n => n is ImportExportConfigurationSelectPage).FirstOrDefault()); //Getting the index in navigation stack where ImportExportConfigurationSelectPage was called from if it is found
                }
                // Example: the stack [Root, Configs, A, B, This] has Count 5 and index 1; since 1
                // < 3 the loop removes B and A, leaving [Root, Configs, This], and PopAsync then
                // returns to Configs.
                if (Navigation.NavigationStack.Count >= 2 && index > 0 && index < Navigation.NavigationStack.Count - 2) //If navigation stack was found and contains more than 2 pages in stack (two are required at all times) and index found is within correct range
                {
                    // The loop walks downward from just below the top page, so each removal leaves
                    // the indices still to visit unchanged, and the current page stays in place
                    // for PopAsync.
                    for (int i = Navigation.NavigationStack.Count - 2; i > index; i--) //Going through all pages starting two pages from the top and down to ImportExportConfigurationsPage
                    {
                        Navigation.RemovePage(Navigation.NavigationStack[i]); //Removing page from navigation stack
                    }
                }
                // If the range check failed, only this page is popped.
                await Navigation.PopAsync(); //Returning back to ImportExportConfigurationsPage
            }
        }

        /// <summary>
        /// Method to navigate to next configuration page after validations are met.
        /// </summary>
        /// <param name="sender">Next button</param>
        /// <param name="e">Button click event arguments.</param>
        private async void NextSfButton_Clicked(object sender, EventArgs e)
        {
            // An import can only proceed once a file has been uploaded; otherwise the NoFile alert
            // is shown.
            if(_configuration.Type == Models.ImportExportConfigurationType.Import)
            {
                if (!string.IsNullOrEmpty(_loadedExcelPath))
                {
                    try
                    {
                        using ExcelEngine excelEngine = new ExcelEngine();
                        // The ExcelEngine is disposed when the try block ends, after the mappings
                        // page has been pushed.
                        if (!isCsv)
                        {
                            IApplication application = excelEngine.Excel;
                            application.DefaultVersion = ExcelVersion.Xlsx;
                            // The extension is checked again here because Next can run with
                            // whatever name was stored at upload time.
                            if (_loadedExcelPath.EndsWith("xlsx", StringComparison.OrdinalIgnoreCase) || _loadedExcelPath.EndsWith("xls", StringComparison.OrdinalIgnoreCase))
                            {
                                List<string> uploadedFields = new List<string>();

                                char columnChar = 'A';
                                // Only the first worksheet is read; a workbook without worksheets
                                // gives null here, and the resulting exception is shown by the
                                // catch below.
                                IWorksheet sheet = application.Workbooks.Open(new MemoryStream(_loadedExcel)).Worksheets.FirstOrDefault();
                                IRange usedRange = sheet.UsedRange;

                                // The outer loop runs once, so only row 1 is examined whether or
                                // not it holds headers.
                                for (int row = 1; row < 2; row++) //Going through row 1
                                {
                                    for (int col = 1; col <= usedRange.LastColumn; col++) //Going through all existing columns
                                    {
                                        IRange range = sheet.Range[row, col]; //Getting cell range at x and y
                                        // Empty cells are skipped, yet letters keep their column
                                        // position: with A="Name", B empty and C="Qty", the list
                                        // is ["Name","Qty"] with headers on and ["A","C"] with
                                        // headers off.
                                        if (!string.IsNullOrEmpty(range.Value)) //If cell value is not empty
                                        {
                                            if (headersSwitch.IsToggled) //If the first row contains headers
                                            {
                                                uploadedFields.Add(range.Value); //Cell value is added to upload fields
                                            }
                                            else //If the firt row contains fields
                                            {
                                                // The letter is 'A' shifted by col - 1, for example
                                                // column 3 gives 'C'.
                                                uploadedFields.Add(((char)(columnChar + (col - 1))).ToString()); //Column name is added to upload fields
                                            }
                                        }
                                    }
                                }

                                // A fresh settings object replaces whatever was stored before, so
                                // in edit mode only the headers flag and uploaded fields are
                                // carried forward from this page.
                                Models.ConfigurationExcel configurationExcel = new Models.ConfigurationExcel
                                {
                                    IsFirstRowHeaders = headersSwitch.IsToggled,
                                    UploadedFields = uploadedFields
                                };
                                _configuration.ConfigurationSpecific = configurationExcel;
                                // The field list is passed both inside the configuration and as a
                                // separate argument to the mappings page.
                                await Navigation.PushAsync(new ConfigurationMappingsPage(_configuration, uploadedFields));
                            }
                            else
                            {
                                await DisplayAlert(MobileInventory.Resources.AppResources.UnsupportedFileType, MobileInventory.Resources.AppResources.SelectXlsx, MobileInventory.Resources.AppResources.OK);
                            }
                        }
                        else
                        {
                            IApplication application = excelEngine.Excel;
                            application.DefaultVersion = ExcelVersion.Excel2013;
                            // The separator from the entry is set on the application before the
                            // workbook is opened, so the CSV is split on it while it is read.
                            application.CSVSeparator = separatorEntry.Text;
                            // Apart from the separator and the extension check, the CSV branch
                            // reads fields exactly as the Excel branch above.
                            if (_loadedExcelPath.EndsWith("csv", StringComparison.OrdinalIgnoreCase))
                            {
                                List<string> uploadedFields = new List<string>();

                                char columnChar = 'A';
                                IWorksheet sheet = application.Workbooks.Open(new MemoryStream(_loadedExcel)).Worksheets.FirstOrDefault();
                                IRange usedRange = sheet.UsedRange;

                                for (int row = 1; row < 2; row++) //Going through row 1
                                {
                                    for (int col = 1; col <= usedRange.LastColumn; col++) //Going through all existing columns
                                    {
                                        IRange range = sheet.Range[row, col]; //Getting cell range at x and y
                                        if (!string.IsNullOrEmpty(range.Value)) //If cell value is not empty
                                        {
                                            if (headersSwitch.IsToggled) //If the first row contains headers
                                            {
                                                uploadedFields.Add(range.Value); //Cell value is added to upload fields
                                            }
                                            else //If the firt row contains fields
                                            {
                                                uploadedFields.Add(((char)(columnChar + (col - 1))).ToString()); //Column name is added to upload fields
                                            }
                                        }
                                    }
                                }

                                // For a CSV import only headers, fields and separator are set;
                                // RecordDelimiter is left at its default.
                                Models.ConfigurationCsv configurationExcel = new Models.ConfigurationCsv
                                {
                                    IsFirstRowHeaders = headersSwitch.IsToggled,
                                    UploadedFields = uploadedFields,
                                    Separator = separatorEntry.Text
                                };
                                _configuration.ConfigurationSpecific = configurationExcel;
                                await Navigation.PushAsync(new ConfigurationMappingsPage(_configuration, uploadedFields));
                            }
                            else
                            {
                                await DisplayAlert(MobileInventory.Resources.AppResources.UnsupportedFileType, MobileInventory.Resources.AppResources.SelectCsv, MobileInventory.Resources.AppResources.OK);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors from opening or parsing the file, such as a wrong separator or a
                        // damaged workbook, are shown with their message and the page stays open.
                        await DisplayAlert(MobileInventory.Resources.AppResources.Error, ex.Message, MobileInventory.Resources.AppResources.OK);
                    }
                }
                else
                {
                    await DisplayAlert(MobileInventory.Resources.AppResources.NoFile, MobileInventory.Resources.AppResources.PleaseSelectFile, MobileInventory.Resources.AppResources.OK);
                }
            }
            else if(_configuration.Type == Models.ImportExportConfigurationType.Export)
            {
                if (_configuration.Provider == Models.ImportExportConfigurationProvider.Excel)
                {
                    // A blank or unparsable entry falls back to 0, for example "abc" gives
                    // ImageHeight 0; parsing uses the current culture's number format.
                    var parseHeight = double.TryParse(imageHeightEntry.Text, out double imageHeight);
                    var parseWidth = double.TryParse(imageWidthEntry.Text, out double imageWidth);

                    Models.ConfigurationExcel configurationExcel = new Models.ConfigurationExcel
                    {
                        ImageHeight = parseHeight ? imageHeight : 0,
                        ImageWidth = parseWidth ? imageWidth : 0
                    };
                    _configuration.ConfigurationSpecific = configurationExcel;
                    // Exports pass null as the field list because no source file is read.
                    await Navigation.PushAsync(new ConfigurationMappingsPage(_configuration, null));
                }
                else if (_configuration.Provider == Models.ImportExportConfigurationProvider.Csv)
                {
                    Models.ConfigurationCsv configurationCsv = new Models.ConfigurationCsv
                    {
                        Separator = separatorEntry.Text,
                        RecordDelimiter = recordDelimiterCRLF.IsChecked.GetValueOrDefault() ? "\r\n" : "\n"
                    };
                    _configuration.ConfigurationSpecific = configurationCsv;
                    await Navigation.PushAsync(new ConfigurationMappingsPage(_configuration, null));
                }
            }
        }

        /// <summary>
        /// Method to navigate to previous configuration page.
        /// </summary>
        /// <param name="sender">Previous button.</param>
        /// <param name="e">Button click event arguments.</param>
        private async void PreviousSfButton_Clicked(object sender, EventArgs e)
        {
            // Going back pops only this page; changes already made to _configuration by an earlier
            // Next remain on the shared object.
            await Navigation.PopAsync();
        }

        #endregion
    }
}
