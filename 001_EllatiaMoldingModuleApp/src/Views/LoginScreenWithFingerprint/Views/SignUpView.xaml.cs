/*
 * Code-behind for a content view whose layout is defined in XAML and compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ellatia.MoldingModule.App.Views.LoginScreenWithFingerprint.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignUpView : ContentView
    {
        public SignUpView()
        {
            // Builds the XAML-declared elements; named elements stay unset until this runs.
            InitializeComponent();
        }
    }
}
