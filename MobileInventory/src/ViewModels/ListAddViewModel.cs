/*
 * Backs the page that creates a new stock list or edits an existing one; a null list id means
 * create. The constructor builds four stock-change chips and then takes one of two paths. For a
 * new list it fills in defaults: the next list number, placeholder user and type, and empty custom
 * fields. For an existing list it loads the stored list, its user, its type and its custom-field
 * values, blocking on each service call. Bound properties raise PropertyChanged only when their
 * value changes. SaveList writes everything back and tells the views what to do next through
 * MessagingCenter messages.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using MobileInventory.Data.Interfaces;
using MobileInventory.Helpers;
using MobileInventory.Helpers.Classes;
using MobileInventory.Models;
using MobileInventory.Resources;
using MobileInventory.Views;
using Xamarin.Forms;

namespace MobileInventory.ViewModels
{
    public class ListAddViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Null while creating a list, otherwise the id of the list being edited; the constructor
        /// and SaveList both choose their branch by testing it.
        /// </summary>
        int? listId;

        /// <summary>
        /// Guards ExecuteAddCustomFieldCommand so that repeated taps send the push message once;
        /// nothing in this class sets it back to false.
        /// </summary>
        public bool IsNavigating = false;
        /// <summary>
        /// Every service call in the constructor is read through .Result, so construction does not
        /// return until all lookups have finished. The chips must be added before the branch below,
        /// because both paths read ListStockChangeTypes.
        /// </summary>
        public ListAddViewModel(int? listId = null)
        {
            this.listId = listId;

            // The bound control passes the tapped chip as the command parameter; it is forwarded
            // unchanged to ExecuteListStockChangeTypeSelectedCommand.
            ListStockChangeTypeSelectedCommand = new Command<ChipItem>((ChipItem stockChangeItem) => ExecuteListStockChangeTypeSelectedCommand(stockChangeItem));
            // Chips are added in this fixed order, so index 0 is NoChange, which the new-list path
            // relies on. Each chip's Name is its localized label, and later code finds chips and
            // maps them back to StockChange values by comparing that text. Unselected chips use
            // #EEEEEE with black text.
            ListStockChangeTypes.Add(new ChipItem { Name = AppResources.StockChange_NoChange, IsSelected = false, BackgroundColor = Color.FromHex("#EEEEEE"), TextColor = Color.Black });
            ListStockChangeTypes.Add(new ChipItem { Name = AppResources.StockChange_Add, IsSelected = false, BackgroundColor = Color.FromHex("#EEEEEE"), TextColor = Color.Black });
            ListStockChangeTypes.Add(new ChipItem { Name = AppResources.StockChange_Subtract, IsSelected = false, BackgroundColor = Color.FromHex("#EEEEEE"), TextColor = Color.Black });
            ListStockChangeTypes.Add(new ChipItem { Name = AppResources.StockChange_NewStock, IsSelected = false, BackgroundColor = Color.FromHex("#EEEEEE"), TextColor = Color.Black });

            AddCustomFieldCommand = new Command(() => ExecuteAddCustomFieldCommand());

            // New-list path: NoChange is preselected, the date is now, the user and type show grey
            // placeholders, and the stock-change chips and document selector are visible.
            if (listId == null)
            {
                ListStockChangeTypes[0].IsSelected = true;
                // Selected colors come from the PrimaryColor and OnPrimaryColor entries of the
                // application resources; ExecuteListStockChangeTypeSelectedCommand uses the same
                // pair.
                ListStockChangeTypes[0].BackgroundColor = (Color)Application.Current.Resources["PrimaryColor"];
                ListStockChangeTypes[0].TextColor = (Color)Application.Current.Resources["OnPrimaryColor"];

                StockChangeType = StockChange.NoChange;

                ListDate = DateTime.Now;

                // This placeholder has no UserId, so SaveList stores a null UserId unless
                // SelectedUser is replaced. The user label stays hidden while the placeholder is
                // shown.
                SelectedUser = new UserDisplay { Name = AppResources.User, TextColor = Color.FromHex("9E9E9E") };
                IsVisibleUserLabel = false;

                // The placeholder type has no ListTypeId, so SaveList stores a null TypeId unless
                // SelectedType is replaced.
                SelectedType = new ListTypeDisplay { Name = AppResources.Document, TextColor = Color.FromHex("9E9E9E") };
                IsVisibleTypeLabel = false;

                IsVisibleStockChangeLayout = true;
                IsVisibleDocumentSelect = true;

                MainButtonText = AppResources.NextAction.ToUpper();

                TitleText = string.Format(AppResources.AddWithParameter, AppResources.List);

                // The suggested name is one past the highest list id: if the last id is 41, the
                // name becomes "<List> #42". If the call does not succeed, ListName stays null.
                var response = DependencyService.Get<IListsService>().GetLastListIdInSystem().Result;

                if (response.ResponseType == ResponseType.Success)
                    ListName = $"{AppResources.List} #{(int)response.ResponseObject + 1}";


                // Loads the custom-field definitions for lists. Each definition becomes an empty
                // CustomFieldDisplay, in the order the service returns them.
                response = DependencyService.Get<ICustomFieldsService>().GetCustomFields(CustomFieldFor.List).Result;

                if (response.ResponseType == ResponseType.Success)
                {
                    var customFields = (List<CustomField>)response.ResponseObject;

                    if (customFields.Count > 0)
                    {
                        HasCustomFields = true;

                        // i is the field's position in CustomFields and is stored as
                        // CustomFieldIndex; ReloadCustomFields continues the same numbering.
                        int i = 0;
                        foreach (var customField in customFields)
                        {
                            bool isDatePicker;
                            bool isEntry;
                            bool isNumeric;
                            Keyboard keyboard;

                            // Date fields use a date picker and Number fields a numeric entry with
                            // the numeric keyboard; any other type is a text entry. Exactly one of
                            // the three flags is true for each field. The same mapping is repeated
                            // in the edit path and in ReloadCustomFields.
                            if (customField.Type == CustomFieldType.Date)
                            {
                                isDatePicker = true;
                                isEntry = false;
                                isNumeric = false;
                                keyboard = Keyboard.Text;
                            }
                            else if (customField.Type == CustomFieldType.Number)
                            {
                                isNumeric = true;
                                isEntry = false;
                                isDatePicker = false;
                                keyboard = Keyboard.Numeric;
                            }
                            else
                            {
                                isEntry = true;
                                isNumeric = false;
                                isDatePicker = false;
                                keyboard = Keyboard.Text;
                            }

                            CustomFields.Add(new CustomFieldDisplay
                            {
                                CustomFieldId = customField.CustomFieldId,
                                Name = customField.Name,
                                Keyboard = keyboard,
                                IsEntry = isEntry,
                                IsDatePicker = isDatePicker,
                                IsNumeric = isNumeric,
                                IsScannable = customField.IsScannable,
                                CustomFieldIndex = i,
                                CFValue = null
                            });
                            i++;
                        }
                    }
                }
            }
            else
            {
                // Edit path: loads the list and sets every bound property from it. If the lookup
                // does not succeed, nothing below runs and the title and button text stay unset.
                var response = DependencyService.Get<IListsService>().GetList((int)listId).Result;

                if (response.ResponseType == ResponseType.Success)
                {
                    var list = response.ResponseObject != null ? (List)response.ResponseObject : null;

                    // Finds the chip whose label equals the localized enum text. This works
                    // because GetLocalizedEnum builds keys such as "StockChange_Subtract", the
                    // same resource entries the chip labels were read from.
                    var stockChangeType = ListStockChangeTypes.Where(l => l.Name == ((StockChange)list.StockChange).GetLocalizedEnum()).FirstOrDefault();

                    stockChangeType.IsSelected = true;
                    stockChangeType.BackgroundColor = (Color)Application.Current.Resources["PrimaryColor"];
                    stockChangeType.TextColor = (Color)Application.Current.Resources["OnPrimaryColor"];

                    StockChangeType = (StockChange)list.StockChange;

                    ListDate = list.Date;

                    // The user is fetched only when the list has one. If that fetch fails,
                    // SelectedUser is left unset and the label stays hidden.
                    if (list.UserId != null)
                    {
                        response = DependencyService.Get<IUserService>().GetUser((int)list.UserId).Result;

                        if (response.ResponseType == ResponseType.Success)
                        {
                            var user = response.ResponseObject != null ? (User)response.ResponseObject : null;

                            SelectedUser = new UserDisplay { UserId = user?.UserId, Name = user?.Name, TextColor = Color.Black };
                            IsVisibleUserLabel = true;
                        }
                    }
                    else
                    {
                        SelectedUser = new UserDisplay { Name = AppResources.User, TextColor = Color.FromHex("9E9E9E") };
                        IsVisibleUserLabel = false;
                    }

                    // If the list has a type, it is fetched and shown; if that fetch fails,
                    // SelectedType is left unset.
                    if (list.TypeId != null)
                    {
                        response = DependencyService.Get<IListTypesService>().GetListType((int)list.TypeId).Result;

                        if (response.ResponseType == ResponseType.Success)
                        {
                            var listType = response.ResponseObject != null ? (ListType)response.ResponseObject : null;

                            SelectedType = new ListTypeDisplay { ListTypeId = listType?.ListTypeId, Name = listType?.Name, TextColor = Color.Black };
                            IsVisibleTypeLabel = true;
                            // The stock-change chips and the document selector are shown only when
                            // the list type has no StockChange of its own (or no type came back).
                            // Otherwise both are hidden, and the list keeps the stock change
                            // loaded above.
                            IsVisibleStockChangeLayout = listType?.StockChange == null ? true : false;
                            IsVisibleDocumentSelect = IsVisibleStockChangeLayout;
                        }
                    }
                    else
                    {
                        SelectedType = new ListTypeDisplay { Name = AppResources.Document, TextColor = Color.FromHex("9E9E9E") };
                        IsVisibleTypeLabel = false;
                    }

                    ListName = list.Title;

                    ListNote = list.Note;

                    // Two calls are made: one for every list field definition, one for this list's
                    // stored values. Both must succeed, or no custom fields are shown.
                    response = DependencyService.Get<ICustomFieldsService>().GetCustomFields(CustomFieldFor.List).Result;
                    var response2 = DependencyService.Get<ICustomFieldsService>().GetListCustomFields((int)listId).Result;

                    if (response.ResponseType == ResponseType.Success
                        && response2.ResponseType == ResponseType.Success)
                    {
                        var customFields = (List<CustomField>)response.ResponseObject;
                        var listCustomFields = (List<ListCustomField>)response2.ResponseObject;

                        if (customFields.Count > 0)
                        {
                            HasCustomFields = true;

                            int i = 0;
                            foreach (var customField in customFields)
                            {
                                bool isDatePicker;
                                bool isEntry;
                                bool isNumeric;
                                Keyboard keyboard;

                                if (customField.Type == CustomFieldType.Date)
                                {
                                    isDatePicker = true;
                                    isEntry = false;
                                    isNumeric = false;
                                    keyboard = Keyboard.Text;
                                }
                                else if (customField.Type == CustomFieldType.Number)
                                {
                                    isNumeric = true;
                                    isEntry = false;
                                    isDatePicker = false;
                                    keyboard = Keyboard.Numeric;
                                }
                                else
                                {
                                    isEntry = true;
                                    isNumeric = false;
                                    isDatePicker = false;
                                    keyboard = Keyboard.Text;
                                }

                                // Takes the stored value whose CustomFieldId matches this
                                // definition. It is null when the list has none, which shows an
                                // empty field and is skipped by SaveList.
                                string value = listCustomFields.Where(lcf => lcf.CustomFieldId == customField.CustomFieldId).Select(lcf => lcf.Value).FirstOrDefault();

                                CustomFields.Add(new CustomFieldDisplay
                                {
                                    CustomFieldId = customField.CustomFieldId,
                                    Name = customField.Name,
                                    Keyboard = keyboard,
                                    IsEntry = isEntry,
                                    IsDatePicker = isDatePicker,
                                    IsNumeric = isNumeric,
                                    IsScannable = customField.IsScannable,
                                    CustomFieldIndex = i,
                                    CFValue = value
                                });

                                i++;
                            }
                        }
                    }

                    // The edit path labels the main button Save; the new-list path uses the Next
                    // label instead.
                    MainButtonText = AppResources.Save.ToUpper();

                    TitleText = string.Format(AppResources.EditWithParameter, AppResources.List);
                }
            }
        }

        /// <summary>
        /// Re-reads the list field definitions after the page is already built. If none are shown
        /// yet, it builds them all. Otherwise it appends only the definitions past the current
        /// count, so fields already shown, and the values typed into them, are kept. Example: 3
        /// shown (indexes 0 to 2) and 5 defined gives lastItemIndex 2; j runs over 3 and 4, and the
        /// new items get CustomFieldIndex 3 and 4.
        /// </summary>
        public void ReloadCustomFields()
        {
            var response = DependencyService.Get<ICustomFieldsService>().GetCustomFields(CustomFieldFor.List).Result;

            if (response.ResponseType == ResponseType.Success)
            {
                var customFields = (List<CustomField>)response.ResponseObject;

                if (customFields.Count > 0)
                {
                    HasCustomFields = true;

                    // Empty collection: the same full build as the constructor's new-list path,
                    // with no values.
                    if (CustomFields.Count == 0)
                    {
                        int i = 0;
                        foreach (var customField in customFields)
                        {
                            bool isDatePicker;
                            bool isEntry;
                            bool isNumeric;
                            Keyboard keyboard;

                            if (customField.Type == CustomFieldType.Date)
                            {
                                isDatePicker = true;
                                isEntry = false;
                                isNumeric = false;
                                keyboard = Keyboard.Text;
                            }
                            else if (customField.Type == CustomFieldType.Number)
                            {
                                isNumeric = true;
                                isEntry = false;
                                isDatePicker = false;
                                keyboard = Keyboard.Numeric;
                            }
                            else
                            {
                                isEntry = true;
                                isNumeric = false;
                                isDatePicker = false;
                                keyboard = Keyboard.Text;
                            }

                            CustomFields.Add(new CustomFieldDisplay
                            {
                                CustomFieldId = customField.CustomFieldId,
                                Name = customField.Name,
                                Keyboard = keyboard,
                                IsEntry = isEntry,
                                IsDatePicker = isDatePicker,
                                IsNumeric = isNumeric,
                                IsScannable = customField.IsScannable,
                                CustomFieldIndex = i,
                                CFValue = null
                            });
                            i++;
                        }
                    }
                    else if (customFields.Last().CustomFieldId != CustomFields.Last().CustomFieldId)
                    {
                        // IndexOf(Last()) equals CustomFields.Count - 1, the position of the last
                        // shown field; both the loop start and the next index follow from it.
                        int lastItemIndex = CustomFields.IndexOf(CustomFields.Last());
                        int i = lastItemIndex + 1;

                        for (int j = lastItemIndex + 1; j < customFields.Count; j++)
                        {
                            bool isDatePicker;
                            bool isEntry;
                            bool isNumeric;
                            Keyboard keyboard;

                            if (customFields[j].Type == CustomFieldType.Date)
                            {
                                isDatePicker = true;
                                isEntry = false;
                                isNumeric = false;
                                keyboard = Keyboard.Text;
                            }
                            else if (customFields[j].Type == CustomFieldType.Number)
                            {
                                isNumeric = true;
                                isEntry = false;
                                isDatePicker = false;
                                keyboard = Keyboard.Numeric;
                            }
                            else
                            {
                                isEntry = true;
                                isNumeric = false;
                                isDatePicker = false;
                                keyboard = Keyboard.Text;
                            }

                            CustomFields.Add(new CustomFieldDisplay
                            {
                                CustomFieldId = customFields[j].CustomFieldId,
                                Name = customFields[j].Name,
                                Keyboard = keyboard,
                                IsEntry = isEntry,
                                IsDatePicker = isDatePicker,
                                IsNumeric = isNumeric,
                                IsScannable = customFields[j].IsScannable,
                                CustomFieldIndex = i,
                                CFValue = null
                            });
                            i++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Not a notifying property. It is set by the constructor and the chip command and read
        /// only by SaveList, which stores it as an int.
        /// </summary>
        public StockChange StockChangeType { get; set; }

        private string listName;
        /// <summary>
        /// Every bound property below follows one pattern: the setter compares, stores, then raises
        /// PropertyChanged. CallerMemberName supplies the property name, and setting an equal value
        /// raises nothing.
        /// </summary>
        public string ListName
        {
            get { return listName; }
            set { if (listName != value) { listName = value; OnPropertyChanged(); } }
        }

        private string listNote;
        public string ListNote
        {
            get { return listNote; }
            set { if (listNote != value) { listNote = value; OnPropertyChanged(); } }
        }

        private DateTime listDate;
        public DateTime ListDate
        {
            get { return listDate; }
            set { if (listDate != value) { listDate = value; OnPropertyChanged(); } }
        }

        /// <summary>
        /// Compared by reference, so assigning a new UserDisplay always notifies, even with the
        /// same contents.
        /// </summary>
        private UserDisplay selectedUser;
        public UserDisplay SelectedUser
        {
            get { return selectedUser; }
            set { if (selectedUser != value) { selectedUser = value; OnPropertyChanged(); } }
        }

        private ListTypeDisplay selectedType;
        public ListTypeDisplay SelectedType
        {
            get { return selectedType; }
            set { if (selectedType != value) { selectedType = value; OnPropertyChanged(); } }
        }

        private bool isVisibleUserLabel;
        public bool IsVisibleUserLabel
        {
            get { return isVisibleUserLabel; }
            set { if (isVisibleUserLabel != value) { isVisibleUserLabel = value; OnPropertyChanged(); } }
        }

        private bool isVisibleTypeLabel;
        public bool IsVisibleTypeLabel
        {
            get { return isVisibleTypeLabel; }
            set { if (isVisibleTypeLabel != value) { isVisibleTypeLabel = value; OnPropertyChanged(); } }
        }

        private bool isVisibleStockChangeLayout;
        public bool IsVisibleStockChangeLayout
        {
            get { return isVisibleStockChangeLayout; }
            set { if (isVisibleStockChangeLayout != value) { isVisibleStockChangeLayout = value; OnPropertyChanged(); } }
        }

        private string mainButtonText;
        public string MainButtonText
        {
            get { return mainButtonText; }
            set { if (mainButtonText != value) { mainButtonText = value; OnPropertyChanged(); } }
        }

        private string titleText;
        public string TitleText
        {
            get { return titleText; }
            set { if (titleText != value) { titleText = value; OnPropertyChanged(); } }
        }

        /// <summary>
        /// Set to true once at least one list field definition exists; nothing in this class sets
        /// it back to false.
        /// </summary>
        private bool hasCustomFields = false;
        public bool HasCustomFields
        {
            get { return hasCustomFields; }
            set { if (value != hasCustomFields) { hasCustomFields = value; OnPropertyChanged(); } }
        }

        private bool isVisibleDocumentSelect = false;
        public bool IsVisibleDocumentSelect
        {
            get { return isVisibleDocumentSelect; }
            set { if (isVisibleDocumentSelect != value) { isVisibleDocumentSelect = value; OnPropertyChanged(); } }
        }

        /// <summary>
        /// Property initializers run before the constructor body, so both collections already exist
        /// when the constructor adds to them.
        /// </summary>
        public ObservableCollection<ChipItem> ListStockChangeTypes { get; set; } = new ObservableCollection<ChipItem>();
        public ObservableCollection<CustomFieldDisplay> CustomFields { get; set; } = new ObservableCollection<CustomFieldDisplay>();

        public Command ListStockChangeTypeSelectedCommand { get; set; }
        public Command AddCustomFieldCommand { get; set; }

        /// <summary>
        /// async void: callers cannot await the save or see its errors, and results reach the views
        /// only through MessagingCenter. Edit path: re-reads the list, copies in the bound values,
        /// updates it, then updates or inserts each field that has a value, and sends "PopListAdd".
        /// New-list path: inserts the list, inserts its field values, and sends
        /// "GoToListDetailPage" with the new id. "ReloadLists" is sent at the end in every case.
        /// </summary>
        public async void SaveList()
        {
            if (listId != null)
            {
                var response = await DependencyService.Get<IListsService>().GetList((int)listId);

                if (response.ResponseType == ResponseType.Success)
                {
                    var list = response.ResponseObject != null ? (List)response.ResponseObject : null;

                    // Reads the backing fields directly; SelectedUser and SelectedType supply the
                    // ids, which are null for the placeholders.
                    list.Title = listName;
                    list.Date = listDate;
                    list.StockChange = (int)StockChangeType;
                    list.Note = listNote;
                    list.UserId = SelectedUser.UserId;
                    list.TypeId = SelectedType.ListTypeId;

                    response = await DependencyService.Get<IListsService>().UpdateList(list);

                    if (response.ResponseType == ResponseType.Success)
                    {
                        foreach (var customField in CustomFields)
                        {
                            // Fields whose CFValue is null are skipped, so any stored value for
                            // them is left as it was.
                            if (customField.CFValue != null)
                            {
                                response = await DependencyService.Get<ICustomFieldsService>().GetListCustomField(list.ListId, customField.CustomFieldId);

                                if (response.ResponseType == ResponseType.Success)
                                {
                                    var listCustomField = response.ResponseObject != null ? (ListCustomField)response.ResponseObject : null;

                                    // Update or insert: an existing row for this list and field
                                    // gets the new value, otherwise a new row is inserted. The
                                    // responses of these writes are not checked.
                                    if (listCustomField != null)
                                    {
                                        listCustomField.Value = customField.CFValue;
                                        response = await DependencyService.Get<ICustomFieldsService>().UpdateListCustomField(listCustomField);
                                    }
                                    else
                                    {
                                        listCustomField = new ListCustomField
                                        {
                                            CustomFieldId = customField.CustomFieldId,
                                            ListId = list.ListId,
                                            Value = customField.CFValue
                                        };
                                        response = await DependencyService.Get<ICustomFieldsService>().InsertListCustomField(listCustomField);
                                    }
                                }
                            }
                        }

                        MessagingCenter.Send(this, "PopListAdd");
                    }
                }
            }
            else
            {
                // The new list is tied to the storage currently chosen in preferences.
                var storageId = PreferencesHelpers.GetCurrentStorage();

                var list = new List
                {
                    Title = listName,
                    Date = listDate,
                    StockChange = (int)StockChangeType,
                    Note = listNote,
                    UserId = SelectedUser.UserId,
                    TypeId = SelectedType.ListTypeId,
                    StorageId = storageId
                };

                var response = await DependencyService.Get<IListsService>().InsertList(list);

                if (response.ResponseType == ResponseType.Success)
                {
                    foreach (var customField in CustomFields)
                    {
                        if (customField.CFValue != null)
                        {
                            // Reads list.ListId after InsertList to link each value row to the new
                            // list, so the id must be present on this object by then.
                            var listCustomField = new ListCustomField
                            {
                                CustomFieldId = customField.CustomFieldId,
                                ListId = list.ListId,
                                Value = customField.CFValue
                            };
                            response = await DependencyService.Get<ICustomFieldsService>().InsertListCustomField(listCustomField);
                        }
                    }

                    MessagingCenter.Send(this, "GoToListDetailPage", list.ListId);
                }
            }

            // Sent after both paths, including when the load, update or insert did not succeed.
            MessagingCenter.Send(this, "ReloadLists");
        }

        /// <summary>
        /// Moves the highlight to the tapped chip. If another chip is selected, its colors are
        /// reset first. If none is selected, the tapped chip is simply highlighted. Tapping the
        /// chip that is already selected changes no colors. StockChangeType is then set from the
        /// tapped chip's label in every case; a label matching none of the four leaves it
        /// unchanged.
        /// </summary>
        public void ExecuteListStockChangeTypeSelectedCommand(ChipItem stockChangeItem)
        {
            var selectedItem = ListStockChangeTypes.Where(f => f.IsSelected == true).FirstOrDefault();

            if (selectedItem != null && selectedItem != stockChangeItem)
            {
                selectedItem.IsSelected = false;
                selectedItem.BackgroundColor = Color.FromHex("#EEEEEE");
                selectedItem.TextColor = Color.Black;

                stockChangeItem.IsSelected = true;
                stockChangeItem.BackgroundColor = (Color)Application.Current.Resources["PrimaryColor"];
                stockChangeItem.TextColor = (Color)Application.Current.Resources["OnPrimaryColor"];
            }
            else if (selectedItem == null)
            {
                stockChangeItem.IsSelected = true;
                stockChangeItem.BackgroundColor = (Color)Application.Current.Resources["PrimaryColor"];
                stockChangeItem.TextColor = (Color)Application.Current.Resources["OnPrimaryColor"];
            }

            if (stockChangeItem.Name == AppResources.StockChange_Add)
            {
                this.StockChangeType = StockChange.Add;
            }
            else if (stockChangeItem.Name == AppResources.StockChange_Subtract)
            {
                this.StockChangeType = StockChange.Subtract;
            }
            else if (stockChangeItem.Name == AppResources.StockChange_NoChange)
            {
                this.StockChangeType = StockChange.NoChange;
            }
            else if (stockChangeItem.Name == AppResources.StockChange_NewStock)
            {
                this.StockChangeType = StockChange.NewStock;
            }
        }

        /// <summary>
        /// Sends the push message only on the first call while IsNavigating is false; later calls
        /// do nothing until IsNavigating is reset.
        /// </summary>
        public void ExecuteAddCustomFieldCommand()
        {
            if (IsNavigating == false)
            {
                IsNavigating = true;
                MessagingCenter.Send(this, "PushCustomFieldAddPageListAdd");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the calling property, or for the name passed in; it does
        /// nothing when there are no subscribers.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
