// Stand-in for Xamarin.Essentials' MediaPicker: the camera is a device that this machine does
// not have, so a capture gives a blank placeholder picture (a small white bitmap).
using System;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class MediaPicker
    {
        const int Width = 64;
        const int Height = 48;

        /// <summary>
        /// Unlike Essentials, which opens the device's camera app, this writes a 64 by 48 white
        /// bitmap to the temp folder and returns it at once, with no camera, cancel or permission
        /// step.
        /// </summary>
        public static Task<FileResult> CapturePhotoAsync()
        {
            var path = Path.Combine(Path.GetTempPath(), $"IMG_{DateTime.Now:yyyyMMdd_HHmmssfff}.jpg");
            File.WriteAllBytes(path, BlankBitmap());
            return Task.FromResult(new FileResult(path));
        }

        // A 24-bit BMP: 14-byte file header, 40-byte info header, rows of white pixels.
        static byte[] BlankBitmap()
        {
            int rowSize = (Width * 3 + 3) / 4 * 4;
            int imageSize = rowSize * Height;
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write((byte)'B');
            writer.Write((byte)'M');
            writer.Write(54 + imageSize);
            writer.Write(0);
            writer.Write(54);
            writer.Write(40);
            writer.Write(Width);
            writer.Write(Height);
            writer.Write((short)1);
            writer.Write((short)24);
            writer.Write(0);
            writer.Write(imageSize);
            writer.Write(2835);
            writer.Write(2835);
            writer.Write(0);
            writer.Write(0);
            for (int i = 0; i < imageSize; i++)
                writer.Write((byte)0xFF);
            writer.Flush();
            return stream.ToArray();
        }
    }

    public class FileResult
    {
        public FileResult(string fullPath)
        {
            FullPath = fullPath;
            FileName = Path.GetFileName(fullPath);
        }

        public string FullPath { get; }

        public string FileName { get; }

        public Task<Stream> OpenReadAsync()
        {
            return Task.FromResult<Stream>(File.OpenRead(FullPath));
        }
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
    }

    public class PermissionException : UnauthorizedAccessException
    {
    }
}
