/*
 * Shows a picture in the image editor, loaded from a byte array or a picked file, with several
 * toolbar items hidden. The close button is hidden while a crop is in progress and shown again
 * when it ends. On save, the editor's own saving is cancelled. The page instead writes the edited
 * stream as a .jpg in the app's files folder and broadcasts the path through MessagingCenter.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using MobileInventory.Resources;
using MobileInventory.Services;
using Syncfusion.SfImageEditor.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImageEditorPage : ContentPage
    {
        private string _fileName;
        /// <summary>
        /// Starts true, so the first Crop selection hides the button and later Ok or Cancel
        /// selections restore it.
        /// </summary>
        private bool _closeButtonShown = true;
        public ImageEditorPage(byte[] image, string fileName)
        {
            _fileName = fileName;
            InitializeComponent();

            // The factory opens a fresh MemoryStream over the same array each time the editor
            // reads the source.
            imageEditor.Source = ImageSource.FromStream(() =>
            {
                MemoryStream memoryStream = new MemoryStream(image);
                return memoryStream;
            });

            imageEditor.SetToolbarItemVisibility("text, path, shape, effects, original, 3:1, 3:2, 5:4", false);
            imageEditor.ToolbarSettings.ToolbarItemSelected += ToolbarSettings_ToolbarItemSelected;
        }

        public ImageEditorPage(FileResult image, string fileName)
        {
            _fileName = fileName;
            InitializeComponent();
            LoadImage(image);

            imageEditor.SetToolbarItemVisibility("text, path, shape, effects, original, 3:1, 3:2, 5:4", false);
            imageEditor.ToolbarSettings.ToolbarItemSelected += ToolbarSettings_ToolbarItemSelected;
        }

        private async void LoadImage(FileResult image)
        {
            // The constructor does not await this, so Source is set after the file opens; the
            // factory then returns this one stream on every call.
            var strem = await image.OpenReadAsync();
            imageEditor.Source = ImageSource.FromStream(() =>
            {
                return strem;
            });
        }

        private void ToolbarSettings_ToolbarItemSelected(object sender, ToolbarItemSelectedEventArgs e)
        {
            // Toolbar items other than Crop, Ok and Cancel leave the close button as it is.
            if (e.ToolbarItem.Name == "Crop")
            {
                if (_closeButtonShown)
                {
                    closeButton.IsVisible = false;
                    _closeButtonShown = false;
                }
            }
            else if (e.ToolbarItem.Name == "Ok" || e.ToolbarItem.Name == "Cancel")
            {
                if (!_closeButtonShown)
                {
                    closeButton.IsVisible = true;
                    _closeButtonShown = true;
                }
            }
        }

        private async void CloseEditImageButton_Tapped(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }

        private void imageEditor_ImageSaving(object sender, ImageSavingEventArgs args)
        {
            args.FileName = _fileName;
            // Cancelling stops the editor's default save; the stream is copied to disk below
            // instead.
            args.Cancel = true;

            // Now you have to save or upload your Image.
            if (App.FilesDirectory == null)
            {
                // The folder is created on the first save and cached on App for later ones.
                App.FilesDirectory = DependencyService.Get<ICreateDirectory>().CreateDirectory(AppResources.MobileInventoryPath);
            }

            string filepath = Path.Combine(App.FilesDirectory, _fileName + ".jpg");
            // FileMode.Create overwrites any earlier image saved under the same name.
            using (Stream file = new FileStream(filepath, FileMode.Create))
            {
                args.Stream.CopyTo(file);
            }
               

            // Subscribers receive the saved path; the page stays open after saving.
            MessagingCenter.Send(this, "CropedItemImage" , filepath);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // On iOS only, each time the page appears, the status bar is set to the PrimaryColor
            // resource after a 100 ms wait.
            if (Device.RuntimePlatform == "iOS")
            {
                await Task.Delay(100);
                DependencyService.Get<ISystemColorChanger>().ChangeStatusBarColor((Color)Application.Current.Resources["PrimaryColor"]);
            }
        }
    }
}
