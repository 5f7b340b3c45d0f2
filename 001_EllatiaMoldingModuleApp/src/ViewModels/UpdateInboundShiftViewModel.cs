/*
 * Backs a page for reviewing and updating one shift's calibration data. Setting ShiftId from the
 * query string loads the shift, copies its jeep and IR gun calibration values into editable
 * properties, and sets JobCardLineItemId. That setter in turn loads the line item and its job card
 * for display. OnSave copies the edited values back onto the shift, stamps the update, marks it
 * dirty, stores it and runs App.DC.Sync2 before navigating back.
 */
using Ellatia.MoldingModule.App.Models;
using System;
using Xamarin.Forms;

namespace Ellatia.MoldingModule.App.ViewModels
{
  [QueryProperty(nameof(ShiftId), nameof(ShiftId))]
  public class UpdateInboundShiftViewModel : BaseViewModel
  {

    private string shiftId;
    private string action;
    private string shiftDayNight;
    private DateTime date;
    private string jobCardId;
    private string jobCardLineItemId;
    private string oDId;
    private string wTId;
    private string colorBand;
    private string plantLocaiton;
    private TimeSpan lastCalibrationTime;
    private decimal? volatageRequired;
    private decimal? sandingGrid;
    private decimal? beltSpeed;
    private string jeepSN;
    private string jobCardNo;
    private string customer;
    private string iRGunSN;

    private Shift shift;
    private DateTime? iRGunCalibrationDate;
    private string jeepCalibrationSN;
    private DateTime? jeep1stCalibrationDate;
    private DateTime? jeep2ndCalibrationDate;
    private decimal? holidayVoltageRequired;

    internal void OnAppearing()
    {
    }

    public UpdateInboundShiftViewModel()
    {
      // Action is fixed to "Inbound", and Date defaults to today at midnight.
      Action = "Inbound";
      Date = DateTime.Today;
      SaveCommand = new Command(OnSave, ValidateSave);
      CancelCommand = new Command(OnCancel);
      PropertyChanged += (_, __) => SaveCommand.ChangeCanExecute();
    }
    /// <summary>
    /// Always true, so Save is never disabled.
    /// </summary>
    private bool ValidateSave()
    {
      return true;
    }

    public string Action { get => action; set => SetProperty(ref action, value); }

    public string ShiftId { get => shiftId; set
      {
        SetProperty(ref shiftId, value);
        // loadShift runs as async void, so the setter returns before the shift arrives.
        loadShift(value);
      }
    }
    public Shift Shift { get => shift; set => SetProperty(ref shift, value); }

    /// <summary>
    /// Any failure, such as a null shift making the first Shift access throw, is shown as an alert
    /// and leaves the later fields unset.
    /// </summary>
    public async void loadShift(string shiftId)
    {
      IsBusy = true;
      try
      {
        var shift = await DataStore.GetShiftAsync(shiftId);

        Shift = shift;
        JeepFirstCalibartionDate = Shift.Jeep1stCalibrationDate;
        JeepSecondCalibartionDate = Shift.Jeep2ndCalibrationDate;
        JeepCalibarationSN = Shift.JeepCalibrationSN;
        IRGunCalibrationDate = Shift.IRGunCalibrationDate;
        IRGunSN = Shift.IRGunSN;
        HolidayVoltageRequired = Shift.HolidayVoltageRequired;
        var jobcardline = await DataStore.GetLineItemAsync(Shift.JobCardLineItemId.ToString());
        // Setting JobCardLineItemId here chains into PopulateData, so job card details load only
        // after the shift.
        JobCardLineItemId = shift.JobCardLineItemId.ToString();
      }
      catch (Exception ex)
      {
        await Shell.Current.DisplayAlert("Error", ex.Message, "OK");
      }
      IsBusy = false;
    }

    public DateTime Date { get => date; set => SetProperty(ref date, value); }
    public string ShiftDayNight { get => shiftDayNight; set => SetProperty(ref shiftDayNight, value); }

    public string JobCardId { get => jobCardId; set => SetProperty(ref jobCardId, value); }
    /// <summary>
    /// Built from three values; for example, ODId "10", WTId "0.5" and ColorBand "Red" give "10 OD
    /// x 0.5   Colorband: Red".
    /// </summary>
    public string Description { get => $"{ODId} OD x {WTId}   Colorband: {ColorBand}"; }
    public string JobCardLineItemId {
      get => jobCardLineItemId;
      set
      {
        SetProperty(ref jobCardLineItemId, value);
        PopulateData(value);
      }
    }
    public string JobCardNo { get => jobCardNo; set => SetProperty(ref jobCardNo, value); }
    public string Customer { get => customer; set => SetProperty(ref customer, value); }

    /// <summary>
    /// Loads the line item to fill OD, WT and colour, then its job card; a missing job card leaves
    /// JobCardNo and Customer null instead of failing.
    /// </summary>
    private async void PopulateData(string value)
    {
      IsBusy = true;
      try
      {
        var lineitem = await DataStore.GetLineItemAsync(value);
        ODId = lineitem.PipeODId;
        WTId = lineitem.PipeWTId;
        ColorBand = lineitem.Color;
        JobCardId = lineitem.JobCardId.ToString();
        var jobCard = await DataStore.GetJobcardAsync(JobCardId);
        JobCardNo = jobCard?.JobCardNo;
        Customer = jobCard?.Customer;
      }
      catch (Exception ex)
      {
        await Shell.Current.DisplayAlert("Error", ex.Message, "OK");
      }
      IsBusy = false;
    }
    /// <summary>
    /// Each of these three setters also raises Description's change, because Description has no
    /// backing field of its own.
    /// </summary>
    public string ODId { get => oDId; set { SetProperty(ref oDId, value); OnPropertyChanged(nameof(Description)); } }
    public string WTId { get => wTId; set { SetProperty(ref wTId, value); OnPropertyChanged(nameof(Description)); } }
    public string ColorBand { get => colorBand; set { SetProperty(ref colorBand, value); OnPropertyChanged(nameof(Description)); } }

    public string PlantLocaiton { get => plantLocaiton; set => SetProperty(ref plantLocaiton, value); }
    public Command SaveCommand { get; }
    public Command CancelCommand { get; }


    /// <summary>
    /// Leaves without saving or asking for confirmation.
    /// </summary>
    private async void OnCancel()
    {
      // This will pop the current page off the navigation stack
      IsBusy = true;
      await Shell.Current.GoToAsync("..");
      IsBusy = false;
    }

    public string IRGunSN { get => iRGunSN; set => SetProperty(ref iRGunSN, value); }
    public DateTime? IRGunCalibrationDate { get => iRGunCalibrationDate; set => SetProperty(ref iRGunCalibrationDate, value); }

    /// <summary>
    /// Returns the current time on every read, not a stored value.
    /// </summary>
    public DateTime ToDay { get => DateTime.Now; }

    public string JeepCalibarationSN { get => jeepCalibrationSN; set => SetProperty(ref jeepCalibrationSN, value); }
    public DateTime? JeepFirstCalibartionDate { get => jeep1stCalibrationDate; set => SetProperty(ref jeep1stCalibrationDate, value); }
    public DateTime? JeepSecondCalibartionDate { get => jeep2ndCalibrationDate; set => SetProperty(ref jeep2ndCalibrationDate, value); }

    public decimal? HolidayVoltageRequired { get => holidayVoltageRequired; set => SetProperty(ref holidayVoltageRequired, value); }

    /// <summary>
    /// If loadShift failed and Shift is null, the first assignment throws and the error is shown;
    /// otherwise the shift is stored and marked dirty before Sync2 runs, then the page closes.
    /// </summary>
    private async void OnSave()
    {
      IsBusy = true;
      try
      {
        Shift.Jeep1stCalibrationDate = JeepFirstCalibartionDate;
        Shift.Jeep2ndCalibrationDate = JeepSecondCalibartionDate;
        Shift.JeepCalibrationSN = JeepCalibarationSN;
        Shift.IRGunCalibrationDate = IRGunCalibrationDate;
        Shift.IRGunSN = IRGunSN;
        Shift.HolidayVoltageRequired = HolidayVoltageRequired;
        Shift.UpdatedBy = App.UserId;
        Shift.UpdatedOn = DateTime.Now;
        Shift.isDirty = true;
        await DataStore.AddShiftAsync(Shift);
        await App.DC.Sync2();
        await Shell.Current.GoToAsync("..");
      }
      catch (Exception ex)
      {
        await Shell.Current.DisplayAlert("Error", ex.Message, "OK");
      }

      IsBusy = false;
    }
  }
}
