/*
 * Lists the cameras held in the app-wide settings object and opens a full-screen page for a tapped
 * camera. Reload and pull-to-refresh replace App.SOLDAZASettings with the result of
 * Code.Refresh_Data, then rebind the list to its Cameras.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using MeldeVio.Helpers;

namespace MeldeVio
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CamListPage : ContentPage
    {
        public CamListPage()
        {
            InitializeComponent();
            Title = Helpers.Resources.AppResources.CamListPageTitle;
        }

        protected override void OnAppearing()
        {
            // Rebinding on each appearance picks up settings replaced while the page was hidden.
            BindingContext = App.SOLDAZASettings.Cameras;
        }
        
        private async void OnReloadActivated(object sender, EventArgs e)
        {
            App.SOLDAZASettings = await Code.Refresh_Data(App.SOLDAZASettings);
            BindingContext = App.SOLDAZASettings.Cameras;
        }

        /// <summary>
        /// Selection is cleared after the try, even when navigation fails, so tapping the same
        /// camera again raises this event once more.
        /// </summary>
        private async void CollectionView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                Camera cam = (sender as CollectionView).SelectedItem as Camera;
                if (cam != null)
                {
                    // Android and UWP show the page modally; other platforms push it onto the
                    // navigation stack.
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        await Navigation.PushModalAsync(new FullScreenPage(cam));
                    }
                    else if (Device.RuntimePlatform == Device.UWP)
                    {
                        await Navigation.PushModalAsync(new FullScreenPage(cam));
                    }
                    else
                    {
                        await Navigation.PushAsync(new FullScreenPage(cam));
                    }
                }
            }
            catch
            {
            }
            (sender as CollectionView).SelectedItem = null;
        }

        private async void RefreshView_Refreshing(object sender, EventArgs e)
        {
            // After rebinding, the handler must set IsRefreshing to false itself, or the refresh
            // indicator keeps spinning.
            App.SOLDAZASettings = await Code.Refresh_Data(App.SOLDAZASettings);
            BindingContext = App.SOLDAZASettings.Cameras;
            (sender as RefreshView).IsRefreshing = false;
        }
    }
}
