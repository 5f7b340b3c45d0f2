/*
 * Code-behind for a XAML page, compiled at build time, with no logic beyond loading its layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ellatia.MoldingModule.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductionSummaries : ContentPage
    {
        public ProductionSummaries()
        {
            // Named XAML elements stay null until this call builds them.
            InitializeComponent();
        }
    }
}
