/*
 * Sets up the Xamarin.Forms app: the constructor shows the main page, and OnStart creates the
 * shared static settings, resets them to defaults, then overrides two display flags.
 */
using MeldeVio.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;

[assembly: ExportFont("Bebas Neue", Alias = "Bebas Neue")]
namespace MeldeVio
{
    public partial class App : Application
    {
        /// <summary>
        /// Stays null until OnStart runs, so anything reading it earlier, including during MainPage
        /// construction, sees null.
        /// </summary>
        public static Settings SOLDAZASettings;
        public App()
        {
            InitializeComponent();
            MainPage = new MainPage();               
        }

        protected override void OnStart()
        {
            StartApp();
        }

        void StartApp()
        {
            SOLDAZASettings = new Settings();
            SOLDAZASettings.Default();
            // These follow Default() so that they override what it set.
            SOLDAZASettings.ShowSeconds = false;
            SOLDAZASettings.ShowDate = true;
        }
        protected override void OnSleep()
        {

        }

        protected override void OnResume()
        {

        }
    }
}
