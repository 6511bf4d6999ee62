/*
 * Drives the app end to end as a user would. Each test starts App through Phone, points the
 * settings' FeedUrl at its own FeedServer, then acts through the toolbar item, list selection,
 * refresh and taps, and reads back the page tree. Every read or write of views goes through
 * OnMain, so it runs on the platform's main thread. Until polls a condition there until it holds
 * or its time runs out, and Dispose backs out of an open camera page before the server closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using MediaManager;
using MediaManager.Forms;
using MediaManager.Library;
using MeldeVio.Helpers;
using MeldeVio.Helpers.Controls;
using MeldeVio.Helpers.Resources;
using Xamarin.Forms;
using Xunit;

namespace MeldeVio.Tests
{
    /// <summary>
    /// The jobs, through the App as stubs/Phone starts it. One class, so they run one at a time:
    /// the app's state is static.
    /// </summary>
    public class JobTests : IDisposable
    {
        /// <summary>
        /// Each BASE/ becomes the server's own address, so every image and stream points at that
        /// server. The second camera's Stream is empty, which the tests of a camera without a
        /// stream rely on.
        /// </summary>
        private const string Feed = @"{
            ""Cameras"": [
                { ""Name"": ""Harbour"", ""Image"": ""BASE/harbour.png"", ""Stream"": ""BASE/harbour.mpd"" },
                { ""Name"": ""Slope"", ""Image"": ""BASE/slope.png"", ""Stream"": """" }
            ],
            ""Temp"": ""7°"",
            ""ImageW"": ""BASE/cloud.png"",
            ""W1"": { ""Image"": ""BASE/w1.png"", ""Temp"": ""8°"" },
            ""W2"": { ""Image"": ""BASE/w2.png"", ""Temp"": ""9°"" },
            ""W3"": { ""Image"": ""BASE/w3.png"", ""Temp"": ""10°"" },
            ""W4"": { ""Image"": ""BASE/w4.png"", ""Temp"": ""11°"" },
            ""W5"": { ""Image"": ""BASE/w5.png"", ""Temp"": ""12°"" }
        }";
        /// <summary>
        /// There is one server per test, since xUnit creates a new instance of the class for each
        /// test and calls Dispose after it.
        /// </summary>
        private readonly FeedServer feed = new FeedServer(Feed);

        public void Dispose()
        {
            // Leaving the camera page ends its loop.
            if (Phone.App != null && OnMain(() => Phone.Top) is FullScreenPage)
            {
                // Back pops the modal page, or on iOS the pushed one. Until then waits for the
                // list to be on top again, so the next test starts from a settled app.
                OnMain(() => Phone.Back());
                Until(() => Phone.Top is CamListPage);
            }
            feed.Dispose();
        }

        [Fact]
        public void Start_ShowsTheEmptyCameraListTitledFromResources()
        {
            Phone.Start();
            Assert.IsType<CamListPage>(Phone.Top);
            Assert.Equal(AppResources.CamListPageTitle, Phone.Top.Title);
            // Settings.Default gives ShowSeconds true and ShowDate false, so these asserts expect
            // the start of the app to set the opposite.
            Assert.False(App.SOLDAZASettings.ShowSeconds);
            Assert.True(App.SOLDAZASettings.ShowDate);
            // No reload has run yet, so the list shows no camera.
            Assert.Empty(OnMain(Shown));
        }

        [Fact]
        public void ReloadItem_ShowsTheFeedsCameras()
        {
            StartWithCameras();
            Assert.Equal(new[] { "Harbour", "Slope" }, OnMain(Shown).Select(camera => camera.Name));
        }

        [Fact]
        public void Pull_ReplacesTheListWithTheFeedsCamerasAndEnds()
        {
            StartWithCameras();
            // This changes only what the server answers next; the shown list changes only after
            // Pull reads it.
            feed.Body = feed.Body.Replace("Slope", "Pier");
            Pull();
            Assert.Equal(new[] { "Harbour", "Pier" }, OnMain(Shown).Select(camera => camera.Name));
        }

        [Fact]
        public void Pull_WithFeedUnreachableOrNotJson_LeavesTheListAsItWas()
        {
            StartWithCameras();
            var settings = App.SOLDAZASettings;
            var cameras = settings.Cameras;
            // This is a free port with no server behind it, so the request fails and Refresh_Data
            // keeps the settings as they were.
            settings.FeedUrl = $"http://127.0.0.1:{FeedServer.FreePort()}/feed.json";
            Pull();
            // This body is not JSON, so JObject.Parse throws, which Refresh_Data also swallows.
            feed.Body = "<html>busy</html>";
            settings.FeedUrl = feed.Url;
            Pull();
            // Only two requests reach this server: the reload at start and the HTML one. The first
            // Pull went to the unused port.
            Assert.Equal(2, feed.Requests);
            Assert.Same(settings, App.SOLDAZASettings);
            // The view must still hold the very same list instance, so a failed refresh may not
            // even replace the list with an equal copy.
            Assert.Same(cameras, OnMain(() => Find<CollectionView>(Phone.Top).ItemsSource));
            // The temperature read at start survives both failed refreshes.
            Assert.Equal("7°", settings.Temp);
        }

        [Fact]
        public void OpenCamera_PlaysItsStreamModallyAndBackStopsIt()
        {
            StartWithCameras();
            var harbour = App.SOLDAZASettings.Cameras[0];
            Open(0);
            Assert.Single(Phone.App.MainPage.Navigation.ModalStack);
            Assert.True(Phone.Localize.BackButtonAsked);
            // The snapshot view shows the camera's Image address as the feed gave it.
            Assert.Equal(harbour.Image, OnMain(() => ((UriImageSource)Find<Image>(Phone.Top).Source).Uri.ToString()));
            Assert.NotNull(OnMain(() => Find<VideoView>(Phone.Top)));
            var item = CrossMediaManager.Current.Item;
            Assert.True(CrossMediaManager.Current.IsPlaying);
            // On Android the stream goes to MediaManager as a Dash item, with the camera's name as
            // title and the BBXNET resource as artist.
            Assert.Equal((harbour.Stream, MediaType.Dash, "Harbour", AppResources.BBXNET), (item.MediaUri, item.MediaType, item.Title, item.Artist));
            OnMain(() => Phone.Back());
            Until(() => Phone.Top is CamListPage);
            Assert.True(CrossMediaManager.Current.IsStopped());
        }

        [Fact]
        public void OpenCameraWithoutStream_KeepsItsSnapshotAndPlaysNothing()
        {
            StartWithCameras();
            // CrossMediaManager.Current is static, so Item may still hold an earlier test's
            // stream. Finding the same object afterwards shows that this camera handed nothing to
            // Play.
            var played = CrossMediaManager.Current.Item;
            Open(1);
            Assert.True(OnMain(() => Find<Image>(Phone.Top).IsVisible));
            Assert.Null(OnMain(() => Find<VideoView>(Phone.Top)));
            Assert.Same(played, CrossMediaManager.Current.Item);
            Assert.False(CrossMediaManager.Current.IsPlaying);
        }

        [Fact]
        public void OpenCameraOnIos_PushesItOntoTheNavigationStack()
        {
            // With the runtime platform set to iOS, the camera page is pushed rather than shown
            // modally. The modal stack stays empty, and the navigation stack holds the list and
            // the camera page.
            StartWithCameras("iOS");
            Open(0);
            Assert.Empty(Phone.App.MainPage.Navigation.ModalStack);
            Assert.Equal(2, Phone.App.MainPage.Navigation.NavigationStack.Count);
        }

        [Fact]
        public void Overlay_ShowsTimeDateAndWeatherAndRefreshesThemWithTheSnapshotEvery30Seconds()
        {
            StartWithCameras();
            Open(1);
            var overlay = OnMain(() => Find<TimeGrid>(Phone.Top));
            // The clock and the refresh change what views are bound to: on the main thread only.
            var offMain = false;
            // These handlers record whether any property change or new binding context comes from
            // a thread other than the main one.
            App.SOLDAZASettings.PropertyChanged += (s, e) => offMain |= Device.IsInvokeRequired;
            Phone.Top.BindingContextChanged += (s, e) => offMain |= Device.IsInvokeRequired;
            // This waits for the first clock tick, which shows HH:mm without seconds, since the
            // start set ShowSeconds false.
            Until(() => Regex.IsMatch(Texts(overlay)[0], @"^\d\d:\d\d$"));
            // The labels in tree order are: time, date, current temperature, then the five
            // forecast temperatures.
            Assert.Equal(new[] { DateTime.Now.ToLongDateString(), "7°", "8°", "9°", "10°", "11°", "12°" }, OnMain(() => Texts(overlay).Skip(1)));
            Assert.Equal(new[] { "cloud", "w1", "w2", "w3", "w4", "w5" }, OnMain(() => Views(overlay).OfType<Image>().Select(image => ((UriImageSource)image.Source).Uri.Segments.Last().Replace(".png", ""))));
            feed.Body = feed.Body.Replace("7°", "6°");
            var snapshot = Find<Image>(Phone.Top);
            // This waits up to 40 seconds, more than one 30-second cycle. It waits for two things:
            // the new current temperature at label 2, and a snapshot address that LoadNextImage
            // has given a fragment longer than the bare '#'.
            Until(() => Texts(overlay)[2] == "6°" && ((UriImageSource)snapshot.Source).Uri.Fragment.Length > 1, 40);
            Assert.False(offMain);
        }

        [Fact]
        public void TapOnVideoOrPicture_HidesAndShowsTheOverlay()
        {
            StartWithCameras();
            Open(0);
            var overlay = OnMain(() => Find<TimeGrid>(Phone.Top));
            // Tapping the video hides the overlay. The tap that shows it again goes to the first
            // Grid in the page's tree order.
            Tap(OnMain(() => Find<VideoView>(Phone.Top)));
            Assert.False(overlay.IsVisible);
            Tap(OnMain(() => Find<Grid>(Phone.Top)));
            Assert.True(overlay.IsVisible);
        }

        [Fact]
        public void TapOnOverlay_AsksForFullScreenAndStaysShown()
        {
            StartWithCameras();
            Open(0);
            var overlay = OnMain(() => Find<TimeGrid>(Phone.Top));
            // The tap goes to the overlay's own first Grid, which is not the page's Grid tapped in
            // the test above.
            Tap(OnMain(() => Find<Grid>(overlay)));
            Assert.True(Phone.Localize.FullscreenAsked);
            // This pause lets any later change that the tap set off show up before the test checks
            // that every overlay view is still visible.
            Thread.Sleep(200);
            Assert.True(OnMain(() => Views(overlay).All(view => ((VisualElement)view).IsVisible)));
        }

        /// <summary>
        /// The feed is pointed at this test's server before the first toolbar item, the reload, is
        /// activated. Until then waits until both of the feed's cameras are listed.
        /// </summary>
        private void StartWithCameras(string runtimePlatform = "Android")
        {
            Phone.Start(runtimePlatform);
            App.SOLDAZASettings.FeedUrl = feed.Url;
            OnMain(() => ((IMenuItemController)Phone.Top.ToolbarItems[0]).Activate());
            Until(() => Shown().Count == 2);
        }

        private static void Pull()
        {
            var pull = OnMain(() => Find<RefreshView>(Phone.Top));
            // Setting IsRefreshing starts the refresh as a pull would. Until then waits for it to
            // be cleared again, which marks the end of the refresh.
            OnMain(() => pull.IsRefreshing = true);
            Until(() => !pull.IsRefreshing);
        }

        /// <summary>
        /// Selects the camera in the list and waits until its page has started.
        /// </summary>
        private static void Open(int index)
        {
            // Selecting the camera in the list is what opens its page. The wait includes the
            // overlay, because the page's content must exist before tests search it.
            OnMain(() => Find<CollectionView>(Phone.Top).SelectedItem = App.SOLDAZASettings.Cameras[index]);
            Until(() => Phone.Top is FullScreenPage && Find<TimeGrid>(Phone.Top) != null);
        }

        private static void Tap(View view)
        {
            // Single throws unless the view has exactly one tap recognizer, so a missing or extra
            // one fails the test here.
            OnMain(() => view.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(view));
        }

        /// <summary>
        /// This copies the list's current items, so later refreshes don't change the result.
        /// </summary>
        private static List<Camera> Shown() => ((IEnumerable<Camera>)Find<CollectionView>(Phone.Top).ItemsSource).ToList();

        private static List<string> Texts(Element root) => Views(root).OfType<Label>().Select(label => label.Text).ToList();

        private static T Find<T>(Element root) => Views(root).OfType<T>().FirstOrDefault();

        private static IEnumerable<Element> Views(Element root)
        {
            // The walk is depth first, parent before children, so Find returns the first match in
            // that order, or the default when nothing matches.
            return new[] { root }.Concat(((IElementController)root).LogicalChildren.SelectMany(Views));
        }

        /// <summary>
        /// Result blocks the test thread until the main-thread loop has run func; an exception
        /// thrown there comes back wrapped in an AggregateException.
        /// </summary>
        private static T OnMain<T>(Func<T> func) => Device.InvokeOnMainThreadAsync(func).Result;

        private static void OnMain(Action action) => Device.InvokeOnMainThreadAsync(action).Wait();

        private static void Until(Func<bool> condition, int seconds = 10)
        {
            // The default wait is 10 seconds. The condition is checked on the main thread every 50
            // ms, and the test fails once the deadline has passed while the condition still
            // doesn't hold.
            var end = DateTime.Now.AddSeconds(seconds);
            while (!OnMain(condition))
            {
                Assert.True(DateTime.Now < end, "timed out waiting");
                Thread.Sleep(50);
            }
        }
    }
}
