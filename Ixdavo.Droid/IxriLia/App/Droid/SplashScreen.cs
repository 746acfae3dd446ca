using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Media;
using Android.OS;
using Android.Views;
using Android.Widget;
using System;
using System.Threading.Tasks;
using Ixdavo.App.Droid;
using IxriLia.App.Helpers;

namespace IxriLia.App.Droid
{
    /// <summary>
    /// Launcher activity. NoHistory removes it from the back stack once MainActivity opens, so Back
    /// never returns to it.
    /// </summary>
    [Activity(Label = "Ixdavo"
              , MainLauncher = true
              , NoHistory = true
              , Theme = "@style/Theme.Splash"
              , Icon = "@mipmap/ic_launcher"
              , RoundIcon = "@mipmap/ic_launcher_round"
              , ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.KeyboardHidden)]

    public class SplashScreen : Activity, ISurfaceHolderCallback, MediaPlayer.IOnPreparedListener, MediaPlayer.IOnInfoListener
    {
        private MediaPlayer _player;
        private VideoView _videoView;
        private string _page;

        /// <summary>
        /// async void, so the video is never awaited. After starting it and pausing 800 ms when no
        /// page is set, MainActivity is opened.
        /// </summary>
        protected override async void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // this effectively "backgrounds" the splash screen
            Window.SetBackgroundDrawable(null);

            SetContentView(Resource.Layout.NativeSplashscreen);

            _videoView = FindViewById<VideoView>(Resource.Id.videoview);
            
            var displayMetrics = this.Resources.DisplayMetrics;

            int widthDp = ConvertPixelsToDp(displayMetrics.WidthPixels);

            // Chooses by raw pixel width, not dp: up to 300 px gets the 300x132 clip, up to 600 px
            // the 600x256 clip, and anything wider the 900x400 clip. A 1080 px screen gets the 900
            // clip.
            if (displayMetrics.WidthPixels <= 300)
            {
                _videoView.LayoutParameters.Width = 300;
                _videoView.LayoutParameters.Height = 132;
                Play("300sizelogo.mp4");
            }
            else if (displayMetrics.WidthPixels <= 600)
            {
                _videoView.LayoutParameters.Width = 600;
                _videoView.LayoutParameters.Height = 256;
                Play("600sizelogo.mp4");
            }
            else
            {
                _videoView.LayoutParameters.Width = 900;
                _videoView.LayoutParameters.Height = 400;
                Play("900sizelogo.mp4");
            }

            if (string.IsNullOrEmpty(_page))
            {
                await Task.Delay(800);
            }

            StartActivity(new Intent(this, typeof(MainActivity)));
        }

        protected override void OnDestroy()
        {
            _player?.Release();
            base.OnDestroy();
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);

            // The Page extra is forwarded to the shared app as a GoToPageAtRoot message.
            var page = intent.GetStringExtra("Page");

            if (!string.IsNullOrEmpty(page))
            {
                _page = page;

                MessagingHelper.Send<object>(this, MessagingHelper.Message.GoToPageAtRoot, page);
            }
        }

        int ConvertPixelsToDp(float pixelValue)
        {
            // For example, 1080 px at density 3.0 gives 360 dp; the cast truncates.
            return (int)(pixelValue / Resources.DisplayMetrics.Density);
        }

        private void Play(string assetName)
        {
            // The surface is created later, so the player's display is attached in SurfaceCreated
            // rather than here.
            _videoView.Holder.AddCallback(this);

            _player = new MediaPlayer();
            _player.SetOnPreparedListener(this);

            // OpenFd works only for assets stored uncompressed in the package.
            Android.Content.Res.AssetFileDescriptor fd = Assets.OpenFd(assetName);

            if(fd == null)
            {
                return;
            }

            // Offset and length are needed because the descriptor covers the whole package file,
            // not just this asset.
            _player.SetDataSource(fd.FileDescriptor, fd.StartOffset, fd.Length);
            fd.Close(); // the player keeps its own copy of the descriptor
            // Prepare is synchronous and blocks the UI thread until the clip is ready.
            _player.Prepare();
            _player.Start();
        }

        public void SurfaceCreated(ISurfaceHolder holder)
        {
            _player.SetDisplay(holder);
        }

        public void SurfaceDestroyed(ISurfaceHolder holder)
        {
            //stub method
        }

        public void SurfaceChanged(ISurfaceHolder holder, Android.Graphics.Format format, int w, int h)
        {
            //stub method
        }

        public void OnPrepared(MediaPlayer player)
        {
            // The info listener is attached once preparation is done, so OnInfo can catch the
            // first rendered frame.
            player.SetOnInfoListener(this);
        }

        public bool OnInfo(MediaPlayer mp, MediaInfo what, int extra)
        {
            // Returning true marks the first-frame event as handled.
            if (what == MediaInfo.VideoRenderingStart)
            {
                ShowVideo();

                return true;
            }

            return false;
        }

        /// <summary>
        /// The view's own background hides the empty surface until the first frame is drawn, and is
        /// cleared to transparent only then.
        /// </summary>
        private async void ShowVideo()
        {
            // give the video time to actually render
            await Task.Delay(10);

            // View changes must run on the UI thread, and this continuation is not guaranteed to
            // be there.
            this.RunOnUiThread(() => {

                _videoView.SetBackgroundColor(Android.Graphics.Color.Transparent);
                
            });
        }
    }
}
