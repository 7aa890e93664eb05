/*
 * Two list cells that show a News item: a compact row with the image left of the text, and a card
 * with a wide image above the text. Each constructor chooses font sizes, image size and brief line
 * count by device idiom. It builds an FFImageLoading CachedImage plus title, brief and date
 * labels, and binds them to the item's coverimage, title, newsBrief and created properties.
 * OnBindingContextChanged then sets the same four values directly from a News context and ignores
 * any other context. Screen width comes from GetHeightWidthHelper in dp and sets the row's text
 * column width or the card's image height.
 */
using Xamarin.Forms;
using FFImageLoading.Forms;
using System.Collections.Generic;
using FFImageLoading.Transformations;
using FFImageLoading;
using FFImageLoading.Work;

namespace Quaveno
{
    /// <summary>
    /// Row cell: a fixed-size image in column 0 of a two-column grid, with title, brief and date
    /// stacked in column 1.
    /// </summary>
    public class NewsWithImageViewCell : ViewCell
    {
        CachedImage newsImage;
        CustomTruncLabel titleLabel;
        Label dateLabel;
        HtmlLabel newsBrief;
        public NewsWithImageViewCell()
        {
            // Image box in dp: 160 wide by 136 high on tablets, 120 by 100 on phones and every
            // other idiom.
            var imageHeight = 0;
            var imageWidth = 0;
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                imageHeight = 136;
                imageWidth = 160;
            }
            else
            {
                imageHeight = 100;
                imageWidth = 120;
            }

            // getScreenWidth returns pixels, so pxToDp converts the value before it is used as a
            // layout width.
            var screenWidth = GetHeightWidthHelper.pxToDp(GetHeightWidthHelper.getScreenWidth());

            var innerGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                ColumnSpacing = 12,
                Padding = new Thickness(8, 6, 8, 6)
            };

            innerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(imageWidth) });
            // Text column takes what is left of the screen after 16 of horizontal grid padding,
            // the image width and the 12 of column spacing. On a 360 dp phone this is
            // 360 - 16 - 120 - 12 = 212.
            innerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(screenWidth - 16 - imageWidth - 12) });

            // Fill stretches the picture to the box. Downsampling in dip units decodes the bitmap
            // near the view size, and a failed load is retried 4 times, 2000 ms apart. The
            // transformations run in list order, crop first and then corner rounding with radius
            // 10. Device.OnPlatform picks the iOS placeholder path first, the Android drawable
            // second, and none for Windows Phone.
            newsImage = new CachedImage()
            {
                HeightRequest = imageHeight,
                Aspect = Aspect.Fill,
                DownsampleToViewSize = true,
                DownsampleUseDipUnits = true,
                FadeAnimationEnabled = true,
                RetryCount = 4,
                RetryDelay = 2000,
                Transformations = new List<ITransformation>
                {
                    new CropTransformation(0,0,-500,4,3.6),
                    new RoundedTransformation(10),
                },             
                LoadingPlaceholder = Device.OnPlatform("images/noimg.png", "ic_loading.png", null),
                ErrorPlaceholder = Device.OnPlatform("images/noimg.png", "ic_error.png", null)
            };

            newsImage.SetBinding(CachedImage.SourceProperty, "coverimage");
            // The image takes row 0, column 0, whose width was fixed above to imageWidth.
            innerGrid.Children.Add(newsImage, 0, 0);

            var titleSize = 0;
            var briefSize = 0;
            var dateSize = 0;

            // Title, brief and date sizes are 19, 16 and 12 on tablets and 16, 14 and 10 on every
            // other idiom.
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                titleSize = 19;
                briefSize = 16;
                dateSize = 12;
            }
            else
            {
                titleSize = 16;
                briefSize = 14;
                dateSize = 10;
            }

            // Title: bold, at most two lines. On Android its renderer ends overflow with an
            // ellipsis and adds 5 px between lines.
            titleLabel = new CustomTruncLabel
            {
                FontSize = titleSize,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.FromHex("393939"),
                MaxLines = 2,
                FontAttributes = FontAttributes.Bold,
                lineSpacing = true,
            };
            titleLabel.SetBinding(Label.TextProperty, "title");

            dateLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.End,
                VerticalOptions = LayoutOptions.Start,
                FontSize = dateSize,
                TextColor = Color.FromHex("707070")
            };
            dateLabel.SetBinding(Label.TextProperty, "created");

            // EndAndExpand lets this stack take the leftover height of the label column, so the
            // date sits at the bottom of the row.
            var dateLayout = new StackLayout
            {
                Padding = new Thickness(0, 0, 0, 4),
                VerticalOptions = LayoutOptions.EndAndExpand,
                Children = {
                    dateLabel
                }
            };

            var briefTruncateLines = 0;
            // The brief gets one line on phones and two on tablets or any other idiom.
            if (Device.Idiom == TargetIdiom.Phone)
            {
                briefTruncateLines = 1;
            }
            else
            {
                briefTruncateLines = 2;
            }


            // On Android the HtmlLabel renderer parses this text as HTML and, with doEllipsize
            // set, ends it with an ellipsis after MaxLines lines; lineSpacing false leaves normal
            // spacing.
            newsBrief = new HtmlLabel
            {
                doTextClickable = false,
                doTruncate = true,
                MaxLines = briefTruncateLines,
                doEllipsize = true,
                FontSize = briefSize,
                TextColor = Color.FromHex("707070"),
                lineSpacing = false
            };
            newsBrief.SetBinding(Label.TextProperty, "newsBrief");

            var stackLayoutLabels = new StackLayout
            {
                Padding = new Thickness(0, 8, 4, 4),
                Spacing = 4,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children = {
                    titleLabel,
                    newsBrief,
                    dateLayout,                   
                }
            };
            // This overrides the CenterAndExpand from the initializer, so the label stack fills
            // the row height instead of centering.
            stackLayoutLabels.VerticalOptions = LayoutOptions.FillAndExpand;

            // The label stack goes into column 1, the width left over from the screen width.
            innerGrid.Children.Add(stackLayoutLabels, 1, 0);

            var cellWrapper = new StackLayout
            {
                Children = 
                {
                    innerGrid
                }
            };


            View = new ContentView
            {
                Content = innerGrid
            };
        }

        /// <summary>
        /// The four views are set directly from a News context. When the context is null or of
        /// another type the method returns early, so the views keep their previous values.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            var data = BindingContext as News;
            if (data == null)
            {
                return;
            }

            newsImage.Source = data.coverimage;
            titleLabel.Text = data.title;
            dateLabel.Text = data.created;
            newsBrief.Text = data.newsBrief;
        }
    }

    /// <summary>
    /// Card cell: an image spanning the width in its own padded stack, with title, brief and a
    /// right-aligned date below it.
    /// </summary>
    public class FirstViewCell : ViewCell
    {
        CachedImage newsImage;
        CustomTruncLabel titleLabel;
        Label dateLabel;
        HtmlLabel newsBrief;
        Label categoryLabel;
        public FirstViewCell()
        {
            // The screen width in dp sets the image height, so the image keeps the same shape on
            // every screen size.
            var screenWidth = GetHeightWidthHelper.pxToDp(GetHeightWidthHelper.getScreenWidth());
           
            // Height is 60% of the screen width, so a 360 dp screen gives 216. AspectFill fills
            // that box and crops what does not fit, keeping the picture's proportions. The efefef
            // background shows while the image loads. Retries, transformations and placeholders
            // match the row cell.
            newsImage = new CachedImage()
            {
                BackgroundColor = Color.FromHex("efefef"),
                HeightRequest = screenWidth * 0.6,
                Aspect = Aspect.AspectFill,
                DownsampleToViewSize = true,
                DownsampleUseDipUnits = true,
                FadeAnimationEnabled = true,
                RetryCount = 4,
                RetryDelay = 2000,
                Transformations = new List<ITransformation>
                {
                    new CropTransformation(0,0,-500,4,3.6),
                    new RoundedTransformation(10),
                },
                LoadingPlaceholder = Device.OnPlatform("images/noimg.png", "ic_loading.png", null),
                ErrorPlaceholder = Device.OnPlatform("images/noimg.png", "ic_error.png", null)
            };
            newsImage.SetBinding(CachedImage.SourceProperty, "coverimage");

            var titleSize = 0;
            var briefSize = 0;
            var dateSize = 0;

            // The same sizes as the row cell: 19, 16 and 12 on tablets, 16, 14 and 10 elsewhere.
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                titleSize = 19;
                briefSize = 16;
                dateSize = 12;
            }
            else
            {
                titleSize = 16;
                briefSize = 14;
                dateSize = 10;
            }

            titleLabel = new CustomTruncLabel
            {
                FontSize = titleSize,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.FromHex("393939"),
                MaxLines = 2,
                FontAttributes = FontAttributes.Bold,
                lineSpacing = true,
            };
            titleLabel.SetBinding(Label.TextProperty, "title");

            // Inside the horizontal dateLayout, EndAndExpand takes the spare width and pushes the
            // date to the right edge.
            dateLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.End,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                FontSize = dateSize,
                TextColor = Color.FromHex("707070"),
            };
            dateLabel.SetBinding(Label.TextProperty, "created");

            var dateLayout = new StackLayout
            {
                Padding = new Thickness(0, 0, 0, 4),
                Orientation = StackOrientation.Horizontal,
                Children = {
                    dateLabel
                }
            };

            // The brief gets one line on phones and two on any other idiom, as in the row cell.
            var briefTruncateLines = 0;
            if (Device.Idiom == TargetIdiom.Phone)
            {
                briefTruncateLines = 1;
            }
            else
            {
                briefTruncateLines = 2;
            }

            newsBrief = new HtmlLabel
            {
                doTextClickable = false,
                doTruncate = true,
                MaxLines = briefTruncateLines,
                doEllipsize = true,
                FontSize = briefSize,
                TextColor = Color.FromHex("707070"),
                lineSpacing = false
            };
            newsBrief.SetBinding(Label.TextProperty, "newsBrief");

            // Padding of 8 on the left and right lines the text up with the image padding above
            // it.
            var stackLayoutLabels = new StackLayout
            {
                Padding = new Thickness(8, 8, 8, 4),
                Spacing = 4,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children = {
                    titleLabel,
                    newsBrief,
                    dateLayout,
                    
                }
            };

            // The outer stack puts the padded image first and the labels below it. The image's
            // padding is 8 on the left, top and right, with none at the bottom, so the label
            // stack's own top padding sets the gap.
            var cellWrapper = new StackLayout
            {
                Children =
                {
                    new StackLayout
                    {
                        Padding = new Thickness(8, 8, 8, 0),
                        Children = 
                        {
                            newsImage
                        }
                    },
                    stackLayoutLabels
                }
            };


            View = new ContentView
            {
                Content = cellWrapper
            };
        }


        /// <summary>
        /// The four views are set directly from a News context. When the context is null or of
        /// another type the method returns early and the views are left unchanged.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            var data = BindingContext as News;
            if (data == null)
            {
                return;
            }

            newsImage.Source = data.coverimage;
            titleLabel.Text = data.title;
            dateLabel.Text = data.created;
            newsBrief.Text = data.newsBrief;
        }
    }
}
