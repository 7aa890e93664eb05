/*
 * Shows a list of banner images as a swipeable carousel, one page per item with the image on top
 * and its name below, inside a scroll view. The constructor stores the screen width converted by
 * GetHeightWidthHelper.pxToDp, builds the page template, fills the pages from the list and opens
 * at the given index. Each image is sized to that width, and its height follows the loaded
 * picture's aspect ratio. The page sends one MessagingCenter message on appearing and a paired one
 * on disappearing.
 */
using System.Collections.Generic;
using CarouselView.FormsPlugin.Abstractions;
using Xamarin.Forms;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace Quaveno
{
    public class BannerFullImagePage : CarouselPage
    {
        string TAG = "BannerFullImagePage";
        /// <summary>
        /// Width in the units returned by pxToDp, set once in the constructor; the template and
        /// both image callbacks read it, so it must be set before setItemTemplate.
        /// </summary>
        int screenWidth;
        public BannerFullImagePage(List<BannerImage> bannerList, int position)
        {
            screenWidth = GetHeightWidthHelper.pxToDp(GetHeightWidthHelper.getScreenWidth());
            // The template is set before ItemsSource so that every generated page uses it.
            setItemTemplate();
            ItemsSource = bannerList;
            // position must be a valid index into bannerList; an out-of-range value throws here.
            CurrentPage = this.Children[position];
        }

        void setItemTemplate()
        {
            ItemTemplate = new DataTemplate(() =>
            {
                // Device.OnPlatform takes the iOS, Android and Windows Phone values in that order,
                // so the third platform gets no placeholder.
                CachedImage coverImage = new CachedImage
                {
                    BackgroundColor = Color.FromHex("efefef"),
                    Aspect = Aspect.AspectFill,
                    WidthRequest = screenWidth,
                    DownsampleToViewSize = true,
                    DownsampleUseDipUnits = true,
                    FadeAnimationEnabled = true,
                    RetryDelay = 4000,
                    RetryCount = 2,

                    LoadingPlaceholder = Device.OnPlatform("images/noimg.png", "ic_loading.png", null),
                    ErrorPlaceholder = Device.OnPlatform("images/noimg.png", "ic_error.png", null)
                };
                // The image comes from each item's image property, and the label below binds to
                // its name property.
                coverImage.SetBinding(CachedImage.SourceProperty, "image");
                coverImage.Success += (sender, arg) =>
                {
                    int height = arg.ImageInformation.OriginalHeight;
                    int width = arg.ImageInformation.OriginalWidth;

                    // Keeps the picture's ratio at screen width, e.g. a 1200x800 image on a 360
                    // screen gets 360 * (800 / 1200) = 240.
                    double calculatedHeight = screenWidth * ((double)height / width);
                    coverImage.WidthRequest = screenWidth;
                    coverImage.HeightRequest = calculatedHeight;
                };
                coverImage.Error += (object sender, FFImageLoading.Forms.CachedImageEvents.ErrorEventArgs args) =>
                {
                    // A picture that fails to load keeps a 4:3 height, e.g. 270 for 360.
                    coverImage.HeightRequest = screenWidth * 0.75;
                };
                Label nameLabel = new Label
                {
                    TextColor = Color.Black,
                    FontSize = 18,
                };
                nameLabel.SetBinding(Label.TextProperty, "name");
                var imageAndLabelStackLayout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Children = {
                        coverImage,
                        new StackLayout
                        {
                            Children={nameLabel},
                            Padding= new Thickness(8,0)
                        },
                    }
                };
                return new ContentPage
                {
                    Content = new ScrollView
                    {
                        Content = imageAndLabelStackLayout
                    },

                };
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Sent on every appearance; OnDisappearing sends the matching IsGestureEnabled_True
            // message, so the two must stay paired.
            MessagingCenter.Send<string>("false", "IsGestureEnabled_False");
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Send<string>("true", "IsGestureEnabled_True");
        }
    }
}
