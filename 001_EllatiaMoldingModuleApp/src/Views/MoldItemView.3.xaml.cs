using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Telerik.Data.Core;
using Ellatia.MoldingModule.App.ViewModels;
using Ellatia.MoldingModule.App.Persistance.Zenlelio;
using Ellatia.MoldingModule.App.Models.Zenlelio;
using Xamarin.Forms.PlatformConfiguration.TizenSpecific;
using ZXing.Common;
using ZXing.Mobile;
using Ellatia.MoldingModule.App.DataManagment;

namespace Ellatia.MoldingModule.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MoldItemView : ContentView
    {
    }
}
