// Stand-in for ZXing.Net.Mobile's camera scanner: the camera is a device, so the scanner asks
// for the code with the app's own prompt and the user types what the barcode says. The result
// is ZXing.Net's own Result.
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanner
    {
        public async Task<Result> Scan()
        {
            var text = await Application.Current.MainPage.DisplayPromptAsync("Scan", "Barcode");
            if (string.IsNullOrEmpty(text))
                return null;

            return new Result(text, null, null, BarcodeFormat.CODE_128);
        }
    }
}
