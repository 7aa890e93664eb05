using System;
using System.Collections.Generic;
using System.Linq;
using CarouselView.FormsPlugin.Abstractions;
using Quaveno;
using Xamarin.Forms;
using Xunit;

namespace NewsApp.Tests
{
    /// <summary>
    /// The rules that the jobs rest on: error screens and RETRY, the window of related stories,
    /// the slider's order and the double back press.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// An app started on this address shows the server-error screen, as the first test checks.
        /// </summary>
        const string NoServer = "http://127.0.0.1:9/";

        [Fact]
        public void Loader_shows_server_error_and_retry_loads_again()
        {
            using var app = new AppDriver(NoServer);
            app.WaitFor("Error loading data from server.");
            ApiConstants.BASE_URL = AppDriver.ServerUrl;
            app.Run("tap RETRY");
            app.Started();
        }

        [Fact]
        public void Loader_offline_at_a_later_step_retries_that_step_only()
        {
            // With ++checks != 3, only the third network check answers offline. The first two
            // steps pass, and every later check, including the one behind RETRY, is online.
            int checks = 0;
            // Category and banner load; the network is gone when the Facebook step starts.
            using var app = new AppDriver(online: () => ++checks != 3);
            app.WaitFor("No internet connection.");
            Assert.Contains("[RETRY]", app.Screen);
            int[] categoryKeys = app.Database().Table<Category>().ToList().Select(c => c._id).ToArray();
            Assert.Equal(9, categoryKeys.Length);
            // The failed Facebook step has stored no social rows yet.
            Assert.Equal(0, app.Database().Table<SocialMediaResponse>().Count());

            app.Run("tap RETRY");
            app.Started();
            // The category keys are unchanged after RETRY, and the two social rows now exist. This
            // shows the retry resumed at the failed step.
            Assert.Equal(categoryKeys, app.Database().Table<Category>().ToList().Select(c => c._id));
            Assert.Equal(2, app.Database().Table<SocialMediaResponse>().Count());
        }

        [Fact]
        public void Category_page_error_offline_and_empty_screens()
        {
            using var app = new AppDriver();
            app.Started();
            app.Run("menu");
            app.Run("tap Technology");
            app.WaitFor("No news in this category.");

            app.Online = () => false;
            app.Run("menu");
            app.Run("tap Health");
            app.WaitFor("No internet connection.");
            app.Online = () => true;
            // After the offline screen, RETRY with NoServer must give the server-error screen, and
            // RETRY with the server restored must give the list.
            ApiConstants.BASE_URL = NoServer;
            app.Run("tap RETRY");
            app.WaitFor("Error loading data from server.");
            ApiConstants.BASE_URL = AppDriver.ServerUrl;
            app.Run("tap RETRY");
            app.WaitFor("- Health story 3 |");
            Assert.Contains("== DashboardPage", app.Run("back"));
        }

        [Fact]
        public void Related_stories_are_a_window_of_five_around_the_story_without_it()
        {
            using var app = new AppDriver();
            app.Started();
            app.Run("scroll");
            // The dashboard's latest list serves as the reference order for indices.
            var list = (IList<News>)AppDriver.Find<ListView>(app.Top).ItemsSource;
            int[] related(string title)
            {
                // The trailing bar matches the list row's text for the title. The page is kept
                // before going back so that its related list can be read afterwards.
                app.Run("tap " + title + " |");
                var page = (NewsContentPage)app.Top;
                app.Run("back");
                return ((IEnumerable<News>)AppDriver.Find<ListView>(page).ItemsSource).Select(n => list.IndexOf(n)).ToArray();
            }
            // Related stories form a window of five list indices, with the story itself left out,
            // shifted to stay inside 0 to 9. The story at index 1 gives 0 to 4 without 1, the one
            // at index 6 gives 4 to 8 without 6, and the one at index 8 is clipped to 5 to 9
            // without 8.
            Assert.Equal(new[] { 0, 2, 3, 4 }, related("Film story 3"));
            Assert.Equal(new[] { 4, 5, 7, 8 }, related("Sports story 24"));
            Assert.Equal(new[] { 5, 6, 7, 9 }, related("Sports story 22"));
        }

        [Fact]
        public void Slider_and_breaking_strip_turn_forth_and_back_every_five_seconds()
        {
            using var app = new AppDriver();
            app.Started();
            // A refresh gives the strip new stories; it still turns once every five seconds.
            app.Run("refresh");
            app.Phone.Loop.RunFor(TimeSpan.FromSeconds(0.5));
            var header = (View)AppDriver.Find<ListView>(app.Top).Header;
            var carousels = ((StackLayout)header).Children.OfType<CarouselViewControl>().ToArray();
            // Each handler adds to its own carousel's list, captured through seen.
            var positions = carousels.Select(c => new List<int>()).ToArray();
            for (int i = 0; i < carousels.Length; i++)
            {
                var seen = positions[i];
                carousels[i].PositionSelected += (sender, position) => seen.Add(position);
            }
            // Turns at 5, 10, 15 and 20 seconds give four positions. The sequence 1, 2, 1, 0 shows
            // that each carousel turns back after position 2 rather than wrapping to 0.
            app.Phone.Loop.RunFor(TimeSpan.FromSeconds(21));
            Assert.Equal(new[] { 1, 2, 1, 0 }, positions[0]);
            Assert.Equal(new[] { 1, 2, 1, 0 }, positions[1]);
        }

        [Fact]
        public void Back_twice_within_three_seconds_exits()
        {
            using var app = new AppDriver();
            app.Started();
            app.Run("back");
            Assert.False(app.Phone.Closed);
            // Waiting 3.5 seconds lets the first press lapse, so the second press only shows the
            // toast again.
            app.Phone.Loop.RunFor(TimeSpan.FromSeconds(3.5));
            app.Run("back");
            Assert.False(app.Phone.Closed);
            // Splitting on the toast text yields one more part than the number of times it
            // appears, so two toasts give three parts.
            Assert.Equal(2, app.Output.ToString().Split("toast: Press back button again to exit.").Length - 1);
            app.Run("back");
            Assert.True(app.Phone.Closed);
        }
    }
}
