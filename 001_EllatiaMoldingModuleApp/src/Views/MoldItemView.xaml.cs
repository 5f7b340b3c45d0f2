/*
 * Spins the frame frm half a turn around its vertical axis each time the bound view model's IsBusy
 * changes to true. When the spin ends, it resets the rotation and calls UpdateMode. The
 * property-change subscription follows the binding context.
 */
using System;
using System.ComponentModel;
using Ellatia.MoldingModule.App.ViewModels;
using Telerik.XamarinForms.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ellatia.MoldingModule.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MoldItemView : ContentView
    {
        /// <summary>
        /// Kept so the handler can be detached when the binding context changes.
        /// </summary>
        AddMoldItemViewModel vm;
        private readonly Animation flip;
        public MoldItemView()
        {
            InitializeComponent();
            flip = new Animation(v => frm.RotationY = v, 0, 180);
        }
        private void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == nameof(vm.IsBusy) && vm.IsBusy)
                {
                    // Ticks every 8 ms for 300 ms, 0 to 180 degrees. The repeat callback returns
                    // false, so it runs once.
                    flip.Commit(this, nameof(this.flip), 8, 300, Easing.Linear, (v, c) =>
                    {
                        frm.RotationY = 0;
                        vm.UpdateMode();

                    }, () => false);
                }
            }
            catch (Exception) { }
        }

        protected override void OnBindingContextChanged()
        {
            try
            {
                base.OnBindingContextChanged();
                if (vm != null)
                    vm.PropertyChanged -= Vm_PropertyChanged;
                vm = (AddMoldItemViewModel)BindingContext;
                if (vm != null)
                {
                    vm.PropertyChanged += Vm_PropertyChanged;
                }
            }
            catch (Exception) { }
        }
    }
}
