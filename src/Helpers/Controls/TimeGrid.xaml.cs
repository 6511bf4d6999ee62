/*
 * Xamarin.Forms view whose tap handler asks the platform's ILocalize service for fullscreen, then
 * reveals the timeGrid element.
 */
using MeldeVio.Helpers.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MeldeVio.Helpers.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimeGrid : ContentView
    {
        public TimeGrid()
        {
            InitializeComponent();
        }

        private async void OnTimeGestureRecognizerTapped(object sender, System.EventArgs e)
        {
            DependencyService.Get<ILocalize>().SetFullscreen();
            // The handler is async void, so the tap returns at once and the grid appears about 100
            // ms later.
            await System.Threading.Tasks.Task.Delay(100);
            timeGrid.IsVisible = true;
        }
    }
}
