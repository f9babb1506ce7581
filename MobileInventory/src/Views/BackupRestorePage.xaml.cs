/*
 * Backup and restore menu page: each time it appears it shows the last backup date if one is
 * stored, and each effects view, once its animation finishes, opens the same detail page flagged
 * true for backup or false for restore.
 */
using MobileInventory.Helpers.Classes;
using MobileInventory.Resources;
using System;
using Syncfusion.XForms.EffectsView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BackupRestorePage : ContentPage
    {
        public BackupRestorePage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            DateTime lastBackupOn = PreferencesHelpers.GetLastBackupDate();

            // MinValue means no backup date is recorded, so the label is left untouched.
            if (lastBackupOn != DateTime.MinValue)
            {
                lastBackupOnLabel.Text = string.Format(AppResources.LastBackupOn, lastBackupOn.ToString());
                lastBackupOnLabel.IsVisible = true;
            }

            base.OnAppearing();
        }

        /// <summary>
        /// Navigation waits for the tap animation to complete.
        /// </summary>
        private async void backupSfEffectsView_AnimationCompleted(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new BackupRestoreDetailPage(true));
        }

        private async void restoreSfEffectsView_AnimationCompleted(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new BackupRestoreDetailPage(false));
        }
    }
}
