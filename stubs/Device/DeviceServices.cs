// Stand-in for the device services that src/Droid provides on a phone (toast, progress dialog, network state, screen
// size, share and browser intents). What Android would show prints one line each.
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using Quaveno;

namespace NewsDevice
{
    class Toast : IShowToast
    {
        readonly TextWriter output;

        public Toast(TextWriter output)
        {
            this.output = output;
        }

        public void ShowToast(string message)
        {
            output.WriteLine("toast: " + message);
        }
    }

    /// <summary>
    /// One dialog, reused; dismissing it does something only while it shows.
    /// </summary>
    class ProgressDialog : IProgressDialog
    {
        readonly TextWriter output;
        bool isShowing;

        public ProgressDialog(TextWriter output)
        {
            this.output = output;
        }

        public object showProgressDialog(string message)
        {
            isShowing = true;
            output.WriteLine("progress dialog: " + message);
            return this;
        }

        public void dismissProgressDialog(object progressDialog)
        {
            var dialog = progressDialog as ProgressDialog;
            if (dialog != null && dialog.isShowing)
            {
                dialog.isShowing = false;
                output.WriteLine("progress dialog dismissed");
            }
        }
    }

    /// <summary>
    /// The network is there while the machine has an interface other than loopback up.
    /// </summary>
    class NetworkState : INetworkConnectionListener
    {
        public bool isNetworkAvailable()
        {
            return NetworkInterface.GetAllNetworkInterfaces().Any(n =>
                n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.OperationalStatus == OperationalStatus.Up);
        }
    }

    class Screen : IGetHeightWidthOfPage
    {
        public const int WidthPx = 1080;
        public const int HeightPx = 1920;
        public const double Density = 3;

        public int getScreenWidth()
        {
            return WidthPx;
        }

        public int getScreenHeight()
        {
            return HeightPx;
        }

        public int pxToDp(int px)
        {
            return (int)(px / Density);
        }
    }

    class MediaShare : IMediaShare
    {
        readonly TextWriter output;

        public MediaShare(TextWriter output)
        {
            this.output = output;
        }

        public void shareContent(string shareText)
        {
            output.WriteLine("share: " + shareText.Replace("\n", " "));
        }

        public void openBrowser(string url)
        {
            output.WriteLine("browser: " + url);
        }
    }
}
