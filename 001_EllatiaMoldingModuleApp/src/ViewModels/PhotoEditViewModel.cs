/*
 * Edits one inbound photo chosen through Shell navigation. Setting PhotoId loads the photo record
 * and exposes its path as Filename. Close flags the photo isDirty, saves it, queues PostPhotos on
 * the thread pool and goes back, while Cancel only goes back.
 */
using Ellatia.MoldingModule.App.Models;
using Ellatia.MoldingModule.App.Services;
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Ellatia.MoldingModule.App.ViewModels
{
    [QueryProperty(nameof(PhotoId), nameof(PhotoId))]
    public class PhotoEditViewModel : BaseViewModel
    {
        private string photoId;
        private string filename;

        public string PhotoId
        {
            get
            {
                return photoId;
            }
            set
            {
                SetProperty(ref photoId, value);
                // Not awaited, so Photo and Filename stay unset until the lookup completes.
                getPhoto(photoId);

            }
        }
        public InboundPhoto Photo { get; set; }

        private async void getPhoto(string photoId)
        {
            Photo = await DataStore.GetInboundPhotoAsync(photoId);
            Filename = Photo.Path;
        }

        internal async Task Close()
        {
            Photo.isDirty = true;
            await DataStore.AddInboundPhotoAsync(Photo);
            // The upload runs on the thread pool without being awaited, so navigating back does
            // not wait for it.
            ThreadPool.QueueUserWorkItem(new WaitCallback(async (o)=> { await App.DC.PostPhotos(); }));

            await Shell.Current.GoToAsync("..");
        }
        internal async Task Cancel()
        {
            
            await Shell.Current.GoToAsync("..");
        }

        public string Filename { get => filename; set => SetProperty(ref filename, value); }
    }
}
