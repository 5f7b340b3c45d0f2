/*
 * Backs the page where an operator records blasting data for one mold line item and attaches an
 * anchor-profile photo. Shell navigation fills the query properties, and setting InboundId loads
 * the line item and its pipe into the form. If the item has no blasting record yet, the form is
 * pre-filled from the shift's first mold. Every editable setter clears Saved, which OnCancel
 * checks before leaving, and Save writes the values back to the stored line item and marks it
 * dirty for App.DC.Sync2. A SignalR hub connection, started in OnAppearing and stopped in
 * OnDisappearing, starts a sync whenever ReceiveMessage arrives and is called after each save.
 */
using Ellatia.MoldingModule.App.Models;
using Ellatia.MoldingModule.App.Services;
using Microsoft.AspNetCore.SignalR.Client;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Ellatia.MoldingModule.App.ViewModels
{
  [QueryProperty(nameof(ShiftId), nameof(ShiftId))]
  [QueryProperty(nameof(LineItemId), nameof(LineItemId))]
  [QueryProperty(nameof(JobCardId), nameof(JobCardId))]
  [QueryProperty(nameof(ODId), nameof(ODId))]
  [QueryProperty(nameof(WTId), nameof(WTId))]
  [QueryProperty(nameof(ColorBand), nameof(ColorBand))]
  [QueryProperty(nameof(InboundId), nameof(InboundId))]
  [QueryProperty(nameof(PipeId), nameof(PipeId))]
  [QueryProperty(nameof(PipeNo), nameof(PipeNo))]
  public class UpdateBlastingViewModel : BaseViewModel
  {
    /// <summary>
    /// Hub connection built once per view model; OnAppearing starts it, OnDisappearing stops it,
    /// and the Closed handler restarts it only after an error.
    /// </summary>
    private HubConnection connection;
    private bool _isConnected;
    public bool IsConnected
    {
      get => _isConnected;
      set => SetProperty(ref _isConnected, value);
    }

    /// <summary>
    /// Cleared by every blasting and photo setter and set by LoadItemId and Save; OnCancel asks
    /// before leaving only while it is false.
    /// </summary>
    private bool saved;
    private string pipeNo;
    private string inboundId;
    private string pipeId;
    private string shiftId;
    private string lineItemId;
    private string jobCardId;
    private int numberOfHolidays;
    private string oDId;
    private string wTId;
    private string colorBand;

    private string blastMedia;
    private decimal? blastWheelMedia;
    private decimal? blastWheelHertz;
    private decimal? blastLineSpeed;
    private decimal? blastPipeWashPSI;
    private string blastMillBeforeBlasting;
    private string blastMillAfterBlasting;
    /// <summary>
    /// The before-blasting limits come from the pipe's coating thickness in LoadItemId, and Save
    /// does not copy them back to the line item.
    /// </summary>
    private decimal? minBlastMillBeforeBlasting;
    private decimal? minBlastMillAfterBlasting;
    private decimal? maxBlastMillBeforeBlasting;
    private decimal? maxBlastMillAfterBlasting;
    private decimal? blastAnchorProfile;
    private Guid? blastAnchorProfilePicture;

    /// <summary>
    /// Local file path of the last captured photo, or null after a cancelled capture.
    /// </summary>
    string PhotoPath;

    public UpdateBlastingViewModel()
    {
      saved = true;
      // The Save button is enabled only when ValidateSave passes, and the handler below re-checks
      // that after every PropertyChanged event.
      SaveCommand = new Command(OnSave, ValidateSave);
      CancelCommand = new Command(OnCancel);
      TakePhotoCommand = new Command(TakePhoto);
      EditPhotoCommand = new Command<InboundPhoto>(EditPhoto);

      PropertyChanged += (_, __) => SaveCommand.ChangeCanExecute();

      connection = new HubConnectionBuilder().WithUrl(DataConnection.host + "/hubs/sync").WithAutomaticReconnect().Build();
      // After an automatic reconnect, IsConnected is refreshed from the actual connection state.
      connection.Reconnected += async (connectionId) => { IsConnected = connection.State == HubConnectionState.Connected; };
      connection.Closed += async (error) =>
      {
        if (error == null) // stopped when the page disappears
          return;
        if (connection.State == HubConnectionState.Connected)
        {
          IsConnected = true;
        }
        // An unexpected close waits a whole number of seconds from 0 to 4, because Next's upper
        // bound of 5 is exclusive, then starts the connection again; a failure in that StartAsync
        // is not caught here.
        await Task.Delay(new Random().Next(0, 5) * 1000);
        await connection.StartAsync();
        IsConnected = connection.State == HubConnectionState.Connected;
      };
      // Every ReceiveMessage starts a full App.DC.Sync2 on a thread-pool task and returns without
      // awaiting it; the lambda's ili parameter is the message argument, not the ili property.
      connection.On<MoldTally, string>("ReceiveMessage", (ili, message) =>
      {
        Task.Run(async () =>
        {
          await App.DC.Sync2();
        }
        );
      });
    }

    /// <summary>
    /// Line item loaded by LoadItemId; Save reads its own fresh copy from the data store instead of
    /// this one.
    /// </summary>
    public MoldTally ili { get; set; }
    public string ODId { get => oDId; set => SetProperty(ref oDId, value); }
    public string WTId { get => wTId; set => SetProperty(ref wTId, value); }
    public bool Saved { get => saved; set => SetProperty(ref saved, value); }
    public string ColorBand { get => colorBand; set => SetProperty(ref colorBand, value); }
    public string PipeNo { get => pipeNo; set => SetProperty(ref pipeNo, value); }
    public int NumberOfHolidays { get => numberOfHolidays; set => SetProperty(ref numberOfHolidays, value); }

    public string InboundId
    {
      get => inboundId;
      set
      {
        SetProperty(ref inboundId, value);
        // new Guid throws if the value is null or not a GUID, and LoadItemId runs as async void,
        // so the setter returns before the data arrives.
        LoadItemId(new Guid(value));
      }
    }
    public string PipeId { get => pipeId; set => SetProperty(ref pipeId, value); }
    public string ShiftId { get => shiftId; set => SetProperty(ref shiftId, value); }
    public string LineItemId { get => lineItemId; set => SetProperty(ref lineItemId, value); }
    public string JobCardId { get => jobCardId; set => SetProperty(ref jobCardId, value); }

    /// <summary>
    /// Each blasting setter below marks the form unsaved, including when LoadItemId fills it.
    /// </summary>
    public string BlastMedia
    {
      get => blastMedia;
      set
      {
        SetProperty(ref blastMedia, value);
        Saved = false;
      }
    }
    public decimal? BlastWheelMedia { get => blastWheelMedia;
      set
      {
        SetProperty(ref blastWheelMedia, value);
        Saved = false;
      }
    }

    public decimal? BlastWheelHertz
    {
      get => blastWheelHertz;
      set
      {
        SetProperty(ref blastWheelHertz, value);
        Saved = false;
      }
    }

    public decimal? BlastLineSpeed
    {
      get => blastLineSpeed;
      set
      {
        SetProperty(ref blastLineSpeed, value);
        Saved = false;
      }
    }
    public decimal? BlastPipeWashPSI
    {
      get => blastPipeWashPSI;
      set
      {
        SetProperty(ref blastPipeWashPSI, value);
        Saved = false;
      }
    }
    public string BlastMillBeforeBlasting
    {
      get => blastMillBeforeBlasting;
      set
      {
        SetProperty(ref blastMillBeforeBlasting, value);
        Saved = false;
      }
    }
    public decimal? MinBlastMillBeforeBlasting { get => minBlastMillBeforeBlasting; set
                                                  {
                                                  SetProperty(ref minBlastMillBeforeBlasting, value);
                                                  Saved = false;
                                                  }
    }
    public decimal? MaxBlastMillBeforeBlasting { get => maxBlastMillBeforeBlasting; set
      {
        SetProperty(ref maxBlastMillBeforeBlasting, value);
        Saved = false;
      }
    }
    public string BlastMillAfterBlasting
    {
      get => blastMillAfterBlasting;
      set
      {
        SetProperty(ref blastMillAfterBlasting, value);
        Saved = false;
      }
    }
    public decimal? BlastAnchorProfile { get => blastAnchorProfile; set
                                                                    {
                                                                    SetProperty(ref blastAnchorProfile, value);
                                                                    Saved = false;
                                                                    }
    }
    public decimal? MinBlastMillAfterBlasting
    {
      get => minBlastMillAfterBlasting;
      set
      {
        SetProperty(ref minBlastMillAfterBlasting, value);
        Saved = false;
      }
    }
    public decimal? MaxBlastMillAfterBlasting
    {
      get => maxBlastMillAfterBlasting;
      set
      {
        SetProperty(ref maxBlastMillAfterBlasting, value);
        Saved = false;
      }
    }
    public Guid? BlastAnchorProfilePicture
    {
      get => blastAnchorProfilePicture;
      set
      {
        SetProperty(ref blastAnchorProfilePicture, value);
        Saved = false;
      }
    }

    private InboundPhoto inboundPhoto;
    public InboundPhoto InboundPhoto
    {
      get => inboundPhoto;
      set
      {
        SetProperty(ref inboundPhoto, value);
        Saved = false;
      }
    }

    public Command SaveCommand { get; }
    public Command CancelCommand { get; }
    public Command TakePhotoCommand { get; set; }
    public Command<InboundPhoto> EditPhotoCommand { get; set; }

    /// <summary>
    /// Starts the hub only from Disconnected, so calling OnAppearing again while connected or
    /// connecting does nothing; a start failure is swallowed and IsConnected keeps its old value.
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
      catch (Exception ex)
      {

      }
    }

    public void OnAppearing()
    {
      connect();
    }

    public async void OnDisappearing()
    {
      // StopAsync raises Closed with a null error, which the Closed handler treats as a deliberate
      // stop and does not restart.
      await connection.StopAsync();
    }
    /// <summary>
    /// Fills the form from the stored line item and its pipe; any failure along the way is shown as
    /// an alert and the remaining fields stay as they were.
    /// </summary>
    public async void LoadItemId(Guid itemid)
    {
      IsBusy = true;
      try
      {
        ili = await DataStore.GetMoldLineItemAsync(itemid.ToString());
        var pipe = await DataStore.GetPipeAsync(ili.PipeId.ToString());

        saved = true;
        BlastMedia = ili.BlastMedia;
        BlastWheelMedia = ili.BlastWheelMedia;
        BlastWheelHertz = ili.BlastWheelHertz;
        BlastLineSpeed = ili.BlastLineSpeed;
        BlastPipeWashPSI = ili.BlastPipeWashPSI;
        // Display range built from the pipe's coating thickness; for example, 8 and 12 give
        // "8-12".
        BlastMillBeforeBlasting = pipe.MinCoatingThickness.ToString() + "-" + pipe.MaxCoatingThickness.ToString();
        MinBlastMillBeforeBlasting = pipe.MinCoatingThickness;
        MaxBlastMillBeforeBlasting = pipe.MaxCoatingThickness;
        MinBlastMillAfterBlasting = ili.MinBlastMillAfterBlasting;
        MaxBlastMillAfterBlasting = ili.MaxBlastMillAfterBlasting;
        BlastAnchorProfile = ili.BlastAnchorProfile;
        BlastAnchorProfilePicture = ili.BlastAnchorProfilePicture;

        if (ili.BlastAnchorProfilePicture != null)
        {
          InboundPhoto = await DataStore.GetInboundPhotoAsync(ili.BlastAnchorProfilePicture.Value.ToString());
        }
        // Set only now because each setter above cleared it, so the loaded values do not count as
        // edits.
        Saved = true;

        // No BlastCreatedOn means Save has never stamped this item, so values are copied from the
        // shift's first mold if one exists, and Saved is left false so that cancelling asks first.
        if (!ili.BlastCreatedOn.HasValue)
        {
          var firstMold = await DataStore.GetFirstMold(ili.ShiftId.ToString());
          if (firstMold != null)
          {
            BlastMedia = firstMold.BlastMedia;
            BlastWheelMedia = firstMold.BlastWheelMedia;
            BlastWheelHertz = firstMold.BlastWheelHertz;
            BlastLineSpeed = firstMold.BlastLineSpeed;
            BlastPipeWashPSI = firstMold.BlastPipeWashPSI;
            BlastAnchorProfile = firstMold.BlastAnchorProfile;
            MinBlastMillAfterBlasting = firstMold.MinBlastMillAfterBlasting;
            MaxBlastMillAfterBlasting = firstMold.MaxBlastMillAfterBlasting;
          }
          Saved = false;
        }
      }
      catch (Exception ex)
      {
        await Shell.Current.DisplayAlert("Error", ex.Message, "OK");
      }

      IsBusy = false;
    }

    /// <summary>
    /// Capture, storage and record creation happen in LoadPhotoAsync; unsupported devices and
    /// denied permissions are ignored silently, other errors are only logged, and IsBusy is reset
    /// in every case.
    /// </summary>
    public async void TakePhoto()
    {
      IsBusy = true;
      try
      {
        var photo = await MediaPicker.CapturePhotoAsync();
        await LoadPhotoAsync(photo);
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

    public async void EditPhoto(InboundPhoto photo)
    {
      IsBusy = true;
      try
      {
        // Opens the photo editor, passing the photo id as a query parameter.
        await Shell.Current.GoToAsync($"PhotoEditPage?PhotoId={photo.Id}");
      }
      catch (Exception ex)
      {
        Console.WriteLine($"CapturePhotoAsync THREW: {ex.Message}");
      }
      IsBusy = false;
    }
    /// <summary>
    /// Writes a resized and compressed copy into app data under the picker's file name, creates an
    /// InboundPhoto linked to PipeId and InboundId, points BlastAnchorProfilePicture at it and adds
    /// it to the data store.
    /// </summary>
    async Task LoadPhotoAsync(FileResult photo)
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

        var image = CompressImage(stream);

        File.WriteAllBytes(newFile, image);
      }
      PhotoPath = newFile;
      // new Guid(PipeId) and new Guid(InboundId) throw if those query values are missing or
      // malformed, which TakePhoto catches and logs.
      InboundPhoto = new InboundPhoto
      {
        Id = Guid.NewGuid(),
        isDirty = true,
        CreatedBy = App.UserId,
        UpdatedBy = App.UserId,
        CreatedOn = DateTime.Now,
        UpdatedOn = DateTime.Now,
        localPath = newFile,
        PipeId = new Guid(PipeId),
        RecordId = new Guid(InboundId),
        Remarks = "Anchor",
        PhotoType = "Anchor"
      };

      BlastAnchorProfilePicture = InboundPhoto.Id;

      await DataStore.AddInboundPhotoAsync(InboundPhoto);
      // Writes the new picture id into the mold line item right away, without waiting for the Save
      // button.
      Save();
    }

    protected byte[] ResizeImage(Stream stream)
    {

      byte[] picture;
      using (var ms = new MemoryStream())
      {
        stream.CopyTo(ms);
        picture = ms.ToArray();
      }
      return DependencyService.Get<IImageResizerService>().ResizeImage(picture, .5f);
    }

    /// <summary>
    /// Reads the whole stream into memory, passes it to the resizer with .5f and then compresses
    /// the result with 50, both through the IImageResizerService obtained from DependencyService.
    /// </summary>
    protected byte[] CompressImage(Stream stream)
    {
      byte[] picture;
      using (var ms = new MemoryStream())
      {
        stream.CopyTo(ms);
        picture = ms.ToArray();
      }
      var service = DependencyService.Get<IImageResizerService>();
      byte[] resizedImage = service.ResizeImage(picture, .5f);
      return service.CompressImage(resizedImage, 50);
    }


    /// <summary>
    /// With Saved true it leaves at once; otherwise the dialog's "Ok" leaves and discards edits,
    /// and "Stay On Screen" keeps them. Exceptions are swallowed.
    /// </summary>
    private async void OnCancel()
    {
      // This will pop the current page off the navigation stack
      IsBusy = true;
      try
      {
        if (Saved)
        {
          await Shell.Current.GoToAsync("..");
          IsBusy = false;
          return;
        }
        else
        {
          var answer = await Shell.Current.DisplayAlert("Cancel", "Your Changes will not be saved", "Ok", "Stay On Screen");
          if (answer)
          {
            await Shell.Current.GoToAsync("..");
          }
        }

      }
      catch (Exception ex)
      {

      }

      IsBusy = false;
    }

    private async void OnSave()
    {
      IsBusy = true;
      try
      {
        // The item is stored locally and marked dirty before Sync2 runs.
        await Save();
        await App.DC.Sync2();

        if (connection.State == HubConnectionState.Connected)
        {
          // The photo upload runs on the thread pool and is not awaited before the hub is called
          // with "Send" and "hi".
          System.Threading.ThreadPool.QueueUserWorkItem(async o=>
          {
            await App.DC.PostPhotos();
          });
          
          await connection.InvokeAsync("Send", "hi");
        }

        // This check runs after saving and syncing, so a missing picture only keeps the page open;
        // the data is already stored.
        if (BlastAnchorProfilePicture == null)
        {
          await Shell.Current.DisplayAlert("Image Required", "Anchor Image is Required", "ok");
          IsBusy = false;
          return;
        }
        await Shell.Current.GoToAsync("..");
      }
      catch (Exception ex)
      {
        await Shell.Current.DisplayAlert("Error", ex.Message, "OK");
      }

      IsBusy = false;
    }
    /// <summary>
    /// Reloads the line item by InboundId, using an empty string if it is unset, copies the
    /// editable blasting values onto it, stores it with isDirty set for the next sync, and marks
    /// the form saved.
    /// </summary>
    private async Task Save()
    {
      var ili = await DataStore.GetMoldLineItemAsync(InboundId ?? "");

      ili.BlastMedia = BlastMedia;
      ili.BlastWheelMedia = BlastWheelMedia;
      ili.BlastWheelHertz = BlastWheelHertz;
      ili.BlastLineSpeed = BlastLineSpeed;
      ili.BlastPipeWashPSI = BlastPipeWashPSI;
      ili.MinBlastMillAfterBlasting = MinBlastMillAfterBlasting;
      ili.MaxBlastMillAfterBlasting = MaxBlastMillAfterBlasting;
      ili.BlastAnchorProfile = BlastAnchorProfile;
      ili.BlastAnchorProfilePicture = BlastAnchorProfilePicture;
      
      // An empty BlastCreatedBy marks the first save; the BlastCreatedOn set here later stops
      // LoadItemId from pre-filling from the first mold.
      if (string.IsNullOrEmpty(ili.BlastCreatedBy))
      {
        ili.BlastCreatedBy = App.UserId;
        ili.BlastCreatedOn = DateTime.Now;
      }
      ili.BlastUpdatedOn = DateTime.Now;
      ili.BlastUpdatedBy = App.UserId;
      ili.isDirty = true;
      await DataStore.AddMoldItemAsync(ili);

      Saved = true;
    }

    /// <summary>
    /// Save stays disabled until BlastMedia and the PipeNo from navigation are both non-blank.
    /// </summary>
    private bool ValidateSave()
    {
      return !String.IsNullOrWhiteSpace(BlastMedia)
          && !String.IsNullOrWhiteSpace(PipeNo);
    }
  }
}
