/*
 * Checks a cold start end to end. The loading screen shows first, then the dashboard with the
 * toolbar links, banners and latest stories. The local database must then hold every feed the
 * loader fetched, in the server's order.
 */
using System.Linq;
using Quaveno;
using Xunit;

namespace NewsApp.Tests
{
    public class StartTests
    {
        [Fact]
        public void Start_stores_every_feed_then_shows_drawer_and_dashboard()
        {
            using var app = new AppDriver();
            // The constructor has already run the loop until idle, yet the loading screen must
            // still be showing before Started waits for the dashboard.
            Assert.Contains("Loading...", app.Screen);
            string screen = app.Started();

            Assert.Contains("toolbar: Facebook | Twitter", screen);
            Assert.Contains("Election day", screen);
            Assert.Contains("- Health story 3 |", screen);
            Assert.IsType<NavigationDrawerPage>(app.Controller.Master);
            using var db = app.Database();
            // Ten latest stories are stored on the first start.
            Assert.Equal(10, db.Table<News>().Count());
            Assert.Equal(new[] { "Election day", "Cup final", "Film festival" }, db.Table<BannerImage>().ToList().Select(b => b.name));
            Assert.Equal(new[] { "https://www.facebook.com/example.news", "https://twitter.com/example.news" }, db.Table<SocialMediaResponse>().ToList().Select(s => s.data));
            // The tree is flattened: a parent marked hasChild, each sub-category pointing at it.
            var categories = db.Table<Category>().ToList();
            Assert.Equal(new[] { "News", "Politics", "Economy", "Sports", "Entertainment", "Music", "Film", "Technology", "Health" }, categories.Select(c => c.nepalias_en));
            Assert.True(categories.Single(c => c.nepalias_en == "News").hasChild);
            Assert.Equal("1", categories.Single(c => c.nepalias_en == "Economy").parentId);
            Assert.Null(categories.Single(c => c.nepalias_en == "Sports").parentId);
            Assert.False(categories.Single(c => c.nepalias_en == "Sports").hasChild);
        }
    }
}
