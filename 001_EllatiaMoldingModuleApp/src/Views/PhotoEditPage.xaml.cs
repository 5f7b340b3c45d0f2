using Ellatia.MoldingModule.App.ViewModels;
using System;
using System.IO;
using Telerik.XamarinForms.ImageEditor;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ellatia.MoldingModule.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhotoEditPage : ContentPage
    {
        PhotoEditViewModel _viewModel = null;
        public PhotoEditPage()
        {
            InitializeComponent();
            BindingContext = _viewModel = new PhotoEditViewModel();
        }

        async void OnSaveOriginalTapped(object sender, EventArgs e)
        {
            // Save off the original filename so we can save to it if we need to
            string filename = _viewModel.Filename;

            // The photo has no local file yet, save it to a new file and remember its path
            if (String.IsNullOrEmpty(_viewModel.Photo.localPath))
            {
                string newFile = Path.Combine(FileSystem.AppDataDirectory, _viewModel.Photo.Id.ToString() + ".jpg");
                using (var fs = File.Create(newFile))
                {
                    await imageEditor.SaveAsync(fs, ImageFormat.Jpeg, 1);
                }
                _viewModel.Photo.localPath = newFile;
            }
            // Open up an output stream for the image editor to write into
            // Save the original image to the original file
            else
            {
                using (var fs = File.Create(filename))
                {
                    await imageEditor.SaveAsync(fs, ImageFormat.Jpeg, 1);
                }
            }

            await Application.Current.MainPage.DisplayAlert("", "Image Saved", "OK");
            await _viewModel.Close();
        }

        async void OnCancelOriginalTapped(object sender, EventArgs e)
        {
            await _viewModel.Cancel();
        }
    }
}
