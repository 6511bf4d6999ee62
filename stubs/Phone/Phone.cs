// Stand-in for the phone platform: it sets up Xamarin.Forms as a platform would, starts App and
// tells the pages when they come on top or leave it.
using System.Threading.Tasks;
using MeldeVio.Helpers.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace MeldeVio
{
    public static class Phone
    {
        private static Page shown;

        public static App App { get; private set; }
        public static PhoneLocalize Localize { get; private set; }

        /// <summary>
        /// The page the user sees: the last modal page, else the navigation page's current one.
        /// </summary>
        public static Page Top
        {
            get
            {
                var modal = App.MainPage.Navigation.ModalStack;
                var page = modal.Count > 0 ? modal[modal.Count - 1] : App.MainPage;
                return page is IPageContainer<Page> container ? container.CurrentPage : page;
            }
        }

        /// <summary>
        /// Sets up the platform, creates App, sends Start and Appearing of the page shown.
        /// </summary>
        public static App Start(string runtimePlatform = "Android")
        {
            Device.PlatformServices = new PhonePlatform(runtimePlatform);
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            Localize = new PhoneLocalize();
            DependencyService.RegisterSingleton<ILocalize>(Localize);
            return Device.InvokeOnMainThreadAsync(() =>
            {
                App = new App();
                App.ModalPushed += (s, e) => OnNavigated();
                App.ModalPopped += (s, e) => OnNavigated();
                if (App.MainPage is NavigationPage navigation)
                {
                    navigation.Pushed += (s, e) => OnNavigated();
                    navigation.Popped += (s, e) => OnNavigated();
                }
                App.SendStart();
                shown = Top;
                shown.SendAppearing();
                return App;
            }).Result;
        }

        /// <summary>
        /// The phone's back button: the page on top is popped.
        /// </summary>
        public static Task Back()
        {
            var navigation = App.MainPage.Navigation;
            if (navigation.ModalStack.Count > 0)
            {
                return navigation.PopModalAsync();
            }
            return navigation.NavigationStack.Count > 1 ? navigation.PopAsync() : Task.CompletedTask;
        }

        private static void OnNavigated()
        {
            if (Top != shown)
            {
                shown.SendDisappearing();
                shown = Top;
                shown.SendAppearing();
            }
        }

        private class SystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }
    }
}
