// Stand-in for the phone platform's ILocalize: it records what the app asks of the window.
using System.Globalization;
using MeldeVio.Helpers.Interfaces;
using Xamarin.Forms;

namespace MeldeVio
{
    public class PhoneLocalize : ILocalize
    {
        public bool BackButtonAsked { get; private set; }
        public bool FullscreenAsked { get; private set; }

        public CultureInfo GetCurrentCultureInfo() => CultureInfo.CurrentCulture;

        public void SetFullscreen() => FullscreenAsked = true;

        public void SetBackButton() => BackButtonAsked = true;

        /// <summary>
        /// This phone plays streams through MediaManager, as Android does, so it hands back no view.
        /// </summary>
        public View SetStream(string url) => null;
    }
}
