/*
 * Supplies the plain row used for stories without a picture, and the selector that picks, per
 * story, between that row, the row with a picture and the lead row. The cell binds its three
 * labels by property name and also sets them directly whenever its binding context changes to a
 * News.
 */
using Xamarin.Forms;

namespace Quaveno
{
    /// <summary>
    /// List cell for a story without a picture: title, brief and date across the whole row.
    /// </summary>
    public class NewsViewCell : ViewCell
    {
        CustomTruncLabel titleLabel;
        Label dateLabel;
        HtmlLabel newsBrief;
        public NewsViewCell()
        {
            // Tablets get larger fonts and two lines of brief instead of one.
            bool isTablet = Device.Idiom == TargetIdiom.Tablet;

            titleLabel = new CustomTruncLabel
            {
                FontSize = isTablet ? 19 : 16,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.FromHex("393939"),
                MaxLines = 2,
                FontAttributes = FontAttributes.Bold,
                lineSpacing = true,
            };
            titleLabel.SetBinding(Label.TextProperty, "title");

            newsBrief = new HtmlLabel
            {
                doTextClickable = false,
                doTruncate = true,
                MaxLines = isTablet ? 2 : 1,
                doEllipsize = true,
                FontSize = isTablet ? 16 : 14,
                TextColor = Color.FromHex("707070"),
                lineSpacing = false
            };
            newsBrief.SetBinding(Label.TextProperty, "newsBrief");

            dateLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.End,
                FontSize = isTablet ? 12 : 10,
                TextColor = Color.FromHex("707070")
            };
            dateLabel.SetBinding(Label.TextProperty, "created");

            View = new StackLayout
            {
                Padding = new Thickness(8, 8, 8, 4),
                Spacing = 4,
                Children = {
                    titleLabel,
                    newsBrief,
                    dateLabel
                }
            };
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            var data = BindingContext as News;
            // A context that is not a News, null included, leaves the three texts as they were.
            if (data == null)
            {
                return;
            }

            titleLabel.Text = data.title;
            dateLabel.Text = data.created;
            newsBrief.Text = data.newsBrief;
        }
    }

    /// <summary>
    /// The story flagged isFirstPosition gets the lead cell, a story without a cover picture the
    /// plain cell and every other one the cell with its picture.
    /// </summary>
    public class NewsTemplateSelector : DataTemplateSelector
    {
        public DataTemplate firstNewsTemplate { get; set; }
        public DataTemplate imageNullTemplate { get; set; }
        public DataTemplate imageNotNullTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The direct cast throws InvalidCastException for any item that is not a News, so
            // ItemsSource must hold only stories.
            var news = (News)item;
            // The lead flag wins even when the story has no cover picture.
            if (news.isFirstPosition)
            {
                return firstNewsTemplate;
            }
            // A null and an empty coverimage both pick the plain cell.
            return string.IsNullOrEmpty(news.coverimage) ? imageNullTemplate : imageNotNullTemplate;
        }
    }
}
