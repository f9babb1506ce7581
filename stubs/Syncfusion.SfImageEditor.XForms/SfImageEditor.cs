// Stand-in for Syncfusion.SfImageEditor.XForms.SfImageEditor: it holds an image; a toolbar item chosen by the device is
// reported to the app, and "Save" hands the image it holds to ImageSaving, then writes it unless the app cancels.
using System;
using System.IO;
using System.Threading;
using Xamarin.Forms;

namespace Syncfusion.SfImageEditor.XForms
{
    /// <summary>
    /// An empty body: in this stub no toolbar item is hidden or shown, whereas Syncfusion's editor
    /// sets the visibility of the named toolbar items.
    /// </summary>
    public class ToolbarItem
    {
        public string Name { get; set; }
    }

    public class ToolbarItemSelectedEventArgs : EventArgs
    {
        public ToolbarItem ToolbarItem { get; set; }
    }

    public class ImageSavingEventArgs : EventArgs
    {
        public string FileName { get; set; }
        public bool Cancel { get; set; }
        public Stream Stream { get; set; }
    }

    public class ToolbarSettings
    {
        public event EventHandler<ToolbarItemSelectedEventArgs> ToolbarItemSelected;

        internal void Select(object sender, string name) => ToolbarItemSelected?.Invoke(sender, new ToolbarItemSelectedEventArgs { ToolbarItem = new ToolbarItem { Name = name } });
    }

    public class SfImageEditor : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(SfImageEditor));

        public event EventHandler<ImageSavingEventArgs> ImageSaving;

        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public ToolbarSettings ToolbarSettings { get; } = new ToolbarSettings();

        public void SetToolbarItemVisibility(string names, bool visible) { }

        /// <summary>The device chooses a toolbar item by its name.</summary>
        public void SelectToolbarItem(string name)
        {
            ToolbarSettings.Select(this, name);
            if (name == "Save")
                Save();
        }

        public async void Save()
        {
            var image = new MemoryStream();
            using (var source = await ((StreamImageSource)Source).Stream(CancellationToken.None))
                await source.CopyToAsync(image);
            image.Position = 0;
            var args = new ImageSavingEventArgs { Stream = image, FileName = "image" };
            ImageSaving?.Invoke(this, args);
            if (!args.Cancel)
                File.WriteAllBytes(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), args.FileName + ".jpg"), image.ToArray());
        }
    }
}
