/*
 * Declares the services each platform registers with DependencyService (screen size, share and
 * browser, network state, progress dialog and toast), and static helpers that fetch the registered
 * implementation on every call and pass the arguments straight through. The helpers keep no state,
 * so they work only once the platform has registered an implementation: DependencyService.Get
 * yields null for an interface nobody registered, and the call then throws a
 * NullReferenceException.
 */
using Xamarin.Forms;

namespace Quaveno
{
    /// <summary>
    /// The services that each platform provides through DependencyService, and the helpers that
    /// the shared code reaches them by.
    /// </summary>
    public interface IGetHeightWidthOfPage
    {
        int getScreenWidth();
        int getScreenHeight();
        /// <summary>
        /// Sizes come in pixels; for example, 1080 pixels at a density of 3 give 360 units, the
        /// width the story page lays out with.
        /// </summary>
        int pxToDp(int px);
    }

    public interface IMediaShare
    {
        void shareContent(string shareText);
        void openBrowser(string url);
    }

    public interface INetworkConnectionListener
    {
        bool isNetworkAvailable();
    }

    public interface IProgressDialog
    {
        /// <summary>
        /// The returned object is the handle of the dialog just shown, and that same object is what
        /// dismissProgressDialog expects back to close it.
        /// </summary>
        object showProgressDialog(string message);
        void dismissProgressDialog(object progressDialog);
    }

    public interface IShowToast
    {
        void ShowToast(string message);
    }

    /// <summary>
    /// Screen sizes come in pixels; pxToDp turns them into the units Forms lays out in.
    /// </summary>
    public static class GetHeightWidthHelper
    {
        public static int getScreenWidth()
        {
            return DependencyService.Get<IGetHeightWidthOfPage>().getScreenWidth();
        }

        public static int getScreenHeight()
        {
            return DependencyService.Get<IGetHeightWidthOfPage>().getScreenHeight();
        }

        public static int pxToDp(int px)
        {
            return DependencyService.Get<IGetHeightWidthOfPage>().pxToDp(px);
        }
    }

    public static class ShareContentHelper
    {
        public static void ShareContent(string shareText)
        {
            DependencyService.Get<IMediaShare>().shareContent(shareText);
        }

        public static void OpenInBrowser(string url)
        {
            DependencyService.Get<IMediaShare>().openBrowser(url);
        }
    }

    public static class NetworkConnectionHelper
    {
        public static bool isNetworkAvailable()
        {
            return DependencyService.Get<INetworkConnectionListener>().isNetworkAvailable();
        }
    }

    public static class ProgressDialogHelper
    {
        public static object showProgressDialog(string message)
        {
            return DependencyService.Get<IProgressDialog>().showProgressDialog(message);
        }

        public static void dismissProgressDialog(object progressDialog)
        {
            DependencyService.Get<IProgressDialog>().dismissProgressDialog(progressDialog);
        }
    }

    public static class ShowToastHelper
    {
        public static void showToast(string message)
        {
            DependencyService.Get<IShowToast>().ShowToast(message);
        }
    }
}
