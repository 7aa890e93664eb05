/*
 * Builds a news dashboard page with a breaking-news strip and an image banner carousel above a
 * scrolling latest-news list. Both carousels advance every 5 seconds on their own timers, moving
 * back and forth between the ends. A pull-to-refresh first requests breaking news through
 * GetResponseController, and the page, as the response listener, receives each reply in
 * onFinished. The selectedApi field records which endpoint was asked, so onFinished knows how to
 * parse the reply; the breaking-news branch then requests latest news. Refreshed latest news
 * replaces the list, is written to the local database and is passed to the OnRefreshListener.
 * Pressing back once shows a toast, and a second press within 3 seconds leaves the page.
 */
using CarouselView.FormsPlugin.Abstractions;
using FFImageLoading.Forms;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Timers;
using Xamarin.Forms;

namespace Quaveno
{
	public class DashboardPage: ContentPage, IGetResponseListener
	{
		/// <summary>
		/// Tag passed to AppLog.writeLog by getFiveNews.
		/// </summary>
		private static string TAG = "DashboardPage";

		private double screenWidth;
		private ObservableCollection<BannerImage> bannerList;
		private ObservableCollection<News> newsList;
		private ObservableCollection<News> breakingNewsList;
		private CustomTimer sliderTimer;
		private CustomTimer breakingNewsTimer;
		/// <summary>
		/// Travel direction of the banner carousel for slide(): 0 moves to higher positions, 1
		/// moves back to lower ones.
		/// </summary>
		private int direction = 1;
		/// <summary>
		/// Same meaning as direction, used for the breaking-news carousel by slideBreakingNews().
		/// </summary>
		private int bnDirection = 1;
		private Timer timer;
		/// <summary>
		/// True only during the 3 seconds after a first back press; a second press in that window
		/// leaves the page.
		/// </summary>
		private bool canExit;
		private CarouselViewControl carouselView;
		private ActivityIndicator footerLoading;
		private ListView newsListView;
		private StackLayout noNetHeaderStack;
		private DataTemplate imageNullTemplate;
		private DataTemplate imageNotNullTemplate;
		private string facebookLink;
		private string twitterLink;
		private DatabaseHelper dbHelper;
		private CarouselViewControl breakingNewsCarouselView;
		/// <summary>
		/// Endpoint of the most recent request; onFinished switches on it to choose which response
		/// type to deserialize.
		/// </summary>
		private Api selectedApi;
		private OnRefreshListener listener;

		enum Api
		{
			LatestNews,
			BreakingNews
		}

		/// <summary>
		/// The lists are filled before initUi because the list and carousels bind to these
		/// collections, and initUi hides empty sections by their counts.
		/// </summary>
		public DashboardPage(List<BannerImage> bannerImageList, List<News>latestNewsList, List<News> breakingNews, 
			string fb, string twitter, OnRefreshListener listener)
		{
			Title = "Zalriza";

			bannerList = new ObservableCollection<BannerImage> ();
			breakingNewsList = new ObservableCollection<News> ();
			newsList = new ObservableCollection<News> ();
			this.listener = listener;
			facebookLink = fb;
			twitterLink = twitter;
			addToBannerList (bannerImageList);
			addToBreakingNewsList (breakingNews);
			addToNewsList (latestNewsList);
			addToolbarItems ();

			//call ui methods
			initUi ();

			// With one banner or none there is nothing to slide to, so no slider timer is made and
			// sliderTimer stays null.
			if (bannerList != null && bannerList.Count > 1) {
				sliderTimer = new CustomTimer (TimeSpan.FromMilliseconds (5000), slide);
				sliderTimer.Start ();
			}

			startBreakingNewsTimer ();
		}

		private void startBreakingNewsTimer(){
			// A refresh starts the strip again: the timer it had stops first, so it still turns once every 5 s.
			if (breakingNewsTimer != null) {
				breakingNewsTimer.Stop ();
			}
			if (breakingNewsList != null && breakingNewsList.Count > 1) {
				breakingNewsTimer = new CustomTimer (TimeSpan.FromMilliseconds (5000), slideBreakingNews);
				breakingNewsTimer.Start ();
			}
		}

		/// <summary>
		/// Each input item is copied into a new News, so the caller's objects are not changed. A
		/// created value that already contains a letter is kept as it is; only letter-free values
		/// go through DateConverter. newsBrief is the body passed through
		/// ReplaceHtmlTagsHelper.removeNewLine.
		/// </summary>
		private void addToBreakingNewsList(List<News> breakingNews){

			foreach (News news in breakingNews) {
				string createdAt = "";
				bool containsLetter = Regex.IsMatch (news.created, "[A-Za-z]");
				if (containsLetter) {
					createdAt = news.created;
				} else {
					createdAt = DateConverter.getConvertedDate(news.created);
				}
				News networkNews = new News {id = news.id,url = news.url,title = news.title,body = news.body,created = createdAt,
					image = news.image,coverimage = news.coverimage,thumbimage = news.thumbimage, newsBrief = ReplaceHtmlTagsHelper.removeNewLine(news.body), categoryName = news.categoryName};
				breakingNewsList.Add (networkNews);
			}
		}



		/// <summary>
		/// Icons are platform-specific paths: an images/ prefix on iOS, a bare resource name on
		/// Android, and none elsewhere.
		/// </summary>
		private void addToolbarItems(){
			var facebookItem = new ToolbarItem ();
			facebookItem.Text = "Facebook";
			facebookItem.Icon = Device.OnPlatform<string> ("images/ic_fb.png", "ic_fb.png", null);
			facebookItem.Order = ToolbarItemOrder.Primary;
			var twitterItem = new ToolbarItem ();
			twitterItem.Text = "Twitter";
			twitterItem.Icon = Device.OnPlatform<string> ("images/ic_twitter.png", "ic_twitter.png", null);
			twitterItem.Order = ToolbarItemOrder.Primary;

			facebookItem.Clicked += facebookItem_clicked;
			twitterItem.Clicked += twitterItem_clicked;
			ToolbarItems.Add (facebookItem);
			ToolbarItems.Add (twitterItem);
		}
		private void twitterItem_clicked (object sender, EventArgs e)
		{
			ShareContentHelper.OpenInBrowser (twitterLink);
		}

		private void facebookItem_clicked (object sender, EventArgs e)
		{
			ShareContentHelper.OpenInBrowser (facebookLink);
		}

		/// <summary>
		/// Same conversion as addToBreakingNewsList, appending to newsList. Any items already in
		/// the collection stay, so a refresh creates a fresh collection before calling this.
		/// </summary>
		private void addToNewsList(List<News>latestNewsList){

			foreach (News news in latestNewsList) {
				string createdAt = "";
				bool containsLetter = Regex.IsMatch (news.created, "[A-Za-z]");
				if (containsLetter) {
					createdAt = news.created;
				} else {
					createdAt = DateConverter.getConvertedDate(news.created);
				}
				News networkNews = new News {
					id = news.id, url = news.url, title = news.title, body = news.body, created = createdAt,
					image = news.image, coverimage = news.coverimage, thumbimage = news.thumbimage,
						newsBrief = ReplaceHtmlTagsHelper.removeNewLine(news.body), categoryName = news.categoryName
				};
				newsList.Add (networkNews);
			}
		}

		private void addToBannerList(List<BannerImage> bannerImageList){
			foreach (BannerImage b in bannerImageList) {
				bannerList.Add (b);
			}
		}

		/// <summary>
		/// Moves the banner carousel one step and bounces at the ends. The loop only locates the
		/// branch that matches the current position. With 3 banners starting at 0 with direction 1,
		/// successive calls give positions 1, 2, 1, 0, 1. At 0 the direction becomes forward, and
		/// at the last index it becomes backward.
		/// </summary>
		private void slide()
		{
			var max = bannerList.Count;
			for (int i = 0; i < max; i++) {
				// Both branches for position 0 do the same thing: whatever the direction, leaving
				// the first page means going forward to 1.
				if (i == 0 && i == carouselView.Position && direction == 0) {
					if (max <= 1) {
						break;
					}
					carouselView.Position = 1;
					direction = 0;
					break;
				} else if (i == 0 && i == carouselView.Position && direction == 1) {
					if (max <= 1) {
						break;
					}
					carouselView.Position = 1;
					direction = 0;
					break;
				} else if (i == max - 1 && i == carouselView.Position) {
					carouselView.Position = i - 1;
					direction = 1;
					break;
				} else if (i != max - 1 && i == carouselView.Position && direction == 0) {
					carouselView.Position = i + 1;
					break;
				} else if (i != max - 1 && i == carouselView.Position && direction == 1) {
					carouselView.Position = i - 1;
					break;
				}
			}
		}


		/// <summary>
		/// Same bouncing walk as slide(), applied to breakingNewsCarouselView and bnDirection.
		/// </summary>
		private void slideBreakingNews()
		{
			var max = breakingNewsList.Count;
			for (int i = 0; i < max; i++) {
				if (i == 0 && i == breakingNewsCarouselView.Position && bnDirection == 0) {
					if (max <= 1) {
						break;
					}
					breakingNewsCarouselView.Position = 1;
					bnDirection = 0;
					break;
				} else if (i == 0 && i == breakingNewsCarouselView.Position && bnDirection == 1) {
					if (max <= 1) {
						break;
					}
					breakingNewsCarouselView.Position = 1;
					bnDirection = 0;
					break;
				} else if (i == max - 1 && i == breakingNewsCarouselView.Position) {
					breakingNewsCarouselView.Position = i - 1;
					bnDirection = 1;
					break;
				} else if (i != max - 1 && i == breakingNewsCarouselView.Position && bnDirection == 0) {
					breakingNewsCarouselView.Position = i + 1;
					break;
				} else if (i != max - 1 && i == breakingNewsCarouselView.Position && bnDirection == 1) {
					breakingNewsCarouselView.Position = i - 1;
					break;
				}
			}
		}

		/// <summary>
		/// sliderUi must run first because it creates both carousel controls, which the list header
		/// below adds as children.
		/// </summary>
		private void initUi()
		{
			sliderUi ();
			imageNotNullTemplate = new DataTemplate (typeof(NewsWithImageViewCell));
			imageNullTemplate = new DataTemplate (typeof(NewsViewCell));

			// NewsTemplateSelector is handed three templates, one each for the first story,
			// stories with an image and stories without one.
			newsListView = new ListView(ListViewCachingStrategy.RecycleElement){
				BackgroundColor = Color.White,
				ItemTemplate = new NewsTemplateSelector(){
					imageNullTemplate = imageNullTemplate,
					imageNotNullTemplate = imageNotNullTemplate,
					firstNewsTemplate = new DataTemplate(typeof(FirstViewCell))
				},
				ItemsSource = newsList,
				SeparatorVisibility = SeparatorVisibility.Default,
				HasUnevenRows = true,
			};

			noNetHeaderStack = new StackLayout {
				BackgroundColor = Color.FromHex ("FC624E"),
				IsVisible = false,
				IsEnabled = false,
				Children = {
					new StackLayout{
						Orientation = StackOrientation.Horizontal,
						HorizontalOptions=LayoutOptions.CenterAndExpand,
						Children = {
							new Image{ 
								Source = Device.OnPlatform<string> ("images/ic_no_net_white.png", "ic_no_net_white.png", null), 
								Aspect = Aspect.AspectFit,
								HeightRequest = Device.OnPlatform<int> (30, 30, 0),
								WidthRequest = Device.OnPlatform<int> (30, 30, 0)
							},
							new Label{ Text = "  No internet connection.", 
								VerticalTextAlignment = TextAlignment.Center, 
								TextColor = Color.White,
								FontSize = 16
							}
						}
					}
				}

			};

			newsListView.IsRefreshing = false;
			newsListView.IsPullToRefreshEnabled = true;
			// A refresh always starts with breaking news; onFinished then chains the latest-news
			// request. Without a connection the spinner is stopped here, because no reply will
			// arrive to stop it.
			newsListView.RefreshCommand = new Command(() => {
				if (NetworkConnectionHelper.isNetworkAvailable()) {
					getNewsList (Api.BreakingNews);

				} else {
					newsListView.IsRefreshing = false;
					displayNoNet ();
				}
			});

			newsListView.ItemSelected += (sender, e) => {
				var selectedNews = e.SelectedItem as News;
				if (selectedNews != null) {
					// The detail page receives the selected story plus up to five neighbouring
					// stories from getFiveNews.
					Navigation.PushAsync (new NewsContentPage (selectedNews, getFiveNews (selectedNews), selectedNews.categoryName));
				}
				((ListView)sender).SelectedItem = null;
			};

			// This footer is added only when the page is built with no news; a successful
			// latest-news refresh removes it.
			if (newsList.Count == 0) {
				newsListView.Footer = new StackLayout {
					Children = {
						new Label { 
							HorizontalTextAlignment = TextAlignment.Center, 
							Text = "No news to load."
						}
					}
				};
			}

			StackLayout headerListLayout = new StackLayout {
				
				Padding = new Thickness (0,0,0,8),
				Spacing = 0,
				Children = {
					noNetHeaderStack,
					breakingNewsCarouselView,	
					carouselView,	
					new BoxView{
						Color = Color.FromHex("efefef"),
						HeightRequest = 0.5
					}
				}
			};

			// Empty sections stay in the header but are hidden; a breaking-news refresh can show
			// its strip again.
			if (breakingNewsList.Count <= 0) {
				breakingNewsCarouselView.IsVisible = false;
			}
			if (bannerList.Count <= 0) {
				carouselView.IsVisible = false;
			}
			newsListView.Header = headerListLayout;

			StackLayout layout = new StackLayout {
				Padding = new Thickness (0),
				Spacing = 0,
				Children = {
					newsListView
				}
			};	

			Content = layout;
		}

		/// <summary>
		/// Banner image height is 60% of the screen width in dp: a 360 dp wide phone gives 216.
		/// Tablets get font sizes 4, 4 and 2 points larger than phones.
		/// </summary>
		private void sliderUi(){
			int screenHeight = GetHeightWidthHelper.pxToDp (GetHeightWidthHelper.getScreenHeight ());
			screenWidth = GetHeightWidthHelper.pxToDp (GetHeightWidthHelper.getScreenWidth ());
			double imageHeight = 0.6 * screenWidth;
			int labelFontSize;
			int titleFontSize;
			int briefFontSize;
			if (Device.Idiom == TargetIdiom.Tablet) {
				labelFontSize = 20;
				titleFontSize = 22;
				briefFontSize = 16;
			} else {
				labelFontSize = 16;
				titleFontSize = 18;
				briefFontSize = 14;
			}

			DataTemplate dataTemplate = new DataTemplate(() => {
				Grid grid = new Grid {
					RowSpacing = 0,
				};

				grid.RowDefinitions.Add (new RowDefinition () {
					Height = new GridLength (1, GridUnitType.Star)
				});

				grid.RowDefinitions.Add (new RowDefinition () {
					Height = GridLength.Auto
				});

				grid.ColumnDefinitions.Add (new ColumnDefinition () {
					Width = new GridLength (1, GridUnitType.Star)
				});

				CachedImage sliderPoster = new CachedImage{
					Aspect = Aspect.AspectFill,
					HeightRequest = imageHeight,
					BackgroundColor = Color.FromHex ("efefef"),
					DownsampleToViewSize = true,
					DownsampleUseDipUnits = true,
					FadeAnimationEnabled = true,
					RetryDelay = 2000,
					RetryCount = 2,
					LoadingPlaceholder = Device.OnPlatform<string>("images/noimg.png", "ic_loading.png", null),
					ErrorPlaceholder = Device.OnPlatform<string>("images/noimg.png", "ic_error.png", null),
				};

				StackLayout labelLayout = new StackLayout {
					VerticalOptions = LayoutOptions.CenterAndExpand,
					BackgroundColor = Color.FromHex ("E6FFFFFF"),
					Padding = new Thickness(12, 4, 4, 4),
					Spacing = 2
				};

				CustomTruncLabel newsTitleLabel = new CustomTruncLabel {
					FontSize = labelFontSize,
					VerticalTextAlignment = TextAlignment.Center,
					TextColor = Color.FromHex ("393939"),
					FontAttributes = FontAttributes.Bold,
					HeightRequest = labelFontSize + 10,
					MaxLines = 1
				};

				labelLayout.Children.Add (newsTitleLabel);

				// The poster spans both rows, so the label in the auto-sized second row is drawn
				// over the bottom of the image. The E6 alpha in the label background makes it
				// mostly opaque white.
				grid.Children.Add (sliderPoster, 0, 0);
				Grid.SetRowSpan (sliderPoster, 2);
				grid.Children.Add (labelLayout, 0, 1);

				sliderPoster.SetBinding (CachedImage.SourceProperty, "image");
				newsTitleLabel.SetBinding(Label.TextProperty, "name");

				var onTap = new TapGestureRecognizer();
				// The banner is found by its shown name, and the full-image page opens at that
				// index. With duplicate names, the first match is used.
				onTap.Tapped += async (sender, args) => {
					for (int i = 0; i < bannerList.Count; i++) {
						if(string.Equals(newsTitleLabel.Text,bannerList[i].name)){
							await Navigation.PushAsync(new BannerFullImagePage(bannerList.ToList(),i));
							break;
						}
					}
				};
				labelLayout.GestureRecognizers.Add(onTap);
				sliderPoster.GestureRecognizers.Add(onTap);

				//View box
				var itemView = new ContentView {
					Content = grid
				};
				return itemView;
			});

			carouselView = new CarouselViewControl {
				Position = 0,
				HeightRequest = imageHeight,
				ItemTemplate = dataTemplate,
				ItemsSource = bannerList,
				InterPageSpacing=6
			};

			// Every position change, whether from a swipe or from slide(), stops the slider timer
			// and starts it again.
			carouselView.PositionSelected += (object sender, int arg) =>
			{
				if (sliderTimer != null) {
					sliderTimer.Stop ();
					sliderTimer.Start ();
				}
			};

			DataTemplate breakingNewsDataTemplate = new DataTemplate(() => {
				Grid grid = new Grid {
					RowSpacing = 0,
				};

				grid.ColumnDefinitions.Add (new ColumnDefinition () {
					Width = GridLength.Auto
				});

				grid.ColumnDefinitions.Add (new ColumnDefinition () {
					Width = new GridLength (1, GridUnitType.Star)
				});


				grid.RowDefinitions.Add (new RowDefinition () {
					Height = new GridLength (1, GridUnitType.Star)
				});

				// Height allows two lines of title plus 10: 18 × 2 + 10 = 46 on phones.
				CustomTruncLabel newsTitleLabel = new CustomTruncLabel {
					FontSize = titleFontSize,
					VerticalTextAlignment = TextAlignment.Center,
					TextColor = Color.FromHex ("393939"),
					HeightRequest = (titleFontSize*2)+10,
					MaxLines = 2,
					FontAttributes = FontAttributes.Bold
				};

				HtmlLabel newsBriefLabel = new HtmlLabel {
					FontSize = briefFontSize,
					VerticalTextAlignment = TextAlignment.Center,
					TextColor = Color.FromHex ("707070"),
					HeightRequest = briefFontSize+8,
					MaxLines = 1,
					doEllipsize=true,
					doTruncate=true

				};

				BoxView viewBox = new BoxView {
					Color = Color.FromHex ("EA3232"),
					VerticalOptions = LayoutOptions.FillAndExpand,
					WidthRequest = 6
				};

				StackLayout labelLayout = new StackLayout {
					Orientation = StackOrientation.Vertical,
					Spacing = 4,
					Padding = new Thickness (0, 10, 0, 0),
					Children = {
						newsTitleLabel
					}
				};

				grid.Children.Add (viewBox, 0, 0);
				grid.Children.Add (labelLayout,  1, 0);

				newsTitleLabel.SetBinding(Label.TextProperty, "title");
				newsBriefLabel.SetBinding(Label.TextProperty, "body");

				var onTap = new TapGestureRecognizer();
				onTap.Tapped += async (sender, args) => {
					foreach (News n in breakingNewsList) {
						if(string.Equals(newsTitleLabel.Text,n.title)){
							// Related stories are always taken around the first latest story, not
							// the breaking item; with no latest stories there are none.
							await Navigation.PushAsync(new NewsContentPage(n,getFiveNews(newsList.FirstOrDefault() ?? n), n.categoryName));
							break;
						}
					}
				};
				grid.GestureRecognizers.Add(onTap);

				//View box
				var itemView = new ContentView {
					Content = grid
				};
				return itemView;
			});

			// Height is twice the label font size plus 48: 80 on phones, 88 on tablets.
			breakingNewsCarouselView = new CarouselViewControl {
				Position = 0,
				HeightRequest = (labelFontSize*2)+48,
				ItemTemplate = breakingNewsDataTemplate,
				ItemsSource = breakingNewsList,
				CurrentPageIndicatorTintColor = Color.FromHex("EA3232"),
				InterPageSpacing=6,
				ShowArrows =true,
				ShowIndicators = true,
				IndicatorsShape = IndicatorsShape.Circle,
				IndicatorsTintColor=Color.FromHex("efefef")
			};

			breakingNewsCarouselView.PositionSelected += (object sender, int arg) =>
			{
				if (breakingNewsTimer != null) {
					breakingNewsTimer.Stop ();
					breakingNewsTimer.Start ();
				}
			};
		}
		void onSliderViewTapped(object sender, EventArgs e){

		}

		/// <summary>
		/// Shows the red no-connection header for 2 seconds and then hides it again. The method is
		/// async void, so callers do not wait for it.
		/// </summary>
		private async void displayNoNet(){
			noNetHeaderStack.IsEnabled = true;
			noNetHeaderStack.IsVisible = true;
			await Task.Delay (2000);
			noNetHeaderStack.IsEnabled = false;
			noNetHeaderStack.IsVisible = false;

		}

		/// <summary>
		/// selectedApi is set before the request, because onFinished reads it to parse the reply.
		/// </summary>
		private void getNewsList(Api api){
			selectedApi = api;
			switch (api) {
			case Api.LatestNews:
				new GetResponseController (new HttpServerConnectorDto () {
					urlToConnect = ApiConstants.URL_LATEST_NEWS
				}, this).connectWithServer ();
				break;
			case Api.BreakingNews:
				new GetResponseController (new HttpServerConnectorDto () {
					urlToConnect = ApiConstants.URL_BREAKING_NEWS
				}, this).connectWithServer ();
				break;
			}

		}
		/// <summary>
		/// Returns a window of up to five stories around the selected one, then removes the
		/// selected story from it. With 10 stories: a position of 2 or less gives indexes 0 to 4,
		/// position 5 gives 3 to 7, and position 8 gives 5 to 9. A story not found in the list
		/// leaves position at 0, so the first five are used.
		/// </summary>
		private List<News> getFiveNews(News newsSelected){
			List<News> subNewsList = new List<News>();
			int position = 0;
			//get five news
			if (newsList.Count > 5) {
				for (int i = 0; i < newsList.Count; i++) {
					if(newsSelected.id.Equals(newsList[i].id)){
						position = i;
						break;
					}
				}
				if(position <= 2){
					int count = 0;
					try{
						foreach (News item in newsList) {
							if (count < 5) {
								subNewsList.Add (item);
							}
							count += 1;
						}
					}catch(Exception e){
						AppLog.writeLog (TAG, "Exception::position<=2::" + e.Message);
					}
				}else if(newsList.Count - position > 2){
					try{
						for (int i = position - 2; i <= position + 2; i++) {
							subNewsList.Add(newsList[i]);
						}
					}catch(Exception e){
						AppLog.writeLog (TAG, "Exception::if (newsList.Count - position >= 2)" + e.Message);
					}
				}else{
					try{
						// The last five are collected from the end backwards, then reversed back
						// into list order.
						for (int i = newsList.Count - 1; i >= newsList.Count - 5; i--) {
							subNewsList.Add(newsList[i]);
						}
						subNewsList.Reverse();
					}catch(Exception e){
						AppLog.writeLog (TAG, "Exception::else (newsList.Count - position >= 4)" + e.Message);
					}
				}
			} else {
				//if less than 5 get total news from list
				subNewsList = newsList.ToList ();
			}

			// Remove leaves the list unchanged if the selected story is not in it, so the result
			// holds four or five items.
			subNewsList.Remove (newsSelected);

			return subNewsList;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
		}

		/// <summary>
		/// Each press makes a new 3 second one-shot timer whose Elapsed handler sets canExit back
		/// to false. The first press consumes the event by returning true; a press while canExit is
		/// true passes to the base class to leave the page.
		/// </summary>
		protected override bool OnBackButtonPressed ()
		{
			timer = new Timer (3000);
			timer.Elapsed += onTimeElapsed;
			timer.AutoReset = false;
			timer.Start ();

			if (!canExit) {
				ShowToastHelper.showToast("Press back button again to exit.");
			}

			if (canExit) {
				timer.Elapsed -= onTimeElapsed;
				timer.Dispose ();
				timer.Stop ();
				return base.OnBackButtonPressed ();
			} else {
				canExit = true;
				return true;
			}
		}

		private void onTimeElapsed(object sender, ElapsedEventArgs e){
			timer.Elapsed -= onTimeElapsed;
			canExit = false;
			timer.Dispose ();
		}

		public void onStarted ()
		{
			
		}

		/// <summary>
		/// The BreakingNews branch calls getNewsList(LatestNews) before parsing, so selectedApi
		/// already points at latest news when that second reply arrives. A parse failure, or a null
		/// response or status, ends in the catch, which only shows a toast.
		/// </summary>
		public void onFinished (string response)
		{
			switch (selectedApi) {
			case Api.LatestNews:
				newsListView.IsRefreshing = false;
				try{
					NewsResponse newsResponse = JsonConvert.DeserializeObject<NewsResponse> (response);
					if (newsResponse != null) {
						List<News> latestNewsList = newsResponse.data;
						// A new collection is built and assigned to ItemsSource, because
						// addToNewsList only appends. The listener gets the raw server list rather
						// than the converted copies.
						if (latestNewsList.Count > 0) {
							newsList = new ObservableCollection<News> ();
							addToNewsList (latestNewsList);
							newsListView.ItemsSource = newsList;
							newsListView.Footer = null;
							insertLatestNewsIntoDb (latestNewsList);
							ShowToastHelper.showToast ("Latest news refreshed!!");
							if (listener != null) {
								listener.onLatestNewsRefreshed (latestNewsList);
							}
						} else {
							carouselView.IsVisible = false;
							ShowToastHelper.showToast ("news not found");
						}
					} else {
						ShowToastHelper.showToast ("Error refreshing news.");
					}
				}catch(Exception){
					ShowToastHelper.showToast ("Error refreshing news.");
				}

				break;
			case Api.BreakingNews:
				getNewsList (Api.LatestNews);
				try{

				BreakingNewsResponse breakingNewsResponse = JsonConvert.DeserializeObject<BreakingNewsResponse> (response);
				if (breakingNewsResponse != null) {
					// The status check ignores case. Up to four items are gathered in a fixed
					// order: breakingnews, then banner news one, two and three, skipping any that
					// are null.
					if (breakingNewsResponse.status.ToLower ().Equals ("success")) {
						breakingNewsList = new ObservableCollection<News> ();
						var bnList = new List<News>();
						if(breakingNewsResponse.breakingnews != null){
							bnList.Add (breakingNewsResponse.breakingnews);
						}
						if(breakingNewsResponse.bannernewsone != null){
							bnList.Add (breakingNewsResponse.bannernewsone);
						}
						if(breakingNewsResponse.bannernewstwo != null){
							bnList.Add (breakingNewsResponse.bannernewstwo);
						}
						if(breakingNewsResponse.bannernewsthree != null){
							bnList.Add (breakingNewsResponse.bannernewsthree);
						}

						// The listener gets the raw items before addToBreakingNewsList reformats
						// dates into the page's own copies.
						if (listener != null) {
							listener.onBreakingNewsRefreshed (bnList);
						}
							
						addToBreakingNewsList (bnList);
						if (breakingNewsList.Count > 0) {
							breakingNewsCarouselView.IsVisible = true;
							breakingNewsCarouselView.ItemsSource = breakingNewsList;
							// The timer is restarted for the new item count; one item leaves no
							// timer running.
							startBreakingNewsTimer ();
							ShowToastHelper.showToast ("Breaking news refreshed!!");
						} else {
							breakingNewsCarouselView.IsVisible = false;
							ShowToastHelper.showToast ("Breaking news not found!!");
						}
					} else {
						ShowToastHelper.showToast ("Error refreshing breaking news. Try again later!!");
					}
				} else {
					ShowToastHelper.showToast ("Error refreshing breaking news. Try again later!!");
				}
				}catch(Exception){
					ShowToastHelper.showToast ("Error refreshing breaking news. Try again later!!");
				}
				break;
			}
		}


		/// <summary>
		/// Replaces the stored news with the refreshed list: the table is cleared when it has rows,
		/// then each story is inserted in order.
		/// </summary>
		private void insertLatestNewsIntoDb(List<News> latestNewsList){
			dbHelper = new DatabaseHelper ();
			if (!dbHelper.isNewsTableEmpty ()) {
				dbHelper.truncateNewsTable ();				
			} 
			foreach (News news in latestNewsList) {
				dbHelper.insertIntoNewsTable (news);
			}
		}
	}
}
