/*
 * Takes a receipt photo for an order with the device camera, shows it, records its path against
 * the order, and later uploads it along with any other receipt files for that order. FromCamera
 * checks and requests camera and storage permissions, takes the photo and passes it to
 * OnPhotoReceived. That method sets ImagePath and Photo and stores the filename through the
 * delivery details repository. UploadPhoto reads the stored filenames back from the repository,
 * removes duplicates and uploads each through UploadImage, which resizes the image and retries the
 * transfer. OrderId must be set before either path runs, because both look up the order by it.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using IxriLia.App.Base;
using IxriLia.App.Data.Models;
using IxriLia.App.Data.Transfer;
using IxriLia.App.Interfaces;
using IxriLia.App.Model.Helpers;
using IxriLia.App.Model.Repository;
using Xamarin.Forms;
using Microsoft.AppCenter.Crashes;

#endregion

namespace IxriLia.App.ViewModels
{
    public class ReceiptPhotoViewModel : BaseViewModel, IReceiptPhotoViewModel
    {
        private readonly IAppSettings _appSettings;
        private readonly IDeliveryDetailsRepository _deliveryDetailsRepository;
        private readonly IAlertController _alertController;
        private readonly IImageResizer _imageResizer;
        private readonly ITransferProvider _transferProvider;
        private ImageSource _photo;
        private string _imagePath;

        public ReceiptPhotoViewModel(ITransferProvider transferProvider, IAppSettings appSettings, IImageResizer imageResizer, IDeliveryDetailsRepository deliveryDetailsRepository,
                              IAlertController alertController)
        {
            _transferProvider = transferProvider;
            _appSettings = appSettings;
            _imageResizer = imageResizer;
            _deliveryDetailsRepository = deliveryDetailsRepository;
            _alertController = alertController;
        }

        public long OrderId { get; set; }

        public string ImagePath
        {
            get => _imagePath;
            set => SetProperty(ref _imagePath, value);
        }

        /// <summary>
        /// True as soon as any image path is set; false for null or empty.
        /// </summary>
        [DependsUpon(nameof(ImagePath))]
        public bool ShowReceiptWarning => !string.IsNullOrEmpty(ImagePath);

        /// <summary>
        /// Permissions are requested only when either one is not already granted. A status in the
        /// request results replaces the earlier one, and a missing key keeps it. Both must end up
        /// granted. Any exception along the way is shown to the user as its message text.
        /// </summary>
        public ICommand FromCamera => new Command(async () =>
                                        {
                                            try
                                            {
                                                var cameraStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
                                                var storageStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);

                                                if (cameraStatus != PermissionStatus.Granted || storageStatus != PermissionStatus.Granted)
                                                {
                                                    var results =
                                                        await CrossPermissions.Current.RequestPermissionsAsync(new[] {Permission.Camera, Permission.Storage});
                                                    if (results.ContainsKey(Permission.Camera))
                                                        cameraStatus = results[Permission.Camera];
                                                    if (results.ContainsKey(Permission.Storage))
                                                        storageStatus = results[Permission.Storage];
                                                }

                                                if (cameraStatus != PermissionStatus.Granted || storageStatus != PermissionStatus.Granted)
                                                {
                                                    await _alertController.ShowMessage("Permission Denied: Unable to take photos");
                                                    return;
                                                }

                                                // The media plugin is initialised before the
                                                // availability checks, which read its state.
                                                await CrossMedia.Current.Initialize();

                                                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                                                {
                                                    await _alertController.ShowMessage("Camera is not available");
                                                    return;
                                                }

                                                // Waits half a second before opening the camera.
                                                await Task.Delay(500);
                                                // Saves a copy to the album, uses the rear camera
                                                // and sets compression quality to 87.
                                                var mediaOptions = new StoreCameraMediaOptions
                                                                   {
                                                                       SaveToAlbum = true,
                                                                       DefaultCamera = CameraDevice.Rear,
                                                                       CompressionQuality = 87
                                                                   };
                                                var file = await CrossMedia.Current.TakePhotoAsync(mediaOptions);
                                                OnPhotoReceived(file);
                                            }
                                            catch (Exception e)
                                            {
                                                await _alertController.ShowMessage(e.Message);
                                            }
                                        });

        public ImageSource Photo
        {
            get => _photo;
            private set => SetProperty(ref _photo, value);
        }

        /// <summary>
        /// A null file means no photo came back, so a message is shown and nothing changes.
        /// ImagePath is set before SetPhotoFromImagePath, which builds the image from it, and
        /// before the repository update, which stores it.
        /// </summary>
        private void OnPhotoReceived(MediaFile file)
        {
            if (file == null)
            {
                _alertController.ShowMessage("Photo Cancelled");
                return;
            }

            ImagePath = file.Path;
            SetPhotoFromImagePath();
            _deliveryDetailsRepository.UpdateOrderReceiptFilename(OrderId, ImagePath);
        }

        /// <summary>
        /// Clears only the displayed image. ImagePath and the stored filename are kept, so
        /// SetPhotoFromImagePath can show the photo again.
        /// </summary>
        public void ClearPhoto()
        {
            Photo = null;
        }

        public void SetPhotoFromImagePath()
        {
            Photo = ImageSource.FromFile(ImagePath);
        }

        /// <summary>
        /// The first entry is the stored ReceiptFilename, or ImagePath when that is null. With
        /// UploadMultipleReceipts, each semicolon-separated name is added. For example, "a.jpg"
        /// plus "a.jpg;b.jpg;" gives a.jpg, a.jpg, b.jpg and "". Distinct reduces that to a.jpg,
        /// b.jpg and "". The length check then skips the empty entry, along with null and any name
        /// of three characters or fewer. Files are uploaded one after another.
        /// </summary>
        public async Task UploadPhoto()
        {
            var details = _deliveryDetailsRepository.Get(OrderId);
            string localFilename = details.ReceiptFilename;
            string localFilenames = details.ReceiptFilenames ?? "";
            var localFilesToUpload = new List<string>() {localFilename ?? ImagePath};
            if (details.UploadMultipleReceipts)
            {
                localFilesToUpload.AddRange(localFilenames.Split(';'));
            }

            localFilesToUpload = localFilesToUpload.Distinct().ToList();
            foreach (var file in localFilesToUpload)
            {
                if (file?.Length > 3)
                    await UploadImage(file);
            }
        }

        /// <summary>
        /// The file is read and resized once; 1024 is passed to the resizer. Upload is then tried
        /// at most three times, and an attempt that throws counts as failed, just like one that
        /// returns false. After three failures an alert is shown. Errors outside the loop, such as
        /// a missing file, go to App Center Crashes with no alert, and UploadPhoto moves on to the
        /// next file.
        /// </summary>
        private async Task UploadImage(string localFilename)
        {
            try
            {
                var bytesOfImage = File.ReadAllBytes(localFilename);
                var resized = _imageResizer.ResizeImage(bytesOfImage, 1024);
                var tries = 0;
                var success = false;
                while (tries < 3 && !success)
                {
                    try
                    {
                        success = await _transferProvider.UploadFile(resized, _appSettings.Token, OrderId, localFilename, 0);
                    }
                    catch
                    {
                    }

                    tries++;
                }

                if (!success)
                    await _alertController.ShowMessage("Unable to upload the receipt photo.");
            }
            catch (Exception exception)
            {
                Crashes.TrackError(exception);
            }
        }
    }
}
