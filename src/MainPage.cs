using Xamarin.Forms;

namespace MeldeVio
{
    /// <summary>
    /// The app's root: a navigation page, which CamListPage pushes onto and shows its toolbar in.
    /// </summary>
    public class MainPage : NavigationPage
    {
        public MainPage() : base(new CamListPage())
        {
        }
    }
}
