/*
 * Contract for resizing image bytes by scale and recompressing them.
 */
namespace Ellatia.MoldingModule.App.Services
{
    public interface IImageResizerService
    {
        byte[] ResizeImage(byte[] imageData, float scale);
        byte[] CompressImage(byte[] imageData, int quality);
    }
}
