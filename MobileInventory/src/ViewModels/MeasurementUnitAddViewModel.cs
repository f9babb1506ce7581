using System;
using System.ComponentModel;
using Xamarin.Forms;
using MobileInventory.Data.Interfaces;
using MobileInventory.Models;
using MobileInventory.Resources;

namespace MobileInventory.ViewModels
{
    /// <summary>
    /// view model for adding or editing a measurement unit
    /// </summary>
    public class MeasurementUnitAddViewModel : INotifyPropertyChanged
    {
        #region Private Members

        /// <summary>
        ///     Local field to hold the name value.
        /// </summary>
        private string measurementUnitName;

        /// <summary>
        /// The constructor writes this field directly. No PropertyChanged is needed because no
        /// handler can be attached until construction ends.
        /// </summary>
        private string viewTitle;
        /// <summary>
        /// Fixed at construction: true only when an id was passed in.
        /// </summary>
        private bool isEdit;

        /// <summary>
        ///     Just holds the measurement unit reference for the edits.
        /// </summary>
        private MeasurementUnit editMeasurementUnit;

        #endregion

        #region Properties

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        ///     Gets or sets the measurement unit name.
        /// </summary>
        public string MeasurementUnitName
        {
            get => measurementUnitName;
            set
            {
                // Strings compare by value here, so assigning the same text raises no change
                // event.
                if (measurementUnitName != value)
                {
                    measurementUnitName = value;
                    OnPropertyChanged(nameof(MeasurementUnitName));
                }
            }
        }

        /// <summary>
        /// gets or sets the view title
        /// </summary>
        public string ViewTitle
        {
            get => viewTitle;
            set
            {
                if (viewTitle != value)
                {
                    viewTitle = value;
                    OnPropertyChanged(nameof(ViewTitle));
                }
            }
        }

        // commands
        public Command SaveMeasurementUnitCommand { get; set; }
        
        #endregion

        #region Constructors

        /// <summary>
        ///     public constructor.
        /// </summary>
        public MeasurementUnitAddViewModel(int? measurementUnitId)
        {
            // if the measurement unit id is null, we clear down the details and set the add title and command
            if (measurementUnitId == null)
            {
                // set the title
                isEdit = false;
                // Fills the MeasurementUnit label into the AddWithParameter format string.
                viewTitle = string.Format(AppResources.AddWithParameter, AppResources.MeasurementUnit);
            }
            else
            {
                // set the title and load the object
                isEdit = true;
                // The load is not awaited. The constructor returns first, and the name appears
                // later through MeasurementUnitName's change notification. Editing therefore
                // depends on editMeasurementUnit having been loaded.
                viewTitle = string.Format(AppResources.EditWithParameter, AppResources.MeasurementUnit);

                // load the measurement unit
                LoadMeasurementUnit(measurementUnitId.Value);
            }

            // set the commands through an anon function as the XAML parser doesn't like assigning then firing commands
            SaveMeasurementUnitCommand = new Command(() => ExecuteSaveMeasurementUnitCommand());
        }

        #endregion

        #region Setup Code

        /// <summary>
        ///     Loads the measurement unit data.
        /// </summary>
        public async void LoadMeasurementUnit(int measurementUnitId)
        {
            // try and load the object
            ServiceResponse response = await DependencyService.Get<IMeasurementUnitsService>()
                .GetMeasurementUnit(measurementUnitId);

            // success
            if (response.ResponseType == ResponseType.Success)
            {
                // mark the object
                editMeasurementUnit = response.ResponseObject != null ? (MeasurementUnit) response.ResponseObject : null;

                // build the view from the data
                MeasurementUnitName = editMeasurementUnit?.Name;
            }
        }

        #endregion

        #region Command Execution Methods

        /// <summary>
        ///     Saves the measurement unit.
        /// </summary>
        public async void ExecuteSaveMeasurementUnitCommand()
        {
            // present a error if we don't have a measurement unit name
            if (!string.IsNullOrEmpty(measurementUnitName))
            {
                // edit measurement unit
                if (isEdit)
                {
                    // nothing to update until the measurement unit has loaded
                    if (editMeasurementUnit == null)
                    {
                        return;
                    }

                    // change values
                    editMeasurementUnit.Name = measurementUnitName;
                    
                    // update
                    await DependencyService.Get<IMeasurementUnitsService>().UpdateMeasurementUnit(editMeasurementUnit);
                }
                // add measurement unit
                else
                {
                    // build new item
                    MeasurementUnit measurementUnit = new MeasurementUnit
                    {
                        Name = measurementUnitName
                    };

                    // update
                    await DependencyService.Get<IMeasurementUnitsService>().InsertMeasurementUnit(measurementUnit);
                }

                // send a message so the view knows to reload the list of measurement units
                MessagingCenter.Send(this, "ReloadMeasurementUnitsList");

                // shutdown the edit window
                MessagingCenter.Send(this, "CleanUpOnClose");
            }
            else
            {
                // show the error
                MessagingCenter.Send(this, "DisplayError", AppResources.MeasurementUnitNameRequired);
            }

        }

        #endregion

        #region Property Changed Method

        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // Raised with the name of the changed property so bindings on that property refresh.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
