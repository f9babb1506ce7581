/*
 * Backs a screen that either creates a user or renames an existing one, depending on whether the
 * constructor receives a user id. In edit mode the constructor starts an asynchronous load that
 * fills UserName from the stored user, and the bound name is written back through SaveUserCommand.
 * Saving goes through the IUserService resolved from DependencyService. Results reach the view
 * only as MessagingCenter messages: an error message on failure or an empty name, otherwise a
 * close message followed by one of two reload messages.
 */
namespace MobileInventory.ViewModels
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    using MobileInventory.Data.Interfaces;
    using MobileInventory.Models;
    using MobileInventory.Resources;
    using Xamarin.Forms;

    public class UserAddViewModel : INotifyPropertyChanged 
    {
        #region Properties 
        private string userName;

        public string UserName 
        {
            get { return userName; }
            set
            {
                // Raises PropertyChanged only when the value actually differs, so setting the same
                // text again does not notify.
                if (userName != value) 
                {
                    userName = value;
                    OnPropertyChanged(nameof(UserName));
                }
            }
        }

        private string viewTitle;

        public string ViewTitle 
        {
            get { return viewTitle; }
            set
            {
                if (viewTitle != value) 
                {
                    viewTitle = value;
                    OnPropertyChanged(nameof(ViewTitle));
                }
            }
        }

        /// <summary>
        /// isEdit is fixed in the constructor, and editUser is only filled once LoadUser gets a
        /// Success response.
        /// </summary>
        bool isEdit;
        bool isFromSelect;
        User editUser;
        #endregion

        public UserAddViewModel(Nullable<int> userId, bool isFromSelect) 
        {
            this.isFromSelect = isFromSelect;
            if (userId != null) {
                isEdit = true;
                // Writes the viewTitle field directly, so no PropertyChanged is raised for the
                // initial title.
                viewTitle = string.Format(AppResources.EditWithParameter, AppResources.User);
                // LoadUser is async void and is not awaited, so the constructor returns before the
                // user arrives; UserName is set later through its setter, which notifies the view.
                LoadUser((int)userId);
            } else {
                isEdit = false;
                viewTitle = string.Format(AppResources.AddWithParameter, AppResources.User);
            }

            SaveUserCommand = new Command(() => ExecuteSaveUserCommand());
        }

        #region Commands
        public Command SaveUserCommand { get; set; }
        
        /// <summary>
        /// Loads a single user.
        /// </summary>
        public async void LoadUser(int userId) 
        {
            var response = await DependencyService.Get<IUserService>().GetUser(userId);
            if (response.ResponseType == ResponseType.Success) 
            {
                editUser = response.ResponseObject == null ? null : (User)response.ResponseObject;
                UserName = editUser.Name;
            }
        }

        /// <summary>
        /// Executes the save user command.
        /// </summary>
        public async void ExecuteSaveUserCommand()
        {
            // A null or empty name sends DisplayError with the required-name text and saves
            // nothing.
            if (!string.IsNullOrEmpty(userName)) 
            {
                if (isEdit) 
                {
                    editUser.Name = userName;
                    var response = await DependencyService.Get<IUserService>().UpdateUser(editUser);
                    // Only an Error result stops here; any other response type falls through to
                    // the close and reload messages.
                    if (response.ResponseType == ResponseType.Error) 
                    {
                        MessagingCenter.Send(this, "DisplayError", response.ErrorMessage);
                        return;
                    }
                }
                else 
                {
                    var newUser = new User { Name = userName };
                    var response = await DependencyService.Get<IUserService>().InsertUser(newUser);
                    if (response.ResponseType == ResponseType.Error) 
                    {
                        MessagingCenter.Send(this, "DisplayError", response.ErrorMessage);
                        return;
                    }
                }
                // ClearUpOnClose is sent before the reload message, and isFromSelect picks which
                // of the two reload messages goes out.
                MessagingCenter.Send(this, "ClearUpOnClose");
                if (isFromSelect) 
                { 
                    MessagingCenter.Send(this, "ReloadUsersListFromSelect");
                } 
                else 
                { 
                    MessagingCenter.Send(this, "ReloadUsersList");
                }
            } 
            else 
            {
                MessagingCenter.Send(this, "DisplayError", AppResources.UserNameRequired);
            }
            
        } 
        #endregion 

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // With no subscribers the null-conditional call does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
