/*
 * Shows one image from a URL at full width inside a pinch-to-zoom container that can scroll. The
 * image starts in a 4:3 box sized from the screen width, and once it loads, the success handler
 * resizes it to the image's own proportions. While this page appears, a message turns off the
 * drawer swipe gesture handled by MasterDetailController.
 */
using Xamarin.Forms;
using FFImageLoading.Forms;

namespace Quaveno
{
    public class FullImagePage : ContentPage
    {
        private CachedImage coverImage;
        private int screenWidth;

        public FullImagePage(string url)
        {
            screenWidth = GetHeightWidthHelper.pxToDp(GetHeightWidthHelper.getScreenWidth());

            // Before loading, the box is 4:3: a width of 360 dp gives a height of 270 dp.
            coverImage = new CachedImage()
            {
                BackgroundColor = Color.FromHex("efefef"),
                Source = url,
                Aspect = Aspect.AspectFill,
                WidthRequest = screenWidth,
                HeightRequest = screenWidth * 3.0 / 4.0,
                DownsampleToViewSize = true,
                DownsampleUseDipUnits = true,
                FadeAnimationEnabled = true,
                RetryDelay = 4000,
                RetryCount = 2,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                LoadingPlaceholder = Device.OnPlatform("images/noimg.png", "ic_loading.png", null),
                ErrorPlaceholder = Device.OnPlatform("images/noimg.png", "ic_error.png", null)
            };

            coverImage.Success += onImageLoadSuccess;

            Content = new ScrollView
            {
                Content = new PinchToZoomContainer()
                {
                    Content = coverImage
                }
            };
        }

        /// <summary>
        /// The new height is the width times the original height over the original width. The
        /// double cast stops integer division, which would turn 1200/1600 into 0; with a 360 dp
        /// width that image gets 270 dp. Unsubscribing keeps later loads from resizing it again.
        /// </summary>
        void onImageLoadSuccess(object sender, FFImageLoading.Forms.CachedImageEvents.SuccessEventArgs e)
        {
            int imageHeight = e.ImageInformation.OriginalHeight;
            int imageWidth = e.ImageInformation.OriginalWidth;
            double height = (screenWidth * (imageHeight / ((double)imageWidth)));
            coverImage.HeightRequest = height;
            coverImage.Success -= onImageLoadSuccess;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            MessagingCenter.Send("false", "IsGestureEnabled_False");
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
    }
}
