using Xamarin.Forms;

namespace Quaveno
{
    /// <summary>
    /// The application that the platform loads. It starts on the loader, which replaces MainPage
    /// once every feed is in.
    /// </summary>
    public class App : Application
    {
        public App()
        {
            MainPage = new DataLoaderPage();
        }
    }
}
