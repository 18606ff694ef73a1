/*
 * Shows the user's profile photo and lets the user replace it with a camera shot or a library
 * pick, or remove it, chosen from an action sheet. The image is always loaded from the local file
 * path held by App.localDataManager, and the control reloads it after every change. A fresh copy
 * is downloaded first only after an upload. A set or delete runs between OnStartUpdating and
 * OnEndUpdating, and the end event is raised in a finally block, so it fires even when the work
 * throws. With SaveLocalOnly set, a chosen photo is written straight to the local file and is not
 * uploaded.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using obroza;
using obroza.Classes;
using obroza.Resources.Localization;

using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;

namespace obroza.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfilePhotoControl : ContentView
    {
        public ProfilePhotoControl ()
        {
            InitializeComponent();

            // The task is not awaited, but with false the method reaches no await, so the image
            // source is set before the constructor returns.
            RefreshProfileImage(false);
        }

        /// <summary>
        /// Both events are raised only once a non-null photo is being set or a delete starts. They
        /// are not raised on cancel, a permission refusal or a missing camera.
        /// </summary>
        public event EventHandler OnStartUpdating;
        public event EventHandler OnEndUpdating;

        /// <summary>
        /// Only affects setting a photo: the file is copied locally instead of uploaded. Deleting
        /// still calls the remote delete.
        /// </summary>
        public bool SaveLocalOnly
        {
            get;
            set;
        }

        /// <summary>
        /// Passing true downloads the photo into the local file before the image is pointed at it.
        /// Passing false just reloads whatever file is already there.
        /// </summary>
        async Task RefreshProfileImage(bool downloadAgain)
        {
            if (downloadAgain)
            {
                await App.localDataManager.DownloadProfilePhoto();
            }

            profileImage.Source = ImageSource.FromFile(App.localDataManager.ProfilePhotoFilename);
        }

        async Task SetProfilePhoto(MediaFile file)
        {
            // This return happens before the try block, so neither update event fires for a null
            // file.
            if (null == file)
            {
                Console.WriteLine("Null file");
                Utils.DisplayAlert(AppResources.ControlsProfilePicControlError, AppResources.ControlsProfilePicControlUnableToSet, AppResources.ControlsProfilePicControlOK);
                return;
            }

            try
            {
                OnStartUpdating?.Invoke(this, null);

                if (SaveLocalOnly)
                {
                    // File.Create truncates any existing photo. Both streams are disposed before
                    // the refresh, so the file is fully written when the image reloads it.
                    using (var fileStream = File.Create(App.localDataManager.ProfilePhotoFilename))
                    using (var photoStream = file.GetStreamWithImageRotatedForExternalStorage())
                    {
                        photoStream.CopyTo(fileStream);
                    }

                    await RefreshProfileImage(false);
                    return;
                }

                // Upload photo
                Stream profilePhotoStream = file.GetStreamWithImageRotatedForExternalStorage();
                Console.WriteLine("CAN READ " + profilePhotoStream.CanRead);
                // A failed upload only shows an alert. The refresh below still runs and downloads
                // again, so the image follows what the download returns.
                if (false == await App.localDataManager.UpdateUserProfilePicture(profilePhotoStream))
                {
                    Utils.DisplayAlert(AppResources.ControlsProfilePicControlError, AppResources.ControlsProfilePicControlUnableToSet, AppResources.ControlsProfilePicControlOK);
                }

                await RefreshProfileImage(true);
            }
            finally
            {
                OnEndUpdating?.Invoke(this, null);
            }
        }

        async Task TakeProfilePhoto()
        {
            await CrossMedia.Current.Initialize();

            // Both a usable camera and photo capture support are required.
            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                Utils.DisplayAlert(AppResources.ControlsProfilePicControlError, AppResources.ControlsProfilePicControlNoCamera, AppResources.ControlsProfilePicControlOK);
                return;
            }

            var status = await Utils.CheckAndRequestPermissionAsync(new Permissions.Camera());
            if (status != PermissionStatus.Granted)
            {
                // The alert is awaited before the settings page opens, so the user reads why
                // before leaving the app. No photo is taken in this case.
                await Utils.DisplayAlertWaitForCloseAsync(AppResources.ControlsProfilePicControlCameraPermission, AppResources.ControlsProfilePicControlSettingsCameraPermission, AppResources.ControlsProfilePicControlOK);
                AppInfo.ShowSettingsUI();
                return;
            }

            // Uses the front camera, scales so the longer side is at most 512 pixels at JPEG
            // quality 90, and allows cropping. A cancelled capture returns null and is ignored.
            var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
            {
                Name = "Profile.jpg",
                DefaultCamera = CameraDevice.Front,
                PhotoSize = PhotoSize.MaxWidthHeight,
                MaxWidthHeight = 512,
                CompressionQuality = 90,
                AllowCropping = true,
            });

            if (null != file)
            {
                await SetProfilePhoto(file);
            }
        }

        async Task PickProfilePhoto()
        {
            await CrossMedia.Current.Initialize();

            if (!CrossMedia.Current.IsPickPhotoSupported)
            {
                Utils.DisplayAlert(AppResources.ControlsProfilePicControlError, AppResources.ControlsProfilePicControlUnableToSelectPic, AppResources.ControlsProfilePicControlOK);
                return;
            }

            // Request appropriate permission
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                // On iOS the photo library permission is checked. On Android storage read is
                // checked. On other platforms no permission is requested before picking.
                var status = await Utils.CheckAndRequestPermissionAsync(new Permissions.Photos());
                if (status != PermissionStatus.Granted)
                {
                    await Utils.DisplayAlertWaitForCloseAsync(AppResources.ControlsProfilePicControlPhotosPermission, AppResources.ControlsProfilePicControlSettingsPhotosPermission, AppResources.ControlsProfilePicControlOK);
                    AppInfo.ShowSettingsUI();
                    return;
                }
            }
            else if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                var status = await Utils.CheckAndRequestPermissionAsync(new Permissions.StorageRead());
                if (status != PermissionStatus.Granted)
                {
                    await Utils.DisplayAlertWaitForCloseAsync(AppResources.ControlsProfilePicControlStoragePermission, AppResources.ControlsProfilePicControlSettingsStoragePermission, AppResources.ControlsProfilePicControlOK);
                    AppInfo.ShowSettingsUI();
                    return;
                }
            }

            // Uses the same 512-pixel and quality-90 limits as a camera shot.
            var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
            {
                PhotoSize = PhotoSize.MaxWidthHeight,
                MaxWidthHeight = 512,
                CompressionQuality = 90
            });

            if (null != file)
            {
                await SetProfilePhoto(file);
            }
        }
        
        async Task DeleteProfilePhoto()
        {
            try
            {
                OnStartUpdating?.Invoke(this, null);

                // Remove photo
                if (false == await App.localDataManager.DeleteUserProfilePicture())
                {
                    Utils.DisplayAlert(AppResources.ControlsProfilePicControlError, AppResources.ControlsProfilePicControlUnableToDeletePic, AppResources.ControlsProfilePicControlOK);
                }

                // Delete local version
                File.Delete(App.localDataManager.ProfilePhotoFilename);

                // File.Delete does not throw when the file is already missing, so repeated
                // removals reach this refresh.
                await RefreshProfileImage(false);
            }
            finally
            {
                OnEndUpdating?.Invoke(this, null);
            }
        }

        async void OnProfilePictureButtonClicked(object sender, EventArgs e)
        {
            string[] actionStrings = new string[] { AppResources.ControlsProfilePicControlTakePic, AppResources.ControlsProfilePicControlChoseFromLib, AppResources.ControlsProfilePicControlRemoveCurrPic };

            var action = await Application.Current.MainPage.DisplayActionSheet(AppResources.ControlsProfilePicControlChangePic, AppResources.ControlsProfilePicControlCancel, null, actionStrings);

            // The index matches the order of actionStrings. Cancel or dismissing the sheet gives a
            // value not in the array, so IndexOf returns -1 and no case runs.
            switch (Array.IndexOf(actionStrings, action))
            {
                case 0:
                    await TakeProfilePhoto();
                    break;
                case 1:
                    await PickProfilePhoto();
                    break;
                case 2:
                    await DeleteProfilePhoto();
                    break;
            }
        }
    }
}
