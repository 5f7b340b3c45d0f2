/*
 * Sets up the app's Shell. The constructor registers string routes for the detail and editing
 * pages so they can be pushed by name, and the handlers cover logging out, exiting and opening the
 * server address in a browser. OnNavigating intercepts navigations whose target location is empty
 * and cancels them. Depending on the current page, it then offers to exit, offers to log out or
 * opens the flyout. Finally it refreshes the shift menu item's visibility from App.CurrentShift.
 */
using Ellatia.MoldingModule.App.Services;
using Ellatia.MoldingModule.App.Views;
using System;
using Ellatia.MoldingModule.App.Services;
using Ellatia.MoldingModule.App.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ellatia.MoldingModule.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppShell : Shell
    {
        public AppShell()
        {
            // Must run before anything touches XAML-named elements such as mnuShiftDetailPage.
            InitializeComponent();

            // Route names must be unique, because Routing.RegisterRoute throws when the same name
            // is registered twice.
            Routing.RegisterRoute("MaterialsReceiptPage", typeof(MaterialsReceiptPage));

            
            Routing.RegisterRoute("JobcardsPage", typeof(JobcardsPage));
            Routing.RegisterRoute("JobcardDetailPage", typeof(JobcardDetailPage));

            Routing.RegisterRoute("InboundListPage", typeof(InboundListPage));
            Routing.RegisterRoute("NewInboundShiftPage", typeof(NewInboundShiftPage));
            Routing.RegisterRoute("InboundDetailPage", typeof(InboundDetailPage));
            Routing.RegisterRoute("OutboundDetailPage", typeof(OutboundDetailPage));
            
            Routing.RegisterRoute("UpdateBlastInboundItemPage", typeof(UpdateBlastInboundItemPage));
            Routing.RegisterRoute("PipeTempAndInboundInspectionPage", typeof(PipeTempAndInboundInspectionPage));
            Routing.RegisterRoute("UpdateOutboundItemPage", typeof(UpdateOutboundItemPage));
            Routing.RegisterRoute("UpdateInspectionHeaderPage", typeof(UpdateInspectionHeaderPage));

            Routing.RegisterRoute("MoldingListPage", typeof(MoldingListPage));
            Routing.RegisterRoute("NewMoldShiftPage", typeof(NewMoldShiftPage));
            Routing.RegisterRoute("MoldingDetailPage", typeof(MoldingDetailPage));
            Routing.RegisterRoute("SelectPipeToMoldPage", typeof(SelectPipeToMoldPage));
            Routing.RegisterRoute("AddMoldItemPage", typeof(AddMoldItemPage));
            Routing.RegisterRoute("MoldItemView", typeof(MoldItemView));
            Routing.RegisterRoute("AddProductionSummaryPage", typeof(AddProductionSummaryPage));
            Routing.RegisterRoute("DownTimeEventsPage", typeof(DownTimeEventsPage));
            Routing.RegisterRoute("SelectPipeToOutboundPage", typeof(SelectPipeToOutboundPage));
            Routing.RegisterRoute("AddNewDownTimePage", typeof(AddNewDownTimePage));
            Routing.RegisterRoute("PhotoEditPage", typeof(PhotoEditPage));
            Routing.RegisterRoute("ReportDetailPage", typeof(ReportDetailPage));
            Routing.RegisterRoute("AddRPTProccessingPage", typeof(AddRPTProccessingPage));
            Routing.RegisterRoute("ReviewAndSignQCReport", typeof(ReviewAndSignQCReport));
            Routing.RegisterRoute("NewMaterialReceiptPage", typeof(NewMaterialReceiptPage));
            Routing.RegisterRoute("EditMaterialReceiptPage", typeof(EditMaterialReceiptPage));
            Routing.RegisterRoute("MaterialsUsagePage", typeof(MaterialsUsagePage));
            Routing.RegisterRoute("NewMaterialUsagePage", typeof(NewMaterialUsagePage));
            Routing.RegisterRoute("UpdateMoldingPage", typeof(UpdateMoldingPage));
            Routing.RegisterRoute("AllShiftDataPage", typeof(AllShiftDataPage));
            
        }

        

        private async void OnMenuItemClicked(object sender, EventArgs e)
        {
            // Handle the menu item tap here
            Unfocus();
            // The "//" prefix makes this an absolute route, so the navigation stack is replaced by
            // the login page rather than having it pushed on top.
            if (await Shell.Current.DisplayAlert("Log out", "Are you Sure you want to log out", "Yes", "No"))
                await Shell.Current.GoToAsync($"//{nameof(LoginPage)}");
        }


        

        protected override async void OnNavigating(ShellNavigatingEventArgs args)
        {
            // Only navigations with an empty target are intercepted. All others go straight on to
            // the visibility update and the base handler.
            if (String.IsNullOrEmpty(args.Target.Location.ToString()))
            {
                if (args.Current.Location.ToString() == "//LoginPage")
                {
                    // Cancel has to be called before the first await. The navigating event returns
                    // to its caller at that await, and the navigation would otherwise proceed.
                    args.Cancel();
                    if (await Shell.Current.DisplayAlert("Log out", "Are you Sure you want to exit", "Yes", "No"))
                    {
                        // Ends the process with exit code 0 once the user confirms.
                        System.Environment.Exit(0);
                    }
                        
                }
                else
                {
                    args.Cancel();
                    // Pages are matched by their exact absolute location string, so a location
                    // with a page pushed on top, such as "//ShiftDetailPage/X", matches neither
                    // check and the navigation is simply cancelled.
                    if (args.Current.Location.ToString() == "//ActiveShiftsPage")
                    {
                        if (await Shell.Current.DisplayAlert("Log out", "Are you Sure you want to log out", "Yes", "No"))
                            await Shell.Current.GoToAsync($"//{nameof(LoginPage)}");
                    }
                    if (args.Current.Location.ToString() == "//ShiftDetailPage")
                    {
                        Shell.Current.FlyoutIsPresented = true;
                    }
                }
                
            }
            // In the intercepted branches this line runs only after any dialog has been dismissed,
            // because the method resumes here after its awaits.
            mnuShiftDetailPage.IsVisible = App.CurrentShift != null;
            base.OnNavigating(args);
        }

        private async void MenuItem_Clicked(object sender, EventArgs e)
        {
            // The Uri constructor throws if DataConnection.host is null or not an absolute URI,
            // and the exception surfaces from this async void handler.
            Uri eUri = new Uri( DataConnection.host );
            await Browser.OpenAsync(eUri);
        }
    }
}
