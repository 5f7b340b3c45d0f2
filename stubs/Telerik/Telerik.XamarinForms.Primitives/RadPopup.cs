// Stand-in for Telerik's RadPopup: set on a page or view through the attached RadPopup.Popup
// property; while IsOpen is true its content is shown as a modal page over the app's MainPage.
using System.Linq;
using Xamarin.Forms;

namespace Telerik.XamarinForms.Primitives
{
    public enum PlacementMode
    {
        Center
    }

    public class RadPopup : ContentView
    {
        public static readonly BindableProperty PopupProperty =
            BindableProperty.CreateAttached("Popup", typeof(RadPopup), typeof(RadPopup), null,
                propertyChanged: OnPopupChanged);

        public static readonly BindableProperty IsOpenProperty =
            BindableProperty.Create(nameof(IsOpen), typeof(bool), typeof(RadPopup), false, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((RadPopup)b).OnIsOpenChanged((bool)n));

        BindableObject host;
        ContentPage page;

        public static RadPopup GetPopup(BindableObject bindable) => (RadPopup)bindable.GetValue(PopupProperty);

        public static void SetPopup(BindableObject bindable, RadPopup value) => bindable.SetValue(PopupProperty, value);

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        /// <summary>
        /// IsModal and Placement are stored but never read: the content always opens as a modal
        /// page, whereas Telerik's RadPopup uses them to block the UI behind it and to position the
        /// popup.
        /// </summary>
        public bool IsModal { get; set; }

        public PlacementMode Placement { get; set; }

        static void OnPopupChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (newValue is RadPopup popup)
            {
                popup.host = bindable;
                bindable.BindingContextChanged += (s, e) => popup.FollowHost();
                popup.FollowHost();
            }
        }

        void FollowHost()
        {
            if (host != null && page == null)
                SetInheritedBindingContext(this, host.BindingContext);
        }

        async void OnIsOpenChanged(bool isOpen)
        {
            var navigation = Application.Current?.MainPage?.Navigation;
            if (isOpen && page == null && navigation != null)
            {
                page = new ContentPage { BindingContext = host?.BindingContext, Content = this };
                await navigation.PushModalAsync(page);
            }
            else if (!isOpen && page != null)
            {
                var shown = page;
                page = null;
                if (navigation != null && navigation.ModalStack.Contains(shown))
                    await navigation.PopModalAsync();
                shown.Content = null;
                FollowHost();
            }
        }
    }
}
