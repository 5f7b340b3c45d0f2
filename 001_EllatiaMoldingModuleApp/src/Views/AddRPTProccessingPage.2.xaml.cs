using System;
using System.Runtime.InteropServices.ComTypes;
using Ellatia.MoldingModule.App.ViewModels;
using Ellatia.MoldingModule.App.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ellatia.MoldingModule.App.Views
{
    public partial class AddRPTProccessingPage : Xamarin.Forms.TabbedPage
    {
    }
}
