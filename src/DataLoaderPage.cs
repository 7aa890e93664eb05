/*
 * Runs the startup download chain: it fetches categories, banners, Facebook media, Twitter media,
 * latest news and breaking news one request at a time, caches each result through DatabaseHelper,
 * then replaces the app's main page with a MasterDetailController built from all six results. The
 * selectedApi field is the shared state that ties it together. getData, or initUi for the first
 * and retried requests, sets it before each request, and onFinished reads it to decide how to
 * parse the response and which step comes next. A failed step shows an error screen whose retry
 * button restarts from the step that failed.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Newtonsoft.Json;

namespace Quaveno
{
    /// <summary>
    /// Acts as the IGetResponseListener for every request it starts, so GetResponseController
    /// reports back through onStarted and onFinished on this page.
    /// </summary>
    public class DataLoaderPage : ContentPage, IGetResponseListener
    {
        private static string TAG = "DataLoaderPage";
        private ActivityIndicator loadingIndicator;
        private Button reloadButton;
        private Label loadingMessage;

        /// <summary>
        /// Declaration order is not the request order; onFinished moves through Category, Banner,
        /// Facebook, Twitter, LatestNews and then BreakingNews.
        /// </summary>
        enum Api
        {
            Category, Banner, LatestNews, Facebook, Twitter, BreakingNews
        };

        /// <summary>
        /// The step whose response is awaited. Because onFinished routes by this field alone, only
        /// one request may be outstanding at a time; the chain keeps that rule by starting each
        /// request only after the previous one succeeded.
        /// </summary>
        private Api selectedApi;
        /// <summary>
        /// Results are kept across steps, also after an error and retry, and are handed together to
        /// MasterDetailController at the end.
        /// </summary>
        private List<Category> categoryList;
        private List<BannerImage> bannerList;
        private List<News> latestNewsList;
        private List<News> breakingNewsList;
        private string facebookMedia;
        private string twitterMedia;

        /// <summary>
        /// Local cache written by the insert...IntoDb helpers after each successful step.
        /// </summary>
        private DatabaseHelper dbHelper;

        /// <summary>
        /// Starts at the Category step; initUi shows the loading screen and sends the first request
        /// from the constructor.
        /// </summary>
        public DataLoaderPage()
        {
            BackgroundColor = Color.FromHex("E8E8E8");
            selectedApi = Api.Category;
            categoryList = new List<Category>();
            bannerList = new List<BannerImage>();
            latestNewsList = new List<News>();
            breakingNewsList = new List<News>();
            dbHelper = new DatabaseHelper();
            initUi();
        }

        /// <summary>
        /// Builds the loading screen and requests the URL for the current selectedApi. It runs at
        /// construction and again on retry. Because selectedApi still holds the step last
        /// attempted, a retry resumes there rather than from Category. For example, if the Twitter
        /// step fails, retry requests Twitter again and, on success, continues to LatestNews with
        /// the earlier categories, banners and Facebook media still held in fields.
        /// </summary>
        private void initUi()
        {
            loadingIndicator = new ActivityIndicator
            {
                Color = Color.FromHex("0789C0"),
                IsVisible = true,
                IsRunning = true,
                IsEnabled = true,
                HeightRequest = 32
            };

            loadingMessage = new Label()
            {
                Text = "Loading...",
                TextColor = Color.FromHex("0789C0"),
                FontSize = 16,
                IsVisible = true
            };
            BackgroundColor = Color.White;
            // Replaces any error screen shown before, so after a retry the indicator and message
            // are visible again.
            Content = new StackLayout
            {
                Spacing = 16,
                Orientation = StackOrientation.Vertical,
                Children = { loadingIndicator, loadingMessage },
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            // With no network the request is not attempted and the no-internet screen is shown
            // instead.
            if (NetworkConnectionHelper.isNetworkAvailable())
            {
                HttpServerConnectorDto httpServerConnectorDto = new HttpServerConnectorDto();
                switch (selectedApi)
                {
                    case Api.Category:
                        httpServerConnectorDto.urlToConnect = ApiConstants.URL_CATEGORY;
                        break;
                    case Api.Banner:
                        httpServerConnectorDto.urlToConnect = ApiConstants.URL_BANNER;
                        break;
                    case Api.Facebook:
                        httpServerConnectorDto.urlToConnect = ApiConstants.URL_FACEBOOK;
                        break;
                    case Api.Twitter:
                        httpServerConnectorDto.urlToConnect = ApiConstants.URL_TWITTER;
                        break;
                    case Api.LatestNews:
                        httpServerConnectorDto.urlToConnect = ApiConstants.URL_LATEST_NEWS;
                        break;
                    case Api.BreakingNews:
                        httpServerConnectorDto.urlToConnect = ApiConstants.URL_BREAKING_NEWS;
                        break;            
                }      
                // This page is passed as the listener, so the response comes back through
                // onFinished.
                GetResponseController responseController = new GetResponseController(httpServerConnectorDto, this);
                responseController.connectWithServer();
            }
            else
            {
                noNetworkErrorUi();
            }
        }

        /// <summary>
        /// Disabling the button during the animation keeps a second tap from starting another
        /// request while the first is pending, which would break the one-request rule that
        /// selectedApi depends on. ScaleTo brings the scale to 1.2, then RelScaleTo adds 0.2,
        /// ending at 1.4, before initUi swaps the error screen for the loading screen.
        /// </summary>
        async void onReloadButtonClicked(object sender, EventArgs e)
        {
            reloadButton.IsEnabled = false;
            await reloadButton.ScaleTo(1.2, 250, Easing.BounceOut);
            await reloadButton.RelScaleTo(0.2, 250, Easing.BounceIn);
            initUi();
            reloadButton.IsEnabled = true;
        }

        /// <summary>
        /// Listener callback that turns the activity indicator on.
        /// </summary>
        public void onStarted()
        {
            showLoading();
        }

        /// <summary>
        /// Handles a response for the step in selectedApi. Each case deserializes the body into
        /// that step's response type, requires a status equal to "success" ignoring case, stores
        /// the data in its field, caches it, and calls getData for the next step. A null parse
        /// result, any other status, or any exception thrown while parsing, checking or caching
        /// leads to the server error screen, where the chain stops until retry.
        /// </summary>
        public void onFinished(string response)
        {
            switch (selectedApi)
            {
                case Api.Category:
                    try
                    {
                        CategoryResponse categoryResponse = JsonConvert.DeserializeObject<CategoryResponse>(response);
                        if (categoryResponse != null)
                        {
                            // ToLower lets "Success" or "SUCCESS" pass; a missing status makes
                            // ToLower throw, and the catch below turns that into the server error
                            // screen.
                            if (categoryResponse.status.ToLower().Equals("success"))
                            {
                                categoryList = categoryResponse.data;
                                insertCategoryIntoDb(categoryList);
                                getData(Api.Banner);
                            }
                            else
                            {
                                serverErrorUi();
                            }
                        }
                        else
                        {
                            serverErrorUi();
                        }
                    }
                    catch (Exception)
                    {
                        serverErrorUi();
                    }
                    break;
                case Api.Banner:
                    try
                    {
                        BannerImageResponse bannerImageResponse = JsonConvert.DeserializeObject<BannerImageResponse>(response);
                        if (bannerImageResponse != null)
                        {
                            if (bannerImageResponse.status.ToLower().Equals("success"))
                            {
                                bannerList = bannerImageResponse.data;
                                insertBannerIntoDb(bannerList);
                                getData(Api.Facebook);
                            }
                            else
                            {
                                serverErrorUi();
                            }
                        }
                        else
                        {
                            serverErrorUi();
                        }
                    }
                    catch (Exception)
                    {
                        serverErrorUi();
                    }
                    break;
                case Api.Facebook:
                    try
                    {
                        // Facebook and Twitter share SocialMediaResponse, whose data is a single
                        // string rather than a list.
                        SocialMediaResponse socialMediaResponse = JsonConvert.DeserializeObject<SocialMediaResponse>(response);
                        if (socialMediaResponse != null)
                        {
                            if (socialMediaResponse.status.ToLower().Equals("success"))
                            {
                                facebookMedia = socialMediaResponse.data;
                                insertFacebookMediaIntoDb(facebookMedia);
                                getData(Api.Twitter);
                            }
                            else
                            {
                                serverErrorUi();
                            }
                        }
                        else
                        {
                            serverErrorUi();
                        }
                    }
                    catch (Exception)
                    {
                        serverErrorUi();
                    }
                    break;
                case Api.Twitter:
                    try
                    {
                        SocialMediaResponse socialMediaResponse = JsonConvert.DeserializeObject<SocialMediaResponse>(response);
                        if (socialMediaResponse != null)
                        {
                            if (socialMediaResponse.status.ToLower().Equals("success"))
                            {
                                twitterMedia = socialMediaResponse.data;
                                insertTwitterMediaIntoDb(twitterMedia);
                                getData(Api.LatestNews);
                            }
                            else
                            {
                                serverErrorUi();
                            }
                        }
                        else
                        {
                            serverErrorUi();
                        }
                    }
                    catch (Exception)
                    {
                        serverErrorUi();
                    }
                    break;
                case Api.LatestNews:
                    loadingMessage.IsVisible = true;
                    try
                    {
                        NewsResponse newsResponse = JsonConvert.DeserializeObject<NewsResponse>(response);
                        if (newsResponse != null)
                        {
                            if (newsResponse.status.ToLower().Equals("success"))
                            {
                                // As in the other steps, the next request starts once this
                                // step's list and cache are filled.
                                latestNewsList = newsResponse.data;
                                insertLatestNewsIntoDb(latestNewsList);

                                getData(Api.BreakingNews);
                            }
                            else
                            {
                                serverErrorUi();
                            }
                        }
                        else
                        {
                            serverErrorUi();
                        }
                    }
                    catch (Exception)
                    {
                        serverErrorUi();
                    }
                    break;
                case Api.BreakingNews:
                    try
                    {
                        // The breaking news response holds four separate News fields instead of a
                        // list.
                        BreakingNewsResponse breakingNewsResponse = JsonConvert.DeserializeObject<BreakingNewsResponse>(response);
                        if (breakingNewsResponse != null)
                        {
                            if (breakingNewsResponse.status.ToLower().Equals("success"))
                            {
                                // Each non-null field is appended in a fixed order, so this step
                                // adds zero to four items; for instance, with only breakingnews
                                // and bannernewstwo present it adds those two in that order.
                                if (breakingNewsResponse.breakingnews != null)
                                {
                                    breakingNewsList.Add(breakingNewsResponse.breakingnews);
                                }
                                if (breakingNewsResponse.bannernewsone != null)
                                {
                                    breakingNewsList.Add(breakingNewsResponse.bannernewsone);
                                }
                                if (breakingNewsResponse.bannernewstwo != null)
                                {
                                    breakingNewsList.Add(breakingNewsResponse.bannernewstwo);
                                }
                                if (breakingNewsResponse.bannernewsthree != null)
                                {
                                    breakingNewsList.Add(breakingNewsResponse.bannernewsthree);
                                }

                                // Replacing the application's main page ends the chain: this page
                                // is no longer shown and all six results move to
                                // MasterDetailController.
                                Application.Current.MainPage = new MasterDetailController(categoryList, bannerList, facebookMedia, twitterMedia, latestNewsList, breakingNewsList);

                            }
                            else
                            {
                                serverErrorUi();
                            }
                        }
                        else
                        {
                            serverErrorUi();
                        }
                    }
                    catch (Exception)
                    {
                        serverErrorUi();
                    }
                    break;
            }
        }

        /// <summary>
        /// Records the step before sending its request so that onFinished, called back on this page
        /// as listener, parses the response as the right type. It maps steps to URLs the same way
        /// initUi does, so a new step needs a case in both switches.
        /// </summary>
        private void getData(Api selectedApi)
        {
            this.selectedApi = selectedApi;

            // A lost connection mid-chain shows the no-internet screen; selectedApi already names
            // this step, so retry picks up here.
            if (NetworkConnectionHelper.isNetworkAvailable())
            {
                HttpServerConnectorDto httpServerConnectorDto = new HttpServerConnectorDto();
                switch (selectedApi)
                {
                    case Api.Category:
                        httpServerConnectorDto.urlToConnect = ApiConstants.URL_CATEGORY;
                        break;
                    case Api.Banner:
                        httpServerConnectorDto.urlToConnect = ApiConstants.URL_BANNER;
                        break;
                    case Api.Facebook:
                        httpServerConnectorDto.urlToConnect = ApiConstants.URL_FACEBOOK;
                        break;
                    case Api.Twitter:
                        httpServerConnectorDto.urlToConnect = ApiConstants.URL_TWITTER;
                        break;
                    case Api.LatestNews:
                        httpServerConnectorDto.urlToConnect = ApiConstants.URL_LATEST_NEWS;
                        break;
                    case Api.BreakingNews:
                        httpServerConnectorDto.urlToConnect = ApiConstants.URL_BREAKING_NEWS;
                        break;
                }
                GetResponseController responseController = new GetResponseController(httpServerConnectorDto, this);
                responseController.connectWithServer();
            }
            else
            {
                noNetworkErrorUi();
            }
        }

        private void showLoading()
        {
            loadingIndicator.IsEnabled = true;
            loadingIndicator.IsVisible = true;
            loadingIndicator.IsRunning = true;
        }

        private void dismissLoading()
        {
            loadingIndicator.IsEnabled = false;
            loadingIndicator.IsVisible = false;
            loadingIndicator.IsRunning = false;
        }

        /// <summary>
        /// Device.OnPlatform takes the iOS, Android and Windows Phone values in that order, so the
        /// image has no source on Windows Phone.
        /// </summary>
        private void noNetworkErrorUi()
        {
            var noInternetImage = new Image
            {
                Source = Device.OnPlatform("images/no_internet.png", "ic_no_internet.png", null),
                Aspect = Aspect.AspectFit,
                HeightRequest = 50,
                WidthRequest = 50,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            initErrorUi("No internet connection.", noInternetImage);
        }

        private void serverErrorUi()
        {
            var serverErrorImage = new Image
            {
                Source = Device.OnPlatform("images/ic_server_error.png", "ic_server_error.png", null),
                Aspect = Aspect.AspectFit,
                HeightRequest = 50,
                WidthRequest = 50,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            initErrorUi("Error loading data from server.", serverErrorImage);
        }

        /// <summary>
        /// Replaces the whole page content, removing the loading indicator and message. A new
        /// reloadButton is created each time with one Clicked handler, so the field always points
        /// at the button on screen.
        /// </summary>
        private void initErrorUi(string errMessage, Image errImage)
        {
            reloadButton = new Button
            {
                Text = "RETRY",
                BorderRadius = 0,
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("0789C0"),
                HorizontalOptions = LayoutOptions.Center
            };
            var buttonLayout = new StackLayout()
            {
                Padding = new Thickness(0, 100, 0, 0),
                Children = { reloadButton }
            };

            reloadButton.Clicked += onReloadButtonClicked;
            var stackLayout = new StackLayout
            {
                Children =
                {
                    errImage,
                    new Label { HorizontalTextAlignment = TextAlignment.Center,TextColor = Color.FromHex("#212121"),Text = errMessage,},
                    buttonLayout
                },
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Content = stackLayout;
        }

        /// <summary>
        /// Replaces the cached categories with the downloaded tree flattened to two levels. A
        /// category with children is stored with hasChild true and no parentId. Each child is
        /// stored with hasChild false and parentId set to that category's id; children of children
        /// are not read. For example, category "5" with children "7" and "8" gives three rows: 5
        /// (hasChild, no parent), 7 (parent 5) and 8 (parent 5).
        /// </summary>
        private void insertCategoryIntoDb(List<Category> categoryList)
        {
            // Truncating when rows exist clears the previous download, so the table ends with just
            // the new set.
            if (!dbHelper.isCategoryTableEmpty())
            {
                dbHelper.truncateCategoryTable();
            }
            foreach (Category category in categoryList)
            {
                // A null child list makes Count throw; the exception reaches the catch in
                // onFinished and shows the server error screen.
                if (category.child.Count > 0)
                {
                    //parent with child
                    Category parentCategory = new Category
                    {
                        id = category.id,
                        slug = category.slug,
                        term_id = category.term_id,
                        nepalias_en = category.nepalias_en,
                        hasChild = true,
                        parentId = null
                    };

                    // Entries with an empty name are left out, but this check does not stop the
                    // children below from being stored.
                    if (!string.IsNullOrEmpty(parentCategory.nepalias_en))
                    {
                        dbHelper.insertIntoCategoryTable(parentCategory);
                    }

                    foreach (Category subCategory in category.child)
                    {
                        Category childCategory = new Category()
                        {
                            id = subCategory.id,
                            slug = subCategory.slug,
                            term_id = subCategory.term_id,
                            nepalias_en = subCategory.nepalias_en,
                            hasChild = false,
                            parentId = category.id
                        };

                        // A child needs both a non-empty parent id and a name to be stored.
                        if (!string.IsNullOrEmpty(childCategory.parentId) && !string.IsNullOrEmpty(childCategory.nepalias_en))
                        {
                            dbHelper.insertIntoCategoryTable(childCategory);
                        }
                    }
                }
                else
                {
                    //parent without child
                    Category leafCategory = new Category
                    {
                        id = category.id,
                        slug = category.slug,
                        term_id = category.term_id,
                        nepalias_en = category.nepalias_en,
                        hasChild = false,
                        parentId = null
                    };
                    if (!string.IsNullOrEmpty(leafCategory.nepalias_en))
                    {
                        dbHelper.insertIntoCategoryTable(leafCategory);
                    }
                }
            }
        }

        /// <summary>
        /// Same clear-then-insert pattern as categories, one row per News item; an empty list
        /// leaves the table empty.
        /// </summary>
        private void insertLatestNewsIntoDb(List<News> latestNewsList)
        {
            if (!dbHelper.isNewsTableEmpty())
            {
                dbHelper.truncateNewsTable();
            }
            foreach (News news in latestNewsList)
            {
                dbHelper.insertIntoNewsTable(news);
            }
        }

        /// <summary>
        /// Does not clear the table, so it appends next to the Facebook row. This depends on the
        /// Facebook step running just before and truncating, which leaves the table with those two
        /// rows.
        /// </summary>
        private void insertTwitterMediaIntoDb(String twitterMedia)
        {
            dbHelper.insertIntoSocialMediaTable(twitterMedia);
        }

        /// <summary>
        /// Clears social media rows from the last run before inserting, which the Twitter step that
        /// follows relies on.
        /// </summary>
        private void insertFacebookMediaIntoDb(String facebookMedia)
        {
            if (!dbHelper.isSocialMediaTableEmpty())
            {
                dbHelper.truncateSocialMediaTable();
            }
            dbHelper.insertIntoSocialMediaTable(facebookMedia);
        }

        /// <summary>
        /// Clear-then-insert for banners, one row per BannerImage.
        /// </summary>
        private void insertBannerIntoDb(List<BannerImage> bannerList)
        {
            if (!dbHelper.isBannerTableEmpty())
            {
                dbHelper.truncateBannerTable();
            }
            foreach (BannerImage bannerImage in bannerList)
            {
                dbHelper.insertIntoBannerTable(bannerImage);
            }
        }
    }
}
