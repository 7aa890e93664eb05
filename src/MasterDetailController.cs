/*
 * Hosts the main screen after loading: a category drawer as the master and a navigation page
 * starting on the dashboard as the detail. Drawer and dashboard pages talk to it through
 * MessagingCenter: tapped categories swap the detail page, and gesture messages turn the drawer
 * swipe on or off. Subscriptions are added in OnAppearing and removed in OnDisappearing. The
 * latest and breaking news lists it holds are updated through the OnRefreshListener callbacks, so
 * a rebuilt dashboard uses the newest data.
 */
using System.Collections.Generic;

using Xamarin.Forms;

namespace Quaveno
{
    public class MasterDetailController : MasterDetailPage, OnRefreshListener
    {
        private static string TAG = "MasterDetailController";
        /// <summary>
        /// Kept so that a "Dashboard Tapped" message can build a new DashboardPage with the same
        /// data; the two news lists change when the dashboard reports a refresh.
        /// </summary>
        List<News> latestNewsList, breakingNewsList;
        List<BannerImage> bannerList;
        string facebookMedia, twitterMedia;

        public MasterDetailController(List<Category> categoryList, List<BannerImage> bannerList, string facebookMedia, string twitterMedia, List<News> latestNews, List<News> breakingNews)
        {
            latestNewsList = latestNews;
            breakingNewsList = breakingNews;
            this.bannerList = bannerList;
            this.facebookMedia = facebookMedia;
            this.twitterMedia = twitterMedia;

            Icon = Device.OnPlatform("images/icon.png", "ic_launcher.png", null);

            // Stores true under the loadingComplete key of Application.Current.Properties.
            Application.Current.Properties["loadingComplete"] = true;
            MasterBehavior = MasterBehavior.Default;
            Master = new NavigationDrawerPage(categoryList);
            // The dashboard gets this page as its refresh listener.
            Detail = new NavigationPage(new DashboardPage(bannerList, latestNewsList,breakingNewsList, facebookMedia, twitterMedia, this))
            {
                BarBackgroundColor = Color.White,
                BarTextColor = Color.FromHex("0789C0"),
                Title = "Zalriza"
            };

            // These gesture subscriptions are registered again in OnAppearing, after
            // OnDisappearing removes them. The navigation subscriptions are made there alone, so
            // each time this page appears again, drawer taps still change the detail page.
            MessagingCenter.Subscribe<string>(this, "IsGestureEnabled_False", (arg) =>
                {
                    IsGestureEnabled = false;
                });

            MessagingCenter.Subscribe<string>(this, "IsGestureEnabled_True", (arg) =>
                {
                    IsGestureEnabled = true;
                });
            AppLog.writeLog(TAG, "end constructor");
        }

        /// <summary>
        /// Replaces the held list so the next dashboard rebuilt from "Dashboard Tapped" shows the
        /// refreshed items rather than those from startup.
        /// </summary>
        public void onBreakingNewsRefreshed(List<News> breakingNews)
        {
            breakingNewsList = breakingNews;
        }

        public void onLatestNewsRefreshed(List<News> latestNews)
        {
            latestNewsList = latestNews;
        }

        protected override void OnAppearing()
        {
            AppLog.writeLog(TAG, "onAppearing");
            base.OnAppearing();

            // The dashboard message comes from NewsByCategoryPage with a string argument that is
            // ignored; a new DashboardPage is built from the current fields.
            MessagingCenter.Subscribe<NewsByCategoryPage, string>(this, "Dashboard Tapped", (sender, arg) =>
            {
                Detail = new NavigationPage(new DashboardPage(bannerList, latestNewsList,breakingNewsList, facebookMedia, twitterMedia, this))
                {
                    BarBackgroundColor = Color.White,
                    BarTextColor = Color.FromHex("0789C0")
                };
                // Setting IsPresented to false closes the drawer after the detail page changes.
                IsPresented = false;
            });


            // Top-level and sub-category taps are handled alike, each opening a NewsByCategoryPage
            // for the tapped Category.
            MessagingCenter.Subscribe<NavigationDrawerPage, Category>(this, "newsType Tapped", (sender, category) =>
            {
                Detail = new NavigationPage(new NewsByCategoryPage(category))
                {
                    BarBackgroundColor = Color.White,
                    BarTextColor = Color.FromHex("0789C0")
                };
                IsPresented = false;
            });

            MessagingCenter.Subscribe<NavigationDrawerPage, Category>(this, "subNewsType Tapped", (sender, category) =>
            {
                Detail = new NavigationPage(new NewsByCategoryPage(category))
                {
                    BarBackgroundColor = Color.White,
                    BarTextColor = Color.FromHex("0789C0")
                };
                IsPresented = false;
            });

            MessagingCenter.Subscribe<string>(this, "IsGestureEnabled_False", (arg) =>
            {
                IsGestureEnabled = false;
            });

            MessagingCenter.Subscribe<string>(this, "IsGestureEnabled_True", (arg) =>
            {
                IsGestureEnabled = true;
            });
        }

        /// <summary>
        /// Removes all five subscriptions, matching OnAppearing, so a hidden page does not react to
        /// drawer, dashboard or gesture messages.
        /// </summary>
        protected override void OnDisappearing()
        {
            AppLog.writeLog(TAG, "onDisappearing");
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<NewsByCategoryPage, string>(this, "Dashboard Tapped");
            MessagingCenter.Unsubscribe<NavigationDrawerPage, Category>(this, "newsType Tapped");
            MessagingCenter.Unsubscribe<NavigationDrawerPage, Category>(this, "subNewsType Tapped");

            MessagingCenter.Unsubscribe<string>(this, "IsGestureEnabled_True");
            MessagingCenter.Unsubscribe<string>(this, "IsGestureEnabled_False");
        }
    }
}
