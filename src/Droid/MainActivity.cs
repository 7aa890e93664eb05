/*
 * Android side of a Xamarin.Forms app. The assembly attributes register two label renderers and
 * five dependency-service implementations, and MainActivity starts Forms and loads App. The
 * renderers turn the shared label settings (MaxLines, lineSpacing, doEllipsize) into native
 * TextView calls, and HtmlLabel_droid also parses its text as HTML. The services reach Android
 * through the static Forms.Context, which Forms.Init sets in OnCreate. ProgressDialog_Android
 * returns its native dialog as an object, and callers pass that object back to
 * dismissProgressDialog.
 */
using System;
using System.ComponentModel;
using Android.App;
using Android.Content.PM;
using Android.Runtime;
using Android.OS;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;
using CarouselView.FormsPlugin.Android;
using FFImageLoading.Forms.Droid;
using Android.Text;
using Android.Content;

[assembly: ExportRenderer(typeof(Quaveno.CustomTruncLabel), typeof(Quaveno.Droid.CustomTruncLabel_Droid))]
[assembly: ExportRenderer(typeof(Quaveno.HtmlLabel), typeof(Quaveno.Droid.HtmlLabel_droid))]
[assembly: Dependency(typeof(Quaveno.Droid.GetScreenSize_Android))]
[assembly: Dependency(typeof(Quaveno.Droid.MediaShare_Android))]
[assembly: Dependency(typeof(Quaveno.Droid.NetworkConnectionListener_Android))]
[assembly: Dependency(typeof(Quaveno.Droid.ProgressDialog_Android))]
[assembly: Dependency(typeof(Quaveno.Droid.ShowToast_Android))]

namespace Quaveno.Droid
{
    /// <summary>
    /// Applies the shared label's line limit and optional extra line spacing to the native
    /// TextView, and ends cut-off text with an ellipsis.
    /// </summary>
    public class CustomTruncLabel_Droid : LabelRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);

            // The ExportRenderer attribute maps CustomTruncLabel to this renderer, so Element can
            // be cast to that type here.
            var formsLabel = (CustomTruncLabel)Element;

            // Settings are applied only once the native TextView exists.
            if (Control != null)
            {
                Control.SetMaxLines(formsLabel.MaxLines);
                Control.Ellipsize = global::Android.Text.TextUtils.TruncateAt.End;

               if(formsLabel.lineSpacing)
                {
                    // SetLineSpacing(add, mult) adds 5 pixels between lines and keeps the normal
                    // line height multiplier of 1.
                    Control.SetLineSpacing(5, 1);
                }
            }          
        }
    }

    public class HtmlLabel_droid : LabelRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);

            HtmlLabel label = (HtmlLabel)Element;

            if (Control != null)
            {             
                if (label.doEllipsize)
                {
                    Control.Ellipsize = global::Android.Text.TextUtils.TruncateAt.End;
                }

                // API level 24 added the FromHtml overload that takes option flags; older versions
                // use the one-argument form.
                if ((int)global::Android.OS.Build.VERSION.SdkInt >= 24)
                {
                    // The HTML is parsed here from the text present at creation, and again in
                    // OnElementPropertyChanged whenever Text changes, as a binding sets it later.
                    Control.TextFormatted = global::Android.Text.Html.FromHtml(label.Text ?? "", global::Android.Text.FromHtmlOptions.ModeLegacy);
                }
                else
                {
                    Control.TextFormatted = global::Android.Text.Html.FromHtml(label.Text ?? "");
                }

                Control.SetMaxLines(label.MaxLines);

                if(label.lineSpacing)
                {
                    // Ten extra pixels between lines, twice the spacing the title renderer uses.
                    Control.SetLineSpacing(10,1);
                }
            }                    
            
        }     

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // The base renderer has just shown the new text as it is, so it is parsed as HTML
            // again; the one-argument form parses as ModeLegacy does.
            if (e.PropertyName == Label.TextProperty.PropertyName && Control != null)
            {
                Control.TextFormatted = global::Android.Text.Html.FromHtml(((HtmlLabel)Element).Text ?? "");
            }
        }
    }

    /// <summary>
    /// Reports screen size in raw pixels; pxToDp converts such values to density-independent units.
    /// </summary>
    public class GetScreenSize_Android : IGetHeightWidthOfPage
    {
        public int getScreenWidth()
        {
            return Xamarin.Forms.Forms.Context.Resources.DisplayMetrics.WidthPixels;
        }

        public int getScreenHeight()
        {
            return Xamarin.Forms.Forms.Context.Resources.DisplayMetrics.HeightPixels;
        }

        public int pxToDp(int px)
        {
            // Divides by the system density factor, so 1080 px at density 3.0 gives 360 dp; the
            // int cast drops any fraction.
            return (int)(px / global::Android.Content.Res.Resources.System.DisplayMetrics.Density);
        }
    }

    /// <summary>
    /// Each method builds an implicit intent and wraps it in a chooser, so the user picks the app
    /// that handles it.
    /// </summary>
    public class MediaShare_Android : Java.Lang.Object, IMediaShare
    {
        public void shareContent(string shareText)
        {
            var sendIntent = new Intent();
            sendIntent.SetAction(Intent.ActionSend);
            sendIntent.SetType("text/plain");
            sendIntent.PutExtra(Intent.ExtraText, shareText);
            // The chooser is started from Forms.Context, the activity passed to Forms.Init.
            Forms.Context.StartActivity(Intent.CreateChooser(sendIntent, "Share via"));
        }

        public void openBrowser(string url)
        {
            var uriUrl = global::Android.Net.Uri.Parse(url);
            var browserIntent = new Intent(Intent.ActionView, uriUrl);
            Forms.Context.StartActivity(Intent.CreateChooser(browserIntent, "Open via"));
        }

    }

    public class NetworkConnectionListener_Android : INetworkConnectionListener
    {
        public bool isNetworkAvailable()
        {
            // Returns true while the active network is connected or still connecting, and false
            // when there is no active network.
            var connectivityManager = Forms.Context.GetSystemService("connectivity") as global::Android.Net.ConnectivityManager;
            var activeNetwork = connectivityManager.ActiveNetworkInfo;
            return activeNetwork != null && activeNetwork.IsConnectedOrConnecting;
        }
    }

    public class ProgressDialog_Android : IProgressDialog
    {
        /// <summary>
        /// One native dialog is created on first use and reused; each show call gives it the new
        /// message.
        /// </summary>
        private global::Android.App.ProgressDialog dialog;

        public object showProgressDialog(string message)
        {
            if (dialog == null)
            {
                dialog = new global::Android.App.ProgressDialog(Xamarin.Forms.Forms.Context);
            }
            dialog.SetMessage(message);
            dialog.SetCancelable(false);

            // Forms.Context is cast to MainActivity; when that activity is finishing the dialog is
            // not shown, though it is still returned.
            if (!((MainActivity)Forms.Context).IsFinishing)
            {
                dialog.Show();
            }

            return dialog;
        }

        public void dismissProgressDialog(object progressDialog)
        {
            var nativeDialog = (global::Android.App.ProgressDialog)progressDialog;
            // Only a dialog that is currently showing is dismissed, so a second dismiss call does
            // nothing.
            if (progressDialog != null && nativeDialog.IsShowing)
            {
                nativeDialog.Dismiss();
            }
        }

    }

    public class ShowToast_Android : IShowToast
    {
        public void ShowToast(string message)
        {
            // The toast is made with the application context rather than the activity, and lasts
            // the short duration.
            global::Android.Widget.Toast.MakeText(Xamarin.Forms.Forms.Context.ApplicationContext, message, global::Android.Widget.ToastLength.Short).Show();
        }
    }


    /// <summary>
    /// Listing Orientation and ScreenSize in ConfigurationChanges means rotation does not recreate
    /// the activity, so OnCreate and LoadApplication are not run again.
    /// </summary>
    [Activity(Icon = "@drawable/ic_launcher", Theme = "@style/customTheme", MainLauncher = true,
              ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle bundle)
        {

            // ToolbarResource has to be set before base.OnCreate, which uses it for the AppCompat
            // toolbar.
            ToolbarResource = Resource.Layout.toolbar;

            base.OnCreate(bundle);

            // Forms.Init comes before the plugin renderer Init calls and LoadApplication, and it
            // also sets the Forms.Context that the services above depend on.
            global::Xamarin.Forms.Forms.Init(this, bundle);
            CarouselViewRenderer.Init();
            CachedImageRenderer.Init();

            LoadApplication(new App());

        }
    }
}
