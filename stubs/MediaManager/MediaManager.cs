// Stand-in for Plugin.MediaManager and Plugin.MediaManager.Forms, which are not served here.
// It plays nothing: it keeps the item it was told to play and whether it plays or stopped.
using System.Threading.Tasks;
using MediaManager.Library;
using MediaManager.Video;
using Xamarin.Forms;

namespace MediaManager
{
    public static class CrossMediaManager
    {
        public static MediaManagerImplementation Current { get; } = new MediaManagerImplementation();
    }

    public class MediaManagerImplementation
    {
        public MediaExtractor Extractor { get; } = new MediaExtractor();
        public MediaPlayer MediaPlayer { get; } = new MediaPlayer();
        /// <summary>
        /// The item last given to Play.
        /// </summary>
        public MediaItem Item { get; private set; }
        public bool IsPlaying { get; private set; }

        public Task Play(MediaItem item)
        {
            Item = item;
            IsPlaying = true;
            return Task.CompletedTask;
        }

        public Task Stop()
        {
            IsPlaying = false;
            return Task.CompletedTask;
        }
    }

    public static class MediaManagerExtensions
    {
        public static bool IsStopped(this MediaManagerImplementation manager)
        {
            return !manager.IsPlaying;
        }
    }

    public class MediaExtractor
    {
        public Task<MediaItem> CreateMediaItem(string url)
        {
            return Task.FromResult(new MediaItem { MediaUri = url });
        }
    }

    public class MediaPlayer
    {
        public VideoAspectMode VideoAspect { get; set; }
    }
}

namespace MediaManager.Library
{
    public enum MediaType
    {
        Default,
        Dash
    }

    public class MediaItem
    {
        public string MediaUri { get; set; }
        public MediaType MediaType { get; set; }
        public string Title { get; set; }
        public string Artist { get; set; }
    }
}

namespace MediaManager.Video
{
    public enum VideoAspectMode
    {
        Default,
        AspectFit
    }
}

namespace MediaManager.Forms
{
    /// <summary>
    /// Shows what CrossMediaManager.Current plays; the platform draws it.
    /// </summary>
    public class VideoView : View
    {
    }
}
