/*
 * Backs a pipe page whose Mode moves from "Temperature" to "Inspection" to "Status". Shell query
 * parameters fill the ids. Setting InboundId loads the mold line item, its repairs and its photos,
 * and setting ShiftId loads the job card details. Each save command reloads the line item from
 * DataStore, writes in its own fields and stores it. SyncAndReturn then syncs over the SignalR hub
 * when connected, and either advances Mode or navigates back. A "ReceiveMessage" from the hub
 * starts App.DC.Sync2. Saved turns false after edits, photos or new repairs.
 */
using Ellatia.MoldingModule.App.Models;
using Ellatia.MoldingModule.App.Services;
using Ellatia.MoldingModule.App.Views;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Microsoft.AspNetCore.SignalR.Client;
using System.Collections.ObjectModel;
using System.IO;

namespace Ellatia.MoldingModule.App.ViewModels
{
    /// <summary>
    /// Shell copies each named query parameter into the property of the same name. The InboundId
    /// and ShiftId setters start loading as soon as they are set.
    /// </summary>
    [QueryProperty(nameof(ShiftId), nameof(ShiftId))]
    [QueryProperty(nameof(LineItemId), nameof(LineItemId))]
    [QueryProperty(nameof(JobCardId), nameof(JobCardId))]
    [QueryProperty(nameof(ODId), nameof(ODId))]
    [QueryProperty(nameof(WTId), nameof(WTId))]
    [QueryProperty(nameof(ColorBand), nameof(ColorBand))]
    [QueryProperty(nameof(InboundId), nameof(InboundId))]
    [QueryProperty(nameof(PipeNo), nameof(PipeNo))]
    [QueryProperty(nameof(PipeId), nameof(PipeId))]
    [QueryProperty(nameof(Mode), nameof(Mode))]
    [QueryProperty(nameof(ReturnUrl), nameof(ReturnUrl))]
    public class UpdatePipeTempAndInboundInspectionViewModel : BaseViewModel
    {
        /// <summary>
        /// Built in the constructor and started by connect. Its state decides whether SyncAndReturn
        /// syncs at all.
        /// </summary>
        HubConnection connection;

        public ObservableCollection<StatusOfPipe> StatusOfPipeList { get; set; }
        public ObservableCollection<StatusOfRepair> StatusOfRepairList { get; set; }
        /// <summary>
        /// Filled by LoadItemId in Serial order. OnAddRepair appends to it, and OnSaveRepair stores
        /// every entry again.
        /// </summary>
        public ObservableCollection<MoldTallyRepair> Repairs { get; }
        public ObservableCollection<InboundPhoto> InspectionPhotos { get; }
        public ObservableCollection<InboundPhoto> RepairPhotos { get; }

        private bool _isConnected;
        public bool IsConnected
        {
            set => SetProperty(ref _isConnected, value);
            get => _isConnected;
        }

        /// <summary>
        /// Path of the last photo written, or null after a canceled capture. It is only read for
        /// logging.
        /// </summary>
        private String PhotoPath;

        public UpdatePipeTempAndInboundInspectionViewModel()
        {
            // Mode is still null when the constructor runs, so the page starts in "Temperature". A
            // Mode query parameter set later replaces it.
            if (string.IsNullOrEmpty(this.Mode)) this.Mode = "Temperature";
            // A fresh page counts as having nothing unsaved.
            Saved = true;
            StatusOfPipeList = new ObservableCollection<StatusOfPipe>();
            StatusOfRepairList = new ObservableCollection<StatusOfRepair>();
            Repairs = new ObservableCollection<MoldTallyRepair>();
            InspectionPhotos = new ObservableCollection<InboundPhoto>();
            RepairPhotos = new ObservableCollection<InboundPhoto>();

            SaveTempCommand = new Command(OnSaveTemp);
            SaveRepairCommand = new Command(OnSaveRepair);
            SaveStatusCommand = new Command(OnSaveStatus);
            CancelCommand = new Command(OnCancel);
            AddRepairCommand = new Command(OnAddRepair);
            TakeInspectionPhotoCommand = new Command(TakeInspectionPhoto);
            TakeRepairPhotoCommand = new Command(TakeRepairPhoto);

            connection = new HubConnectionBuilder().WithUrl($"{DataConnection.host}/hubs/sync").WithAutomaticReconnect().Build();
            // Only refreshes the flag. Automatic reconnect does the reconnecting itself.
            connection.Reconnected += async (connectionId) =>
            {
                IsConnected = connection.State == HubConnectionState.Connected;
            };
            // Waits a random whole number of seconds from 0 to 4, since Next(0, 5) excludes 5, and
            // then starts again. For example, a draw of 3 gives a 3000 ms delay.
            connection.Closed += async (error) =>
            {
                if (connection.State == HubConnectionState.Connected) IsConnected = true;
                await Task.Delay(new Random().Next(0, 5) * 1000);
                await connection.StartAsync();
                IsConnected = connection.State == HubConnectionState.Connected;
            };
            // Any message triggers a full App.DC.Sync2 on the thread pool and ignores both
            // arguments. The handler returns without waiting for the sync.
            connection.On<string, string>("ReceiveMessage", (ili, message) =>
            {
                _ = Task.Run(async () =>
                {
                    await App.DC.Sync2();
                });
            });
        }

        /// <summary>
        /// Starts the hub only from Disconnected, so appearing again does not restart a live
        /// connection. Any start failure is ignored, and IsConnected keeps its previous value.
        /// </summary>
        private async void connect()
        {
            try
            {
                if (connection.State == HubConnectionState.Disconnected)
                {
                    await connection.StartAsync();
                    IsConnected = connection.State == HubConnectionState.Connected;
                }
            }
            catch (Exception)
            {
            }
        }

        #region Properties
        private string mode;
        /// <summary>
        /// Every set, even to the same value, sends "updateUI" through MessagingCenter to whatever
        /// listens for that message.
        /// </summary>
        public string Mode
        {
            get => mode;
            set
            {
                SetProperty(ref mode, value);
                MessagingCenter.Send<Object>(this, "updateUI");
            }
        }

        private string returnUrl;
        public string ReturnUrl
        {
            get => returnUrl;
            set => SetProperty(ref returnUrl, value);
        }

        /// <summary>
        /// True after loading a record whose RepairCreatedOn is set, and after OnSaveRepair. False
        /// after repair edits, new repairs or photo captures.
        /// </summary>
        private bool saved;
        public bool Saved
        {
            get => saved;
            set => SetProperty(ref saved, value);
        }

        private string oDId;
        public string ODId
        {
            get => oDId;
            set
            {
                // Description is built from ODId, WTId and ColorBand, so each of these setters
                // also raises it.
                SetProperty(ref oDId, value);
                OnPropertyChanged("Description");
            }
        }

        private string wTId;
        public string WTId
        {
            get => wTId;
            set
            {
                SetProperty(ref wTId, value);
                OnPropertyChanged("Description");
            }
        }

        private string colorBand;
        public string ColorBand
        {
            get => colorBand;
            set
            {
                SetProperty(ref colorBand, value);
                OnPropertyChanged("Description");
            }
        }

        /// <summary>
        /// For example, ODId "12", WTId "0.5" and ColorBand "Red" give "12 OD x 0.5   Colorband:
        /// Red". A null part shows as empty.
        /// </summary>
        public string Description
        {
            get => ODId + " OD x " + WTId + "   Colorband: " + ColorBand;
        }

        private string jobcardNo;
        public string JobcardNo
        {
            get => jobcardNo;
            set => SetProperty(ref jobcardNo, value);
        }

        private string customer;
        public string Customer
        {
            get => customer;
            set => SetProperty(ref customer, value);
        }

        private string pipeNo;
        public string PipeNo
        {
            get => pipeNo;
            set => SetProperty(ref pipeNo, value);
        }

        private string pipeId;
        public string PipeId
        {
            get => pipeId;
            set => SetProperty(ref pipeId, value);
        }

        private string inboundId;
        public string InboundId
        {
            get => inboundId;
            set
            {
                // Loads only when the id actually changes, so setting the same id again does not
                // reload.
                if (SetProperty(ref inboundId, value))
                    LoadItemId(value);
            }
        }

        private string shiftId;
        public string ShiftId
        {
            get => shiftId;
            set
            {
                SetProperty(ref shiftId, value);
                // Runs on every set, including when the value is unchanged.
                loadShiftData(value);
            }
        }

        private string lineItemId;
        public string LineItemId
        {
            get => lineItemId;
            set => SetProperty(ref lineItemId, value);
        }

        private string jobCardId;
        public string JobCardId
        {
            get => jobCardId;
            set => SetProperty(ref jobCardId, value);
        }

        private decimal? heatPrecentage;
        public decimal? HeatPrecentage
        {
            get => heatPrecentage;
            set => SetProperty(ref heatPrecentage, value);
        }

        private decimal? leftEndTemp;
        public decimal? LeftEndTemp
        {
            get => leftEndTemp;
            set => SetProperty(ref leftEndTemp, value);
        }

        private decimal? middleEndTemp;
        public decimal? MiddleEndTemp
        {
            get => middleEndTemp;
            set => SetProperty(ref middleEndTemp, value);
        }

        private decimal? rightEndTemp;
        public decimal? RightEndTemp
        {
            get => rightEndTemp;
            set => SetProperty(ref rightEndTemp, value);
        }

        /// <summary>
        /// This and the following repair fields set Saved to false on every set, even when
        /// unchanged. That includes the sets done by LoadItemId.
        /// </summary>
        private int? numberOfHolidays;
        public int? NumberOfHolidays
        {
            get => numberOfHolidays;
            set
            {
                SetProperty(ref numberOfHolidays, value);
                Saved = false;
            }
        }

        private string repairMaterialType;
        public string RepairMaterialType
        {
            get => repairMaterialType;
            set
            {
                SetProperty(ref repairMaterialType, value);
                Saved = false;
            }
        }

        private bool? withInITPSOP;
        public bool? WithInITPSOP
        {
            get => withInITPSOP;
            set
            {
                SetProperty(ref withInITPSOP, value);
                Saved = false;
            }
        }

        private int? lotNo;
        public int? LotNo
        {
            get => lotNo;
            set
            {
                SetProperty(ref lotNo, value);
                Saved = false;
            }
        }

        private DateTime? expirationDate;
        public DateTime? ExpirationDate
        {
            get => expirationDate;
            set
            {
                SetProperty(ref expirationDate, value);
                Saved = false;
            }
        }

        private StatusOfRepair selectedStatusOfRepair;
        public StatusOfRepair SelectedStatusOfRepair
        {
            get => selectedStatusOfRepair;
            set
            {
                SetProperty(ref selectedStatusOfRepair, value);
                Saved = false;
            }
        }

        /// <summary>
        /// The most recently added repair. LoadPhotoAsync attaches new repair photos to its Id.
        /// </summary>
        private MoldTallyRepair moldTallyRepair;
        public MoldTallyRepair MoldTallyRepair
        {
            get => moldTallyRepair;
            set => SetProperty(ref moldTallyRepair, value);
        }

        private StatusOfPipe selectedStatusOfPipe;
        public StatusOfPipe SelectedStatusOfPipe
        {
            get => selectedStatusOfPipe;
            set => SetProperty(ref selectedStatusOfPipe, value);
        }

        private string remarks;
        public string Remarks
        {
            get => remarks;
            set => SetProperty(ref remarks, value);
        }
        #endregion

        public void OnAppearing()
        {
            // Neither call is awaited. connect is async void, and the Load task is dropped, so the
            // page keeps drawing while both run.
            connect();
            Load();
        }

        /// <summary>
        /// Adds only statuses whose Id is not already listed, so repeated calls append new entries
        /// without duplicating. Existing entries are never removed or updated.
        /// </summary>
        public async Task Load()
        {
            foreach (var item in await DataStore.GetStatusOfPipesAsync())
            {
                if (StatusOfPipeList.Count(en => en.Id == item.Id) == 0)
                    StatusOfPipeList.Add(item);
            }

            foreach (var item in await DataStore.GetStatusOfRepairsAsync())
            {
                if (StatusOfRepairList.Count(en => en.Id == item.Id) == 0)
                    StatusOfRepairList.Add(item);
            }
        }

        /// <summary>
        /// The status lists are loaded first because the selections and the repair texts below are
        /// looked up in them.
        /// </summary>
        public async void LoadItemId(string itemid)
        {
            IsBusy = true;
            try
            {
                await Load();
                var li = await DataStore.GetMoldLineItemAsync(itemid);

                HeatPrecentage = li.HeatPrecentage;
                LeftEndTemp = li.LeftEndTemp;
                MiddleEndTemp = li.MiddleEndTemp;
                RightEndTemp = li.RightEndTemp;

                NumberOfHolidays = li.NumberOfHolidays;
                RepairMaterialType = li.RepairMaterialType;
                WithInITPSOP = li.WithInITPSOP;
                LotNo = li.LotNo;
                ExpirationDate = li.ExpirationDate;
                // The record stores the status id as a string, so it is compared with
                // Id.ToString(). No match leaves the selection null.
                SelectedStatusOfRepair = StatusOfRepairList.FirstOrDefault(en => en.Id.ToString() == li.StatusOfRepairId);

                SelectedStatusOfPipe = StatusOfPipeList.FirstOrDefault(en => en.Id.ToString() == li.StatusOfPipeId);
                Remarks = li.Remarks;

                // Rebuilt from scratch. Each repair's text is resolved by its StatusOfRepairId and
                // is null if that id is not listed.
                Repairs.Clear();
                foreach (var repair in (await DataStore.GetRepairsAsync(itemid)).OrderBy(en => en.Serial))
                {
                    repair.StatusOfRepairsText = StatusOfRepairList.FirstOrDefault(en => en.Id == repair.StatusOfRepairId)?.Status;
                    Repairs.Add(repair);
                }

                await LoadPhotos();
                // Set last because the repair setters above all set Saved to false. It is true
                // only when the repair step has been saved once, since OnSaveRepair stamps
                // RepairCreatedOn.
                Saved = li.RepairCreatedOn != null;
            }
            catch (Exception ex)
            {

            }
            // Reached both on success and after any exception, which the catch ignores. Fields set
            // before a failure keep their values.
            IsBusy = false;
        }

        /// <summary>
        /// A null InboundId is passed as "". A photo whose Id is already listed is removed and
        /// appended again. For example, a list [A, B] reloaded with [A] becomes [B, A]. Photos the
        /// store does not return stay in the list.
        /// </summary>
        async Task LoadPhotos()
        {
            IEnumerable<InboundPhoto> inPhotos = await DataStore.GetInboundPhotosAsync(InboundId ?? "", "Inspection");
            IEnumerable<InboundPhoto> rPhotos = await DataStore.GetInboundPhotosAsync(InboundId ?? "", "Repair");
            foreach (var inPhoto in inPhotos.ToList().OrderBy(en => en.CreatedOn))
            {
                InboundPhoto dupItem = InspectionPhotos.FirstOrDefault(en => en.Id == inPhoto.Id);
                if (dupItem != null)
                {
                    InspectionPhotos.Remove(dupItem);
                }
                InspectionPhotos.Add(inPhoto);
            }
            foreach (var rPhoto in rPhotos.ToList().OrderBy(en => en.CreatedOn))
            {
                InboundPhoto dupItem = RepairPhotos.FirstOrDefault(en => en.Id == rPhoto.Id);
                if (dupItem != null)
                {
                    RepairPhotos.Remove(dupItem);
                }
                RepairPhotos.Add(rPhoto);
            }
        }

        /// <summary>
        /// Follows shift to line item to job card. Any failure ignores the rest and leaves the
        /// later fields unset.
        /// </summary>
        public async void loadShiftData(string shiftId)
        {
            try
            {
                var shift = await DataStore.GetShiftAsync(shiftId);
                var line = await DataStore.GetLineItemAsync(shift.JobCardLineItemId.ToString());
                // These write the fields directly, so no change notification fires for LineItemId
                // or JobCardId.
                lineItemId = line.Id.ToString();
                jobCardId = line.JobCardId.ToString();
                ODId = line.PipeODId;
                WTId = line.PipeWTId;
                ColorBand = line.Color;
                var jbc = await DataStore.GetJobcardAsync(jobCardId);
                JobcardNo = jbc.JobCardNo;
                Customer = jbc.Customer;
            }
            catch (Exception ex)
            {

            }
        }

        public Command SaveTempCommand { get; }
        public Command SaveRepairCommand { get; }
        public Command SaveStatusCommand { get; }
        public Command CancelCommand { get; }
        public Command AddRepairCommand { get; }
        public Command TakeInspectionPhotoCommand { get; set; }
        public Command TakeRepairPhotoCommand { get; set; }

        private async void OnCancel()
        {
            // This will pop the current page off the navigation stack
            await Shell.Current.GoToAsync("..");
        }

        private async void OnAddRepair()
        {
            try
            {
                // new Guid throws when PipeId or InboundId is null or malformed, and the catch
                // turns that into an alert. Serial is one past the current count: with two repairs
                // listed, the new one gets 3.
                var repair = new MoldTallyRepair
                {
                    Id = Guid.NewGuid(),
                    PipeId = new Guid(PipeId),
                    MoldTallyId = new Guid(InboundId),
                    Serial = Repairs.Count + 1,
                    RepairMaterialType = RepairMaterialType,
                    WithInITPSOP = WithInITPSOP,
                    LotNo = LotNo,
                    ExpirationDate = ExpirationDate,
                    StatusOfRepairId = SelectedStatusOfRepair?.Id,
                    StatusOfRepairsText = SelectedStatusOfRepair?.Status,
                    RepairCreatedOn = DateTime.Now,
                    RepairCreatedBy = App.UserId,
                    RepairUpdatedOn = DateTime.Now,
                    RepairUpdatedBy = App.UserId,
                    isDirty = true
                };
                // Stored before being listed, so a failed store never shows the repair.
                await DataStore.AddRepairAsync(repair);
                Repairs.Add(repair);
                // Later repair photos link to this repair.
                MoldTallyRepair = repair;
                Saved = false;
            }
            catch (Exception ex)
            {
                await Shell.Current.DisplayAlert("Error", ex.Message, "OK");
            }
        }

        private async void OnSaveTemp()
        {
            IsBusy = true;
            try
            {
                // Reloads the stored record and overwrites only the temperature fields. The other
                // steps' fields keep their stored values.
                var item = await DataStore.GetMoldLineItemAsync(InboundId ?? "");
                item.HeatPrecentage = HeatPrecentage;
                item.LeftEndTemp = LeftEndTemp;
                item.MiddleEndTemp = MiddleEndTemp;
                item.RightEndTemp = RightEndTemp;
                // Creation stamps are written only on the first temperature save. Update stamps
                // are written on every save.
                if (string.IsNullOrEmpty(item.TempCreatedBy))
                {
                    item.TempCreatedBy = App.UserId;
                    item.TempCreatedOn = DateTime.Now;
                }
                item.TempUpdatedOn = DateTime.Now;
                item.TempUpdatedBy = App.UserId;
                item.isDirty = true;
                await DataStore.AddMoldItemAsync(item);

                // After temperature comes the inspection/repair step.
                await SyncAndReturn("Inspection");
            }
            catch (Exception ex)
            {
                await Shell.Current.DisplayAlert("Error", ex.Message, "OK");
            }
            IsBusy = false;
        }

        private async void OnSaveRepair()
        {
            IsBusy = true;
            try
            {
                // Like OnSaveTemp, but writes the repair fields and the repair stamps.
                var item = await DataStore.GetMoldLineItemAsync(InboundId ?? "");
                item.NumberOfHolidays = NumberOfHolidays;
                item.RepairMaterialType = RepairMaterialType;
                item.WithInITPSOP = WithInITPSOP;
                item.LotNo = LotNo;
                item.ExpirationDate = ExpirationDate;
                item.StatusOfRepairId = SelectedStatusOfRepair?.Id.ToString();
                if (string.IsNullOrEmpty(item.RepairCreatedBy))
                {
                    item.RepairCreatedBy = App.UserId;
                    item.RepairCreatedOn = DateTime.Now;
                }
                item.RepairUpdatedOn = DateTime.Now;
                item.RepairUpdatedBy = App.UserId;
                item.isDirty = true;
                await DataStore.AddMoldItemAsync(item);

                // Each repair's id is re-resolved from its displayed status text. If no status
                // text matches, the old id is kept. Every repair is stamped and stored again, even
                // if unchanged.
                foreach (var repair in Repairs)
                {
                    var status = StatusOfRepairList.FirstOrDefault(en => en.Status == repair.StatusOfRepairsText);
                    if (status != null)
                        repair.StatusOfRepairId = status.Id;
                    repair.RepairUpdatedOn = DateTime.Now;
                    repair.RepairUpdatedBy = App.UserId;
                    repair.isDirty = true;
                    await DataStore.AddRepairAsync(repair);
                }
                Saved = true;

                // After repair comes the status step.
                await SyncAndReturn("Status");
            }
            catch (Exception ex)
            {
                await Shell.Current.DisplayAlert("Error", ex.Message, "OK");
            }
            IsBusy = false;
        }

        private async void OnSaveStatus()
        {
            IsBusy = true;
            try
            {
                // Writes the pipe status and remarks, stamping creation only the first time.
                var item = await DataStore.GetMoldLineItemAsync(InboundId ?? "");
                item.StatusOfPipeId = SelectedStatusOfPipe?.Id.ToString();
                item.Remarks = Remarks;
                if (string.IsNullOrEmpty(item.StatusCreatedBy))
                {
                    item.StatusCreatedBy = App.UserId;
                    item.StatusCreatedOn = DateTime.Now;
                }
                item.StatusUpdatedOn = DateTime.Now;
                item.StatusUpdatedBy = App.UserId;
                item.isDirty = true;
                await DataStore.AddMoldItemAsync(item);

                // null means there is no next step, so this always navigates back.
                await SyncAndReturn(null);
            }
            catch (Exception ex)
            {
                await Shell.Current.DisplayAlert("Error", ex.Message, "OK");
            }
            IsBusy = false;
        }

        // "Next" moves on to the next tab; the last tab and "Pop" go back.
        private async Task SyncAndReturn(string nextMode)
        {
            // Offline, the record has still been written through DataStore, but photos are not
            // posted, no sync runs and the hub is not called.
            if (connection.State == HubConnectionState.Connected)
            {
                await App.DC.PostPhotos();
                await App.DC.Sync2();
                await connection.InvokeAsync("Send", "hi");
            }
            // For example, ReturnUrl "Next" with nextMode "Status" sets Mode to "Status" and stays
            // on the page. Any other ReturnUrl pops the page.
            if (ReturnUrl == "Next" && nextMode != null)
            {
                Mode = nextMode;
            }
            else
            {
                await Shell.Current.GoToAsync("..");
            }
        }

        #region Camera
        public async void TakeInspectionPhoto()
        {
            Saved = false;
            // TakePhoto is async void, so this returns before the capture ends. Saved is already
            // false even if the user cancels.
            TakePhoto(false);
        }

        public async void TakeRepairPhoto()
        {
            Saved = false;
            TakePhoto(true);
        }

        /// <summary>
        /// Unsupported-camera and permission errors are ignored without a message. Other errors are
        /// only written to the console. IsBusy clears in every case.
        /// </summary>
        public async void TakePhoto(Boolean isRepair)
        {
            IsBusy = true;
            try
            {
                FileResult photo = await MediaPicker.CapturePhotoAsync();
                await LoadPhotoAsync(photo, isRepair);
                Console.WriteLine($"CapturePhotoAsync COMPLETED: {PhotoPath}");
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                // Feature is not supported on the device
            }
            catch (PermissionException pEx)
            {
                // Permissions not granted
            }
            catch (Exception ex)
            {
                Console.WriteLine($"CapturePhotoAsync THREW: {ex.Message}");
            }
            IsBusy = false;
        }

        async Task LoadPhotoAsync(FileResult photo, Boolean isRepair)
        {
            // canceled
            if (photo == null)
            {
                PhotoPath = null;
                return;
            }
            // save the file into local storage
            var newFile = Path.Combine(FileSystem.AppDataDirectory, photo.FileName);
            using (var stream = await photo.OpenReadAsync())
            {
                // Only the resized and recompressed bytes are written, never the original capture.
                byte[] data = CompressImage(stream);
                File.WriteAllBytes(newFile, data);
            }
            this.PhotoPath = newFile;
            // Guid.Parse throws on a null or malformed PipeId or InboundId. The file is already
            // written by then, and TakePhoto logs the exception. RepairId is null when no repair
            // has been added since the page opened.
            InboundPhoto photoToCreate = new InboundPhoto()
            {
                Id = Guid.NewGuid(),
                isDirty = true,
                CreatedBy = App.UserId,
                UpdatedBy = App.UserId,
                CreatedOn = DateTime.Now,
                UpdatedOn = DateTime.Now,
                localPath = newFile,
                PipeId = Guid.Parse(PipeId),
                RecordId = Guid.Parse(InboundId),
                RepairId = isRepair ? MoldTallyRepair?.Id : null,
                Remarks = isRepair ? "Repair" : "Inspection",
                PhotoType = isRepair ? "Repair" : "Inspection"
            };
            // The photo is listed before it is stored, so it shows at once.
            if (isRepair)
            {
                RepairPhotos.Add(photoToCreate);
            }
            else
            {
                InspectionPhotos.Add(photoToCreate);
            }
            await DataStore.AddInboundPhotoAsync(photoToCreate);
        }

        /// <summary>
        /// Buffers the whole stream in memory. It then passes scale 0.5 and quality 50 to the
        /// platform's IImageResizerService, in that order.
        /// </summary>
        protected byte[] CompressImage(Stream stream)
        {
            byte[] pixels;
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                pixels = ms.ToArray();
            }
            IImageResizerService resizerService = DependencyService.Get<IImageResizerService>();
            byte[] data = resizerService.ResizeImage(pixels, 0.5f);
            return resizerService.CompressImage(data, 50);
        }
        #endregion

        public async void EditPhoto(InboundPhoto photo)
        {
            try
            {
                // The photo's Id goes to PhotoEditPage as the PhotoId query parameter.
                await Shell.Current.GoToAsync($"{nameof(PhotoEditPage)}?PhotoId={photo.Id}");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"CapturePhotoAsync THREW: {ex.Message}");
            }
        }

        public async Task EditPhotoDescription(InboundPhoto bindingContext)
        {
            // Each comma-separated entry becomes a choice, so a value "A,B" offers two buttons.
            String cats = await DataStore.GetStringSV("PhotoList");
            var action = await Shell.Current.DisplayActionSheet("Photo Type?", "Cancel", null, cats.Split(','));
            if (action != "Cancel")
            {
                // The bound copy is updated for immediate display. A fresh copy is fetched so that
                // only Remarks changes in the store, and LoadPhotos then replaces the list entry
                // by Id.
                bindingContext.Remarks = action;
                InboundPhoto item = await DataStore.GetInboundPhotoAsync(bindingContext.Id.ToString());
                item.Remarks = action;
                await DataStore.AddInboundPhotoAsync(item);
                await LoadPhotos();
            }
        }
    }
}
