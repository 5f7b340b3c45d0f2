/*
 * Builds a resource dictionary whose entries come from its paired XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ellatia.MoldingModule.App.Views.LoginScreenWithFingerprint.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Styles : ResourceDictionary
    {
        public Styles()
        {
            // Without this call the dictionary is never filled from its XAML and stays empty.
            InitializeComponent();
        }
    }
}
