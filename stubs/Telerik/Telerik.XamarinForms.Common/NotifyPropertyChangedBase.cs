// Stand-in for Telerik's NotifyPropertyChangedBase: a plain INotifyPropertyChanged base class
// (AddNewDownTimeViewModel's SourceItem derives from it).
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Telerik.XamarinForms.Common
{
    public abstract class NotifyPropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
