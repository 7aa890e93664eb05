/*
 * Shows one story as the header of a list whose rows are the related stories. The constructor
 * stores the story, sets the title and a Share item, and then initUi builds the views from those
 * fields. Picking a related story pushes a new page of the same kind onto the same navigation
 * stack, so the reader can walk from story to story.
 */
using System.Collections.Generic;
using System.Linq;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace Quaveno
{
    /// <summary>
    /// One story: its category, cover picture, title, date and body, with the related stories
    /// listed below it. The picture opens full screen and Share hands on the title and link.
    /// </summary>
    public class NewsContentPage : ContentPage
    {
        private News news;
        private List<News> relatedNews;
        private string categoryName;

        public NewsContentPage(News news, List<News> relatedNews, string categoryName)
        {
            this.news = news;
            this.relatedNews = relatedNews;
            this.categoryName = categoryName;
            Title = categoryName;
            BackgroundColor = Color.White;

            var shareItem = new ToolbarItem
            {
                Text = "Share",
                Order = ToolbarItemOrder.Primary
            };
            // The handler uses the news argument captured here and shares this story's title and
            // url on two lines.
            shareItem.Clicked += (sender, e) => ShareContentHelper.ShareContent(news.title + "\n" + news.url);
            ToolbarItems.Add(shareItem);

            initUi();
        }

        void initUi()
        {
            // Screen width in layout units: 1080 pixels at a density of 3 give 360, so the cover
            // is 216 high, 0.6 of the width.
            int screenWidth = GetHeightWidthHelper.pxToDp(GetHeightWidthHelper.getScreenWidth());

            var categoryLabel = new Label
            {
                Text = categoryName,
                FontSize = 14,
                TextColor = Color.FromHex("0789C0")
            };

            // A story without a cover keeps this view but hides it, so the header starts at the
            // category name.
            var coverImage = new CachedImage
            {
                BackgroundColor = Color.FromHex("efefef"),
                Source = news.coverimage,
                Aspect = Aspect.AspectFill,
                HeightRequest = screenWidth * 0.6,
                IsVisible = !string.IsNullOrEmpty(news.coverimage),
                DownsampleToViewSize = true,
                DownsampleUseDipUnits = true,
                FadeAnimationEnabled = true,
                RetryDelay = 2000,
                RetryCount = 2,
                LoadingPlaceholder = Device.OnPlatform("images/noimg.png", "ic_loading.png", null),
                ErrorPlaceholder = Device.OnPlatform("images/noimg.png", "ic_error.png", null)
            };
            var onImageTap = new TapGestureRecognizer();
            // The full page is given news.image, a different field from the coverimage shown in
            // the header.
            onImageTap.Tapped += (sender, e) => Navigation.PushAsync(new FullImagePage(news.image));
            coverImage.GestureRecognizers.Add(onImageTap);

            var titleLabel = new Label
            {
                Text = news.title,
                FontSize = 20,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.FromHex("393939")
            };

            var dateLabel = new Label
            {
                Text = news.created,
                FontSize = 12,
                TextColor = Color.FromHex("707070")
            };

            var bodyLabel = new HtmlLabel
            {
                Text = news.body,
                FontSize = 16,
                TextColor = Color.FromHex("393939"),
                doTextClickable = true,
                lineSpacing = true
            };

            // With the story in the Header, the story and its related rows scroll as one;
            // RetainElement makes a cell for each item instead of reusing cells.
            var relatedListView = new ListView(ListViewCachingStrategy.RetainElement)
            {
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.Default,
                ItemTemplate = new NewsTemplateSelector
                {
                    imageNullTemplate = new DataTemplate(typeof(NewsViewCell)),
                    imageNotNullTemplate = new DataTemplate(typeof(NewsWithImageViewCell)),
                    firstNewsTemplate = new DataTemplate(typeof(FirstViewCell))
                },
                ItemsSource = relatedNews,
                Header = new StackLayout
                {
                    Spacing = 8,
                    Children = {
                        coverImage,
                        new StackLayout
                        {
                            Padding = new Thickness(8, 0),
                            Spacing = 8,
                            Children = { categoryLabel, titleLabel, dateLabel, bodyLabel }
                        }
                    }
                }
            };
            relatedListView.ItemSelected += (sender, e) =>
            {
                var selectedNews = e.SelectedItem as News;
                // Clearing the selection below raises ItemSelected again with null, which this
                // check passes over; it also lets the same row be picked again.
                if (selectedNews != null)
                {
                    // The next page gets this related list minus the story picked, compared by
                    // reference: with A, B and C listed, picking B opens B with A and C below it.
                    Navigation.PushAsync(new NewsContentPage(selectedNews, relatedNews.Where(n => n != selectedNews).ToList(), selectedNews.categoryName));
                }
                ((ListView)sender).SelectedItem = null;
            };

            Content = relatedListView;
        }

        /// <summary>
        /// This runs again each time the reader comes back to this page from one pushed above it.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Brings back the drawer swipe that the full picture page turns off.
            MessagingCenter.Send("true", "IsGestureEnabled_True");
        }
    }
}
