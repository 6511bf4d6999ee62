/*
 * Contract for platform services giving the current culture, fullscreen and back-button setup, and
 * stream views.
 */
using System.Globalization;
using Xamarin.Forms;

namespace MeldeVio.Helpers.Interfaces
{
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();
        void SetFullscreen();
        void SetBackButton();
        /// <summary>
        /// Returns a Xamarin.Forms View built from the given stream URL.
        /// </summary>
        View SetStream(string url);
    }
}
