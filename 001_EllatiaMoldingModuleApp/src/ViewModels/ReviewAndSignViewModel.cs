/*
 * Backs the review-and-sign screen for a report. Shell navigation supplies RPTId and RPTType, the
 * page binds PDFURI to show the report, and the technician's name and signature bytes are bound
 * into TypeName and Signature. Saving asks for confirmation, writes the name, signature and update
 * stamp onto the locally stored QC report, syncs, and then asks the data connection to end QC for
 * that report. On success it navigates to the active shifts page.
 */
using System;
using System.Threading.Tasks;
using Ellatia.MoldingModule.App.Models;
using Microsoft.AspNetCore.SignalR.Client;
using Ellatia.MoldingModule.App.Services;
using Xamarin.Forms;
using System.Collections.ObjectModel;

namespace Ellatia.MoldingModule.App.ViewModels
{
    [QueryProperty(nameof(RPTId), nameof(RPTId))]
    [QueryProperty(nameof(RPTType), nameof(RPTType))]
    public class ReviewAndSignViewModel : BaseViewModel
    {
        private string rPTId;
        private string rPTType;
        private string typeName;
        private byte[] signature;
        private HubConnection connection;
        private bool _isConnected;
        bool isNew;
        public Guid? ProductionSummaryId { get; set; }

        public ObservableCollection<AddProductionLaborTypeViewModel> ProductionLabors { get; set; }
        public bool IsConnected
        {

            get => _isConnected;
            set
            {

                SetProperty(ref _isConnected, value);
            }
        }
        public Command SaveCommand { get; }

        public ReviewAndSignViewModel()
        {

            // ValidateSave returns true, so SaveCommand is always executable and OnSave's
            // confirmation prompt is the only gate before signing.
            SaveCommand = new Command(OnSave, ValidateSave);
        }
        private async void connect()
        {

            connection.On<MoldTally, string>("ReceiveMessage", (ili, message) =>
            {
                Task.Run(async () =>
                {
                    await App.DC.Sync2();

                });
            });

            try
            {
                if (connection.State == HubConnectionState.Disconnected)
                {
                    await connection.StartAsync();
                    IsConnected = (connection.State == HubConnectionState.Connected);
                }

            }
            catch (Exception ex)
            {
            }
        }

        public string TypeName { get => typeName; set => SetProperty(ref typeName, value); }


        /// <summary>
        /// Setting the id re-raises PDFURI, because that URL is built from RPTId.
        /// </summary>
        public string RPTId { get => rPTId; set 
            {
                SetProperty(ref rPTId, value);
                OnPropertyChanged("PDFURI");
            }
        }


        public string RPTType { get => rPTType; set {
                SetProperty(ref rPTType, value); 
                OnPropertyChanged("PDFURI"); 
                
            } 
        }



        public byte[] Signature { get => signature; set => SetProperty(ref signature, value); }
        /// <summary>
        /// Computed on each read: a base value B and RPTId "42" give "B/42". Before RPTId arrives,
        /// the null id concatenates as empty, so the URL ends in a bare slash.
        /// </summary>
        public string PDFURI { get => DataConnection.GetRPTCardUrl + "/" + RPTId; }

        public async Task<string> GetReport()
        {

            // The stored setting is one comma-separated string and each piece becomes an action
            // sheet button, so "A,B" shows two choices. The method returns the chosen button text,
            // or "Cancel".
            string rpts = await DataStore.GetStringSV("PlantManagerReviewList");
            return await Shell.Current.DisplayActionSheet("Report To View", "Cancel", null, rpts.Split(','));
        }
        public DateTime ToDay
        {
            // Read anew on every get, so a binding sees the local time at the moment it reads, not
            // when the view model was built.
            get
            {
                return DateTime.Now;
            }
        }

        public async void OnSave()
        {
            var yes = await Shell.Current.DisplayAlert("Sure?", "Are you sure you want to sign and mark as complete", "Yes", "No");
            if (yes)
            {
                // The report is reloaded from the data store rather than held by this view model,
                // so the signature is applied to its current stored copy.
                RPTProcessingQC report = await DataStore.GetRPTProcessingQC(RPTId);
                report.TechName = TypeName;
                report.TechSignature = Signature;
                report.UpdatedOn = DateTime.Now;
                report.UpdatedBy = App.UserId;

                report.isDirty = true;

                // The local write and Sync2 come before EndQC, so the signed report stays saved
                // locally even when EndQC reports failure and the user is asked to try again.
                await App.Database.getDatabase().InsertOrReplaceAsync(report);
                await App.DC.Sync2();

                if (!await App.DC.EndQC(report.Id))
                {
                    await Shell.Current.DisplayAlert("Error", "The report could not be marked complete. Please try again.", "OK");
                    return;
                }
                await Shell.Current.DisplayAlert("Done", "your report is complete click the back to reture to previous screen", "Yes");



                // An absolute route, so Shell replaces the navigation stack with the active shifts
                // page instead of popping back to the report.
                await Shell.Current.GoToAsync("//ActiveShiftsPage");
            }
        }
        /// <summary>
        /// Runs SyncAll on the data connection; no property of this view model changes.
        /// </summary>
        public async void EndShift()
        {
            ProductionSummary ps = new ProductionSummary();

            await App.DC.SyncAll();

        }
        private bool ValidateSave()
        {
            return true;
        }

    }
}
