// Stand-in for Plugin.Media (CrossMedia.Current): the camera returns the file the phone was given with
// its `photo PATH` command (Ixdavo.Stubs.PhoneDevice.NextPhotoPath), copied into the app's data folder;
// with none given, TakePhotoAsync returns null as when the user cancels. Each file is used once.
using System;
using System.IO;
using System.Threading.Tasks;
using Ixdavo.Stubs;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public enum CameraDevice
    {
        Rear,
        Front
    }

    public class StoreCameraMediaOptions
    {
        /// <summary>Folder under the app's data folder; "Pictures" when not given.</summary>
        public string Directory { get; set; }
        /// <summary>File name; a time-stamped .jpg when not given.</summary>
        public string Name { get; set; }
        public bool SaveToAlbum { get; set; }
        public CameraDevice DefaultCamera { get; set; }
        public int CompressionQuality { get; set; } = 100;
    }

    public class MediaFile : IDisposable
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public void Dispose()
        {
        }
    }

    public interface IMedia
    {
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        Task<bool> Initialize();
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new PhoneCamera();
    }

    public class PhoneCamera : IMedia
    {
        public bool IsCameraAvailable => true;
        public bool IsTakePhotoSupported => true;

        public Task<bool> Initialize() => Task.FromResult(true);

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            var source = PhoneDevice.NextPhotoPath;
            PhoneDevice.NextPhotoPath = null;
            if (string.IsNullOrEmpty(source) || !File.Exists(source))
            {
                PhoneDevice.Report("camera: no photo given");
                return Task.FromResult<MediaFile>(null);
            }

            var folder = Path.Combine(PhoneDevice.DataDir, string.IsNullOrEmpty(options?.Directory) ? "Pictures" : options.Directory);
            var name = string.IsNullOrEmpty(options?.Name)
                ? "IMG_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + (Path.HasExtension(source) ? Path.GetExtension(source) : ".jpg")
                : options.Name;
            Directory.CreateDirectory(folder);
            var target = Path.Combine(folder, name);
            File.Copy(source, target, true);
            PhoneDevice.Report("photo " + target);
            return Task.FromResult(new MediaFile(target));
        }
    }
}
