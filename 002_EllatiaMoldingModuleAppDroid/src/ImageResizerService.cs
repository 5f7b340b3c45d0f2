/*
 * Android version of IImageResizerService, registered with Xamarin.Forms' DependencyService
 * through the assembly attribute. It re-encodes images with SkiaSharp. ResizeImage scales both
 * sides and saves a JPEG at quality 100, and CompressImage keeps the size and saves a JPEG at the
 * quality given.
 */
using System;
using Ellatia.MoldingModule.App.Droid;
using Ellatia.MoldingModule.App.Services;
using SkiaSharp;
using Xamarin.Forms;

[assembly: Dependency(typeof(ImageResizerService))]
namespace Ellatia.MoldingModule.App.Droid
{
    public class ImageResizerService : IImageResizerService
    {
        public byte[] ResizeImage(byte[] imageData, float scale)
        {
            using (var original = SKBitmap.Decode(imageData))
            {
                // The cast truncates. For example, 4000×3000 at a scale of 0.25 gives 1000×750,
                // and a scale small enough to give 0 is raised to 1 pixel.
                var width = Math.Max(1, (int)(original.Width * scale));
                var height = Math.Max(1, (int)(original.Height * scale));
                using (var resized = original.Resize(new SKImageInfo(width, height), new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear)))
                using (var image = SKImage.FromBitmap(resized))
                using (var data = image.Encode(SKEncodedImageFormat.Jpeg, 100))
                {
                    return data.ToArray();
                }
            }
        }

        public byte[] CompressImage(byte[] imageData, int quality)
        {
            using (var original = SKBitmap.Decode(imageData))
            using (var image = SKImage.FromBitmap(original))
            using (var data = image.Encode(SKEncodedImageFormat.Jpeg, quality))
            {
                return data.ToArray();
            }
        }
    }
}
