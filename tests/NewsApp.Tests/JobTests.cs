using System.Collections.Generic;
using System.Linq;
using Quaveno;
using Xamarin.Forms;
using Xunit;

namespace NewsApp.Tests
{
    /// <summary>
    /// One test a job of the app, each from the user's own actions.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void Dashboard_opens_stories_and_social_pages_and_refreshes()
        {
            using var app = new AppDriver();
            // Started asserts that the dashboard heading appears within ten seconds of loop time,
            // so everything after it runs on a loaded app.
            app.Started();
            // Tapping a title on the dashboard opens the story page, whose heading carries the
            // story's category.
            Assert.Contains("== NewsContentPage: Film", app.Run("tap Film story 3"));
            app.Run("back");
            // The breaking strip's story, with the stories around the first latest one.
            string screen = app.Run("tap Health story 3");
            Assert.Contains("== NewsContentPage: Health", screen);
            Assert.Contains("- Film story 3 |", screen);
            app.Run("back");
            // The two taps must leave adjacent browser lines, Facebook first, matching the social
            // links stored at start.
            app.Run("tap Facebook");
            app.Run("tap Twitter");
            Assert.Contains("browser: https://www.facebook.com/example.news\nbrowser: https://twitter.com/example.news", app.Output.ToString());

            // The smallest key is read before the refresh. If the ten start rows held keys 1 to 10
            // and the refresh wrote ten new rows as 11 to 20 without keeping the old ones, the
            // count below would be ten. Keeping the old rows as well would give nineteen.
            int firstKey = app.Database().Table<News>().Min(n => n._id);
            app.Run("refresh");
            // One second of loop time lets both refresh loads finish before their toasts are
            // checked. The breaking toast must come right before the latest one.
            app.Phone.Loop.RunFor(System.TimeSpan.FromSeconds(1));
            Assert.Contains("toast: Breaking news refreshed!!\ntoast: Latest news refreshed!!", app.Output.ToString());
            Assert.Equal(10, app.Database().Table<News>().Count(n => n._id > firstKey));

            // From here every network check answers offline, so the refresh shows the offline
            // message at once.
            app.Online = () => false;
            Assert.Contains("No internet connection.", app.Run("refresh"));
            // The message is expected to be gone within 2.5 seconds of loop time.
            app.Phone.Loop.RunFor(System.TimeSpan.FromSeconds(2.5));
            Assert.DoesNotContain("No internet connection.", app.Screen);

            // A dashboard with no latest stories still opens a breaking story, with none related.
            app.Controller.onLatestNewsRefreshed(new List<News>());
            // The dashboard is reached again through the drawer after the empty latest list was
            // handed to the controller. A breaking story must still open from it.
            app.Run("menu");
            app.Run("tap Sports");
            app.Run("tap Home");
            Assert.Contains("== NewsContentPage: Health", app.Run("tap Health story 3"));
        }

        [Fact]
        public void Drawer_opens_and_closes_sub_categories_and_highlights_the_chosen_one()
        {
            using var app = new AppDriver();
            app.Started();
            app.Run("menu");
            // Tapping a parent category toggles its sub-categories: the first tap shows Politics,
            // the second hides it, and the third shows it again.
            Assert.Contains("- Politics", app.Run("tap News"));
            Assert.DoesNotContain("- Politics", app.Run("tap News"));
            app.Run("tap News");
            // Choosing a sub-category opens its page and must close the drawer.
            Assert.Contains("== NewsByCategoryPage", app.Run("tap Politics"));
            Assert.False(app.Controller.IsPresented);
            app.WaitFor("- Politics story 3 |");
            // Looks up a label in the drawer by exact text. Sub-category rows carry a leading
            // dash, top-level ones do not.
            Label label(string text) => AppDriver.Find<Label>(app.Controller.Master, l => l.Text == text);
            Assert.Equal(Color.FromHex("0789C0"), label("- Politics").TextColor);

            app.Run("menu");
            app.Run("tap Sports");
            Assert.Equal(Color.FromHex("0789C0"), label("Sports").TextColor);
            // Choosing Sports moves the highlight to its row and turns Politics back to white, so
            // only the chosen row is coloured.
            Assert.Equal(Color.White, label("- Politics").TextColor);

            // Hidden and shown again, as behind another screen, the drawer still opens categories.
            app.Controller.SendDisappearing();
            app.Controller.SendAppearing();
            app.Run("menu");
            app.Run("tap Health");
            app.WaitFor("- Health story 3 |");
        }

        [Fact]
        public void Category_page_loads_ten_stories_a_scroll_up_to_its_total()
        {
            using var app = new AppDriver();
            app.Started();
            app.Run("menu");
            app.Run("tap Sports");
            // Opening the category page records the loading dialog in the output.
            Assert.Contains("progress dialog: Loading news...", app.Output.ToString());
            app.WaitFor("- Sports story 25 |");
            var list = AppDriver.Find<ListView>(app.Top);
            // Templates go by position: the first row uses FirstViewCell, and the second uses the
            // cell with an image.
            Assert.IsType<FirstViewCell>(list.TemplatedItems[0]);
            Assert.IsType<NewsWithImageViewCell>(list.TemplatedItems[1]);

            // Each round scrolls, gives the load half a second, scrolls again and waits for the
            // given story. With 25 Sports stories and ten per load, the third load brings the list
            // to all 25.
            foreach (string last in new[] { "- Sports story 16 |", "- Sports story 6 |", "- Sports story 1 |" })
            {
                app.Run("scroll");
                app.Phone.Loop.RunFor(System.TimeSpan.FromSeconds(0.5));
                app.Run("scroll");
                app.WaitFor(last);
            }
            // One more scroll past the total must add nothing and must not show the empty-category
            // message.
            app.Run("scroll");
            app.Phone.Loop.RunFor(System.TimeSpan.FromSeconds(0.5));
            Assert.Equal(25, ((IList<News>)list.ItemsSource).Count);
            Assert.DoesNotContain("No news in this category.", app.Screen);

            // A refresh drops the extra pages and leaves only the first ten stories.
            app.Run("refresh");
            app.Phone.Loop.RunFor(System.TimeSpan.FromSeconds(0.5));
            Assert.Contains("toast: News refreshed successfully.", app.Output.ToString());
            Assert.Equal(10, ((IList<News>)list.ItemsSource).Count);
            Assert.Contains("== DashboardPage", app.Run("tap Home"));
        }

        [Fact]
        public void Story_page_shows_the_story_shares_it_and_opens_related_stories()
        {
            using var app = new AppDriver();
            app.Started();
            string screen = app.Run("tap Film story 3");
            // The story page shows the cover picture, then the category, title, date and HTML body
            // in that order.
            Assert.Contains("[picture cover.png", screen);
            Assert.Contains("Film\nFilm story 3\nDecember 12, 2016\n<p>Film story 3, first paragraph.</p>", screen);
            Assert.Contains("- Health story 3 |", screen);
            Assert.Contains("- Economy story 3 |", screen);

            app.Run("tap Share");
            // Sharing sends the title followed by the story's link.
            Assert.Contains("share: Film story 3 https://news.example.com/story/39", app.Output.ToString());
            // Opening a related story from a story page must show it without listing itself among
            // its related stories. Economy story 3 stays in that list.
            screen = app.Run("tap Music story 3");
            Assert.Contains("== NewsContentPage: Music", screen);
            Assert.Contains("Music\nMusic story 3\nDecember 10, 2016", screen);
            Assert.DoesNotContain("- Music story 3 |", screen);
            Assert.Contains("- Economy story 3 |", screen);
            Assert.Contains("== FullImagePage", app.Run("tap picture"));
        }

        [Fact]
        public void Full_picture_takes_its_aspect_zooms_and_holds_the_drawer_swipe()
        {
            using var app = new AppDriver();
            app.Started();
            app.Run("tap Film story 3");
            app.Run("tap picture");
            // story.png is 1000x1500 px: at 360 dp wide it stands 540 high.
            app.WaitFor("[picture story.png, height 540]");
            Assert.False(app.Controller.IsGestureEnabled);
            // Starting from x2, a pinch by 0.25 would give 0.5, and the screen must then show no
            // zoom mark at all.
            Assert.Contains("(zoomed x2)", app.Run("pinch 2"));
            Assert.DoesNotContain("zoomed", app.Run("pinch 0.25"));
            app.Run("back");
            // Going back must turn the drawer swipe on again.
            Assert.True(app.Controller.IsGestureEnabled);
        }

        [Fact]
        public void Banner_pages_start_at_the_tapped_banner_and_hold_the_drawer_swipe()
        {
            using var app = new AppDriver();
            app.Started();
            // Cup final is the second banner stored at start. The slider turns every five seconds,
            // so seven seconds is enough to bring it into view.
            app.WaitFor("Cup final", 7);
            string screen = app.Run("tap Cup final");
            Assert.Contains("== BannerFullImagePage", screen);
            // banner2.png is 1000x500 px: 180 high at 360 dp.
            app.WaitFor("[picture banner2.png, height 180]");
            Assert.False(app.Controller.IsGestureEnabled);
            // Swiping moves the banner pages on to the third banner, Film festival.
            Assert.Contains("Film festival", app.Run("swipe"));
            Assert.Contains("== DashboardPage", app.Run("back"));
            Assert.True(app.Controller.IsGestureEnabled);
        }
    }
}
