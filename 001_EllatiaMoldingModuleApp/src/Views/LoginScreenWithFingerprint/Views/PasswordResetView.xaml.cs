/*
 * Code-behind for a reusable content view whose layout comes entirely from its paired XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ellatia.MoldingModule.App.Views.LoginScreenWithFingerprint.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PasswordResetView : ContentView
    {
        public PasswordResetView()
        {
            // Builds the XAML-declared controls; without this call the view renders empty.
            InitializeComponent();
        }
    }
}
