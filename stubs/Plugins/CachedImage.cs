// Stand-in for Xamarin.FFImageLoading.Forms 2.4 (CachedImage and its events), which no registry here serves.
// It downloads the picture of a URI source, tries again RetryCount times RetryDelay ms apart, reads the picture's
// own size and raises Success, or Error once every try failed, on the main thread. There is no renderer: the
// look properties only hold their values.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using FFImageLoading.Work;
using SkiaSharp;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(CachedImage), null,
            propertyChanged: (bindable, oldValue, newValue) => ((CachedImage)bindable).load(newValue as UriImageSource));

        static readonly HttpClient client = new HttpClient();
        int loadCount;

        public ImageSource Source
        {
            get { return (ImageSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public Aspect Aspect { get; set; }
        public bool DownsampleToViewSize { get; set; }
        public bool DownsampleUseDipUnits { get; set; }
        public bool FadeAnimationEnabled { get; set; }
        public int RetryCount { get; set; }
        public int RetryDelay { get; set; }
        public ImageSource LoadingPlaceholder { get; set; }
        public ImageSource ErrorPlaceholder { get; set; }
        public List<ITransformation> Transformations { get; set; }

        public event EventHandler<CachedImageEvents.SuccessEventArgs> Success;
        public event EventHandler<CachedImageEvents.ErrorEventArgs> Error;

        /// <summary>
        /// Every change of Source downloads the picture afresh, since nothing is kept in memory or
        /// on disk, unlike FFImageLoading, which caches what it has loaded.
        /// </summary>
        async void load(UriImageSource source)
        {
            int thisLoad = ++loadCount;
            // A source that is not a UriImageSource, such as a file or stream source, raises
            // neither Success nor Error here, while FFImageLoading loads those too.
            if (source == null)
            {
                return;
            }
            Exception failure = null;
            for (int attempt = 0; attempt <= RetryCount; attempt++)
            {
                if (attempt > 0)
                {
                    await Task.Delay(RetryDelay);
                }
                try
                {
                    byte[] bytes = await client.GetByteArrayAsync(source.Uri);
                    SKImageInfo info = SKBitmap.DecodeBounds(bytes);
                    if (info.Width <= 0 || info.Height <= 0)
                    {
                        throw new FormatException("Not a picture: " + source.Uri);
                    }
                    var information = new ImageInformation { OriginalWidth = info.Width, OriginalHeight = info.Height };
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (thisLoad == loadCount)
                        {
                            Success?.Invoke(this, new CachedImageEvents.SuccessEventArgs(information));
                        }
                    });
                    return;
                }
                catch (Exception e)
                {
                    failure = e;
                }
            }
            Device.BeginInvokeOnMainThread(() =>
            {
                if (thisLoad == loadCount)
                {
                    Error?.Invoke(this, new CachedImageEvents.ErrorEventArgs(failure));
                }
            });
        }
    }

    public static class CachedImageEvents
    {
        public class SuccessEventArgs : EventArgs
        {
            public SuccessEventArgs(ImageInformation imageInformation)
            {
                ImageInformation = imageInformation;
            }

            public ImageInformation ImageInformation { get; }
        }

        public class ErrorEventArgs : EventArgs
        {
            public ErrorEventArgs(Exception exception)
            {
                Exception = exception;
            }

            public Exception Exception { get; }
        }
    }
}

namespace FFImageLoading.Work
{
    public class ImageInformation
    {
        public int OriginalWidth { get; set; }
        public int OriginalHeight { get; set; }
    }

    public interface ITransformation
    {
    }
}
