/*
 * Shows one camera full screen: the camera's still image, and, when the camera has a non-empty
 * stream, a video view (MediaManager on iOS and Android, a platform stream view on UWP), with a
 * time overlay that a tap shows or hides. After appearing, a loop ticks the shared settings once a
 * second and every 30th pass refreshes the data and loads the next image. Disappearing ends that
 * loop and stops playback.
 */
using MeldeVio.Helpers;
using MeldeVio.Helpers.Controls;
using MeldeVio.Helpers.Resources;
using MediaManager;
using MediaManager.Forms;
using MediaManager.Library;
using MediaManager.Video;
using System;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MeldeVio.Helpers.Interfaces;

namespace MeldeVio
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FullScreenPage : ContentPage
    {
        /// <summary>
        /// Set only by the Camera constructor; OnAppearing reads its Stream and Name.
        /// </summary>
        private Camera cam;
        /// <summary>
        /// Set true on appearing and false on disappearing; LoadData checks it after each
        /// one-second delay and stops looping once it is false.
        /// </summary>
        private bool isRefreshing;
        /// <summary>
        /// Counts LoadData passes, one per second; passes 30, 60, 90 and so on trigger a full data
        /// refresh.
        /// </summary>
        private int counter;
        public FullScreenPage()
        {
            InitializeComponent();
            DependencyService.Get<ILocalize>().SetBackButton();
        }
        public FullScreenPage(Camera c):this()
        {
            cam = c;
            // Stored in the shared settings, where LoadData later swaps it through LoadNextImage.
            App.SOLDAZASettings.Image = c.Image;
            image.Source = App.SOLDAZASettings.Image;
        }
        protected async override void OnAppearing()
        {
            isRefreshing = true;
            // Runs off the main thread, so every view change below is posted back to the main
            // thread.
            await Task.Run(async () =>
            {
                // Without a non-empty stream the page keeps just the still image and the time
                // overlay.
                if (cam.Stream != null && cam.Stream.Length > 0)
                {
                    App.SOLDAZASettings.Stream = cam.Stream;
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
                        {
                            // Hides the still image so the video fills the grid.
                            image.IsVisible = false;
                            var videoView = new VideoView();
                            videoView.IsVisible = true;
                            var tgr = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                            tgr.Tapped += (s, e) => ToggleTime();
                            videoView.GestureRecognizers.Add(tgr);
                            mediaGrid.Children.Add (videoView);

                            // Wraps the stream in a media item and marks it as Dash.
                            var mediaItem = await CrossMediaManager.Current.Extractor.CreateMediaItem(App.SOLDAZASettings.Stream);
                            mediaItem.MediaType = MediaType.Dash;
                            mediaItem.Title = cam.Name;
                            mediaItem.Artist = AppResources.BBXNET;
                            CrossMediaManager.Current.MediaPlayer.VideoAspect = VideoAspectMode.AspectFit;
                            await CrossMediaManager.Current.Play(mediaItem);
                        }
                        else if (Device.RuntimePlatform == Device.UWP)
                        {
                            var streamView = DependencyService.Get<ILocalize>().SetStream(App.SOLDAZASettings.Stream);
                            if (streamView != null)
                            {
                                var tgr = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                                tgr.Tapped += (s, e) => ToggleTime();
                                streamView.GestureRecognizers.Add(tgr);
                                this.mediaGrid.Children.Add(streamView);
                            }
                        }
                    });
                }
                // Posted after the video block, which adds its view before its first await, so the
                // TimeGrid ends up as the grid's last child, where ToggleTime looks for it.
                Device.BeginInvokeOnMainThread(() =>
                {
                    var timeGrid = new TimeGrid { BindingContext = App.SOLDAZASettings };
                    mediaGrid.Children.Add(timeGrid);
                });
                
                // Does not finish until the refresh loop stops.
                await LoadData();
            });
            base.OnAppearing();
        }
        private async Task LoadData()
        {
            try
            {
                counter++;
                await Task.Delay(1000);
                if (isRefreshing)
                {
                    // On the main thread: the settings and the page's binding context feed the
                    // views.
                    await Device.InvokeOnMainThreadAsync(async () =>
                    {
                        App.SOLDAZASettings.Tick();
                        // For example, when counter reaches 30, the settings are replaced by
                        // refreshed data and the page is rebound to its cameras.
                        if (counter % 30 == 0)
                        {
                            App.SOLDAZASettings = await Code.Refresh_Data(App.SOLDAZASettings);
                            this.BindingContext = App.SOLDAZASettings.Cameras;
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                App.SOLDAZASettings.LoadNextImage();
                                image.Source = App.SOLDAZASettings.Image;
                            });
                        }
                    });
                    // Continues the loop by recursion, one pass per second.
                    await LoadData();
                }
            }
            catch (Exception)
            {
                // An exception skips the rest of this pass; the next pass still checks
                // isRefreshing.
                await LoadData();
            }           
        }
        protected override async void OnDisappearing()
        {
            isRefreshing = false;
            try
            {
                if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
                {
                    // Playback runs through MediaManager only on these two platforms; any error
                    // while stopping is swallowed.
                    if (!CrossMediaManager.Current.IsStopped())
                        await CrossMediaManager.Current.Stop();
                }
            }
            catch { }
            base.OnDisappearing();
        }
        void OnTapGestureRecognizerTapped(object sender, EventArgs e)
        {
            ToggleTime();
        }
        private void ToggleTime()
        {
            try
            {
                // Only the last child is checked, so if another view is added after the TimeGrid,
                // taps do nothing.
                if (this.mediaGrid.Children.LastOrDefault() is TimeGrid timeGrid)
                    timeGrid.IsVisible = !timeGrid.IsVisible;
            }
            catch (Exception)
            {

            }
        }
    }
}
