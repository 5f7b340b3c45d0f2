/*
 * Cycles the tabbed page through its three tabs and builds the item template for the photo list.
 * SelectNextTab picks the next child page from the current page's title. CreatePhotoItemTemplate
 * lays out remarks and an image for each photo, and wires the image's single-tap and double-tap
 * gestures to the page's handlers.
 */
using System;
using Telerik.XamarinForms.ImageEditor;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ellatia.MoldingModule.App.Views
{
    public partial class UpdateOutboundItemPage : TabbedPage
    {
        /// <summary>
        /// Title-based step: "Measurements" goes to Children[1], "Maintenance" to Children[2] and
        /// "Photos" back to Children[0]. Any other title leaves the current page unchanged. The
        /// state argument is not read.
        /// </summary>
        private void SelectNextTab(object state)
        {
            try
            {
                var currentTab = this.CurrentPage.Title;

                if (currentTab == "Measurements")
                {
                    CurrentPage = Children[1];

                }
                else if (currentTab == "Maintenance")
                {
                    CurrentPage = Children[2];

                }
                else if (currentTab == "Photos")
                {
                    CurrentPage = Children[0];
                }
                

            }
            catch (Exception)
            {

            }
        }

        private DataTemplate CreatePhotoItemTemplate()
        {
            // Each item is a 250-high stack holding the remarks label above a 200x200 image, bound
            // to the item's Remarks and Path properties.
            return new DataTemplate(() =>
            {
                var remarksLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                remarksLabel.SetBinding(Label.TextProperty, "Remarks");

                var photoImage = new Image
                {
                    Aspect = Aspect.AspectFit,
                    WidthRequest = 200,
                    HeightRequest = 200
                };
                photoImage.SetBinding(Image.SourceProperty, "Path");

                // Both recognizers sit on the same image, so a single tap and a double tap go to
                // separate handlers.
                var tapGesture = new TapGestureRecognizer();
                tapGesture.Tapped += TapGestureRecognizer_Tapped;
                photoImage.GestureRecognizers.Add(tapGesture);

                var doubleTapGesture = new TapGestureRecognizer
                {
                    NumberOfTapsRequired = 2
                };
                doubleTapGesture.Tapped += TapGestureRecognizer_Tapped_1;
                photoImage.GestureRecognizers.Add(doubleTapGesture);

                return new StackLayout
                {
                    HeightRequest = 250,
                    WidthRequest = 200,
                    Children = { remarksLabel, photoImage }
                };
            });
        }
    }
}
