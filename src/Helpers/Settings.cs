using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MeldeVio.Helpers
{
    /// <summary>
    /// The app's state: the camera list, the open camera and the overlay's clock and weather.
    /// Views bound to it follow its changes.
    /// </summary>
    public class Settings : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        // The clock ticks off the main thread.
        private readonly ConcurrentDictionary<string, object> values = new ConcurrentDictionary<string, object>();

        public List<Camera> Cameras
        {
            get => Get<List<Camera>>();
            set => Set(value);
        }
        /// <summary>
        /// Snapshot address of the open camera.
        /// </summary>
        public string Image
        {
            get => Get<string>();
            set => Set(value);
        }
        /// <summary>
        /// Stream address of the open camera.
        /// </summary>
        public string Stream
        {
            get => Get<string>();
            set => Set(value);
        }
        public string Time
        {
            get => Get<string>();
            set => Set(value);
        }
        public string Date
        {
            get => Get<string>();
            set => Set(value);
        }
        public string Temp
        {
            get => Get<string>();
            set => Set(value);
        }
        /// <summary>
        /// Address of the current weather's icon.
        /// </summary>
        public string ImageW
        {
            get => Get<string>();
            set => Set(value);
        }
        public Weather W1
        {
            get => Get<Weather>();
            set => Set(value);
        }
        public Weather W2
        {
            get => Get<Weather>();
            set => Set(value);
        }
        public Weather W3
        {
            get => Get<Weather>();
            set => Set(value);
        }
        public Weather W4
        {
            get => Get<Weather>();
            set => Set(value);
        }
        public Weather W5
        {
            get => Get<Weather>();
            set => Set(value);
        }
        public bool ShowSeconds
        {
            get => Get<bool>();
            set => Set(value);
        }
        public bool ShowDate
        {
            get => Get<bool>();
            set => Set(value);
        }
        /// <summary>
        /// Address of the data feed that Code.Refresh_Data reads.
        /// </summary>
        public string FeedUrl
        {
            get => Get<string>();
            set => Set(value);
        }

        public void Default()
        {
            Cameras = new List<Camera>();
            Image = string.Empty;
            Stream = string.Empty;
            Time = string.Empty;
            Date = string.Empty;
            Temp = string.Empty;
            ImageW = null;
            W1 = new Weather();
            W2 = new Weather();
            W3 = new Weather();
            W4 = new Weather();
            W5 = new Weather();
            ShowSeconds = true;
            ShowDate = false;
            // The camera operator's feed; by default its stand-in on this machine (stubs/feed).
            FeedUrl = "http://127.0.0.1:8765/feed.json";
        }

        public void Tick()
        {
            var now = DateTime.Now;
            Time = now.ToString(ShowSeconds ? "HH:mm:ss" : "HH:mm");
            Date = ShowDate ? now.ToLongDateString() : string.Empty;
        }

        /// <summary>
        /// Gives the snapshot address a new fragment: the platform's image cache keys on the whole
        /// address and so fetches it again, while the server is asked for the same one.
        /// </summary>
        public void LoadNextImage()
        {
            Image = Image.Split('#')[0] + "#" + DateTime.Now.Ticks;
        }

        private T Get<T>([CallerMemberName] string name = null)
        {
            return values.TryGetValue(name, out object value) ? (T)value : default(T);
        }

        private void Set(object value, [CallerMemberName] string name = null)
        {
            values[name] = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
