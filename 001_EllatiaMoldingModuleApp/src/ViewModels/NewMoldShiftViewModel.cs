/*
 * Backs a form for recording a new molding shift against a job card line item. Shell navigation
 * supplies the line item id through a query property, and its setter loads the line item and then
 * its parent job card asynchronously, filling the pipe and job card fields. The user edits the
 * remaining fields and adjusts the mold count with the increase and decrease commands. Saving
 * builds a Shift from every field, stores it through DataStore and navigates back, while any
 * property change makes the save command re-evaluate whether it can run.
 */
using Ellatia.MoldingModule.App.Models;
using System;
using Xamarin.Forms;

namespace Ellatia.MoldingModule.App.ViewModels
{
    /// <summary>
    /// Maps the navigation query parameter named JobCardLineItemId onto the property of the same
    /// name when this view model's page is navigated to.
    /// </summary>
    [QueryProperty(nameof(JobCardLineItemId), nameof(JobCardLineItemId))]
    public class NewMoldShiftViewModel : BaseViewModel
    {
        public NewMoldShiftViewModel()
        {
            // Defaults for a fresh shift are two molds, centralizer on, action "Molding" and
            // today's date, before any data is loaded.
            NumberOfMolds = 2;
            Centralizer = true;
            Action = "Molding";
            Date = DateTime.Today;
            SaveCommand = new Command(OnSave, ValidateSave);
            IncreaseMoldCountCommand = new Command(increaseMoldCount);
            DecreaseMoldCountCommand = new Command(decreaseMoldCount);
            CancelCommand = new Command(OnCancel);
            // Every PropertyChanged raised here, including those from PopulateData, makes
            // SaveCommand call ValidateSave again so bound controls refresh their enabled state.
            this.PropertyChanged +=
                (_, __) => {
                    SaveCommand.ChangeCanExecute();
                };
        }

        bool ValidateSave()
        {
            return true;
        }

        string action;
        public string Action
        {
            get => action;
            set => SetProperty(ref action, value);
        }

        DateTime date;
        public DateTime Date
        {
            get => date;
            set => SetProperty(ref date, value);
        }

        string shiftDayNight;
        public string ShiftDayNight
        {
            get => shiftDayNight;
            set => SetProperty(ref shiftDayNight, value);
        }

        string jobCardId;
        public string JobCardId
        {
            get => jobCardId;
            set => SetProperty(ref jobCardId, value);
        }

        /// <summary>
        /// Computed on each read and never stored, so the ODId, WTId and ColorBand setters raise a
        /// change for it explicitly; for example "4", "0.25" and "Red" give "4 OD x 0.25
        /// Colorband: Red".
        /// </summary>
        public string Description
        {
            get
            {
                return $"{ ODId} OD x {WTId}   Colorband: { ColorBand}";
            }
        }

        string jobCardLineItemId;

        public string JobCardLineItemId
        {
            get
            {
                return jobCardLineItemId;
            }
            set
            {
                SetProperty(ref jobCardLineItemId, value);
                // PopulateData runs on every set, whether or not SetProperty found the value
                // changed.
                PopulateData(value);
            }
        }

        string jobCardNo;

        public string JobCardNo
        {
            get { return jobCardNo; }
            set { SetProperty(ref jobCardNo, value); }
        }

        string customer;

        public string Customer
        {
            get { return customer; }
            set { SetProperty(ref customer, value); }
        }



        /// <summary>
        /// Runs fire-and-forget from the property setter, so fields fill in after navigation
        /// completes; the line item must load first because its JobCardId is the key for the parent
        /// job card lookup.
        /// </summary>
        private async void PopulateData(string value)
        {
            JobcardLineItem jobCardLineItem = await DataStore.GetLineItemAsync(value);
            ODId = jobCardLineItem.PipeODId;
            WTId = jobCardLineItem.PipeWTId;
            ColorBand = jobCardLineItem.Color;
            // Stored as text and turned back into a Guid only when saving.
            JobCardId = jobCardLineItem.JobCardId.ToString();
            //get parent data
            Jobcard jc = await DataStore.GetJobcardAsync(JobCardId);
            JobCardNo = jc.JobCardNo;
            Customer = jc.Customer;
        }

        string oDId;
        public string ODId
        {
            get => oDId;
            set
            {
                SetProperty(ref oDId, value);
                OnPropertyChanged(nameof(Description));
            }
        }

        string wTId;
        public string WTId
        {
            get => wTId;
            set
            {
                SetProperty(ref wTId, value);
                OnPropertyChanged(nameof(Description));
            }
        }

        string colorBand;
        public string ColorBand
        {
            get => colorBand;
            set
            {
                SetProperty(ref colorBand, value);
                OnPropertyChanged(nameof(Description));

            }
        }

        string plantLocaiton;
        public string PlantLocaiton
        {
            get => plantLocaiton;
            set => SetProperty(ref plantLocaiton, value);
        }

        bool centralizer;
        public bool Centralizer
        {
            get => centralizer;
            set => SetProperty(ref centralizer, value);
        }

        string injectionHeadOperator;
        public string InjectionHeadOperator
        {
            get => injectionHeadOperator;
            set => SetProperty(ref injectionHeadOperator, value);
        }

        string spec;
        public string Spec
        {
            get => spec;
            set => SetProperty(ref spec, value);
        }

        int numberOfMolds;
        public int NumberOfMolds
        {
            get => numberOfMolds;
            set => SetProperty(ref numberOfMolds, value);
        }

        string mixingMethodRatio;
        public string MixingMethodRatio
        {
            get => mixingMethodRatio;
            set => SetProperty(ref mixingMethodRatio, value);
        }

        public Command SaveCommand { get; }
        public Command CancelCommand { get; }

        public Command IncreaseMoldCountCommand { get; }
        public Command DecreaseMoldCountCommand { get; }

        /// <summary>
        /// The ".." route pops this page without storing anything.
        /// </summary>
        async void OnCancel()
        {
            // This will pop the current page off the navigation stack
            await Shell.Current.GoToAsync("..");
        }

        /// <summary>
        /// JobCardId and JobCardLineItemId are parsed with new Guid(string), so both must already
        /// hold Guid text, which for JobCardId means PopulateData has finished loading the line
        /// item.
        /// </summary>
        async void OnSave()
        {
            IsBusy = true;
            var shift = new Shift()
            {
                Id = Guid.NewGuid(),
                Action = Action,
                ShiftDayNight = ShiftDayNight,
                Date = Date,
                JobCardId = new Guid(JobCardId),
                JobCardNo = JobCardNo,
                JobCardLineItemId = new Guid(JobCardLineItemId),
                ODId = ODId,
                WTId = WTId,
                ColorBand = ColorBand,
                PlantLocaiton = PlantLocaiton,
                Centralizer = Centralizer,
                InjectionHeadOperator = InjectionHeadOperator,
                Spec = Spec,
                MixingMethodRatio = MixingMethodRatio,
                NumberOfMolds = NumberOfMolds,
                CreatedBy = App.UserId,
                CreatedOn = DateTimeOffset.Now,
                UpdatedBy = App.UserId,
                UpdatedOn = DateTimeOffset.Now,
                isDirty = true
            };

            // IsBusy stays true until the store call completes, and the page is popped only after
            // the shift is added.
            await DataStore.AddShiftAsync(shift);
            IsBusy = false;
            // This will pop the current page off the navigation stack
            await Shell.Current.GoToAsync("..");
        }

        /// <summary>
        /// Each press changes the count by one through the property setter so bound views update;
        /// these methods apply no lower or upper limit to the count.
        /// </summary>
        void increaseMoldCount()
        {
            this.NumberOfMolds++;
        }
        void decreaseMoldCount()
        {
            this.NumberOfMolds--;
        }
    }
}
