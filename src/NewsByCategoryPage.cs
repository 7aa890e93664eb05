/*
 * Shows a paged list of news for one category, fetched ten at a time, with pull-to-refresh and
 * full-page error screens. getPost records the request mode in isRefreshed and firstLoad, moves
 * offset, then starts a GetResponseController with this page as its listener, which calls back
 * onStarted and onFinished. onFinished reads those same fields to decide whether to replace or
 * append to newsList, which error to show, and which loading indicator to clear. Scrolling to the
 * second-last item asks for the next page, while a refresh or first load starts again at offset 0.
 * The retry button on error screens rebuilds the whole UI through initLoadingNews.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Linq;
using Newtonsoft.Json;
using System.Collections.ObjectModel;


namespace Quaveno
{
	/// <summary>
	/// Implements IGetResponseListener so the controller created in getPost can report back through
	/// onStarted and onFinished.
	/// </summary>
	public class NewsByCategoryPage : ContentPage, IGetResponseListener
	{
		Button reloadButton;
		ActivityIndicator footerLoading;
		ListView newsListView;
		ObservableCollection<News> newsList;
		StackLayout noNetStack;
		DataTemplate imageNullTemplate, imageNotNullTemplate, firstNewsTemplate;

		/// <summary>
		/// Holds whatever showProgressDialog returned so the same object can be handed to
		/// dismissProgressDialog when the first load finishes.
		/// </summary>
		object progressDialog;
		/// <summary>
		/// Mode of the latest request, written by getPost and read by onStarted and onFinished; a
		/// new request overwrites them before the previous one has reported back.
		/// </summary>
		bool isRefreshed, firstLoad;
		/// <summary>
		/// offset is the start position of the last page asked for, moved in steps of 10; totalNews
		/// comes from the last successful response and bounds further paging.
		/// </summary>
		int offset, totalNews;

		Category category;

		/// <summary>
		/// Label passed to AppLog.writeLog in getFiveNews.
		/// </summary>
		static string TAG = "NewsListPage";

		public NewsByCategoryPage(Category category)
		{
			this.BackgroundColor = Color.White;
			newsList = new ObservableCollection<News>();
			this.category = category;
			addToolbarItems();
			// Runs after category is assigned, since initUi and getPost both read it.
			initLoadingNews();
		}

		void initLoadingNews()
		{
			initUi();
			// Without a network the page shows the error layout with a retry button instead of the
			// list.
			if (NetworkConnectionHelper.isNetworkAvailable())
			{
				getPost(/*isRefreshed*/false, /*firstLoad*/true);
			}
			else
			{
				noNetworkErrorUi();
			}
		}

		void addToolbarItems()
		{

			var homeItem = new ToolbarItem
			{
				Text = "Home",
				Order = ToolbarItemOrder.Primary,
				Icon = Device.OnPlatform<string>("images/ic_home.png", "ic_home.png", null)
			};

			this.ToolbarItems.Add(homeItem);

			homeItem.Clicked += onHomeItemClicked;

		}

		void onHomeItemClicked(object sender, EventArgs e)
		{
			// Broadcasts through MessagingCenter rather than navigating; the back button sends the
			// same message.
			MessagingCenter.Send<NewsByCategoryPage, string>(this, "Dashboard Tapped", "Dashboard");
		}

		void initUi()
		{
			imageNotNullTemplate = new DataTemplate(typeof(NewsWithImageViewCell));
			imageNullTemplate = new DataTemplate(typeof(NewsViewCell));
			firstNewsTemplate = new DataTemplate(typeof(FirstViewCell));
			// The template selector receives all three cell templates; RetainElement keeps one
			// cell per item.
			newsListView = new ListView(ListViewCachingStrategy.RetainElement)
			{
				SeparatorVisibility = SeparatorVisibility.Default,
				HasUnevenRows = true,
				ItemTemplate = new NewsTemplateSelector()
				{
					imageNullTemplate = imageNullTemplate,
					imageNotNullTemplate = imageNotNullTemplate,
					firstNewsTemplate = firstNewsTemplate
				},
				ItemsSource = newsList,
			};
			newsListView.IsRefreshing = false;
			newsListView.IsPullToRefreshEnabled = true;
			// Pull-to-refresh is ignored while the footer spinner is visible, meaning a page load
			// is in progress, and the indicator is turned off again. Offline, the banner appears
			// in the header for two seconds.
			newsListView.RefreshCommand = new Command(() =>
				{
					newsListView.IsRefreshing = true;
					if (!footerLoading.IsVisible)
					{
						if (NetworkConnectionHelper.isNetworkAvailable())
						{
							getPost(/*isRefreshed*/true, /*firstLoad*/false);
						}
						else
						{
							newsListView.IsRefreshing = false;
							displayNoNet(/*isFooter*/false);
						}
					}
					else
					{
						newsListView.IsRefreshing = false;
					}
				});
			// Opens the detail page with up to four neighbouring items built by getFiveNews, then
			// clears the selection so the same row can be tapped again.
			newsListView.ItemSelected += (sender, e) =>
			{
				var item = (News)e.SelectedItem;

				if (item != null)
					Navigation.PushAsync(new NewsContentPage(item, getFiveNews(item),category.nepalias_en));

				((ListView)sender).SelectedItem = null; //used to deselect the item. ListView bug -> item stays selected.
			};

			if (newsList == null)
			{
				newsListView.Footer = new StackLayout
				{
					Children =
					{
						new Label{
							HorizontalTextAlignment= TextAlignment.Center,
							Text="No news to load."
						}
					}
				};
			}

			newsListView.ItemAppearing += onItemAppearing;


			// Attached to the list footer only in onStarted, and only for page loads.
			footerLoading = new ActivityIndicator
			{
				Color = Color.FromHex("1296ab"),
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				IsVisible = false,
				IsRunning = false,
				HeightRequest = 32
			};

			// Shared banner that displayNoNet puts in the header or the footer.
			this.noNetStack = new StackLayout
			{
				BackgroundColor = Color.FromHex("FC624E"),
				Children =
				{
					new StackLayout
					{
						Orientation=StackOrientation.Horizontal,
						HorizontalOptions= LayoutOptions.CenterAndExpand,
						Children=
						{
							new Image
							{
								Source= Device.OnPlatform<string>("images/ic_no_net_white.png", "ic_no_net_white.png", null),
								Aspect= Aspect.AspectFit,
								HeightRequest= Device.OnPlatform<int> (30,30,0),
								WidthRequest= Device.OnPlatform<int> (30,30,0)
							},
							new Label
							{
								Text="  No internet connection.",
								VerticalTextAlignment= TextAlignment.Center,
								TextColor= Color.White,
								FontSize=16
							}
						}
					}
				}
			};

			StackLayout newsListLayout = new StackLayout
			{
				Spacing = 0,
				Padding = new Thickness(0,0, 0, 0),
				Children = {
					newsListView
				}
			};
			var title = new Label
			{
				FontSize = 16,
				TextColor = Color.White,
				Text = category != null ? category.nepalias_en : ""
			};

			var navigationBar = new Frame
			{
				HorizontalOptions = LayoutOptions.StartAndExpand,
				Padding = new Thickness(8, 2),
				Margin = 0,
				Content = title,
				HasShadow = false,
				BackgroundColor = Color.FromHex("900789C0")
			};
			// Both children start at the parent's origin, so the title frame sits 10 units down,
			// over the top of the full-size list.
			RelativeLayout relativeLayout = new RelativeLayout();
			relativeLayout.Children.Add(newsListLayout,
								  Constraint.RelativeToParent((RelativeLayout parent) =>   parent.X),
								  Constraint.RelativeToParent((parent) => parent.Y),
								  Constraint.RelativeToParent((parent) => parent.Width),
								  Constraint.RelativeToParent((parent) => parent.Height));
			relativeLayout.Children.Add(navigationBar,
								  Constraint.RelativeToParent((RelativeLayout parent) => parent.X),
								  Constraint.RelativeToParent((parent) => parent.Y + 10),
								  null,
								  null);
			this.Content = relativeLayout;
		}

		/// <summary>
		/// Builds a window of five items around the selected one. With more than five items, the
		/// index is found by id (0 if not found). Index 0 to 2 takes the first five; otherwise, if
		/// more than two items follow it, it takes index-2 to index+2; otherwise it takes the last
		/// five. Example with 20 items: index 10 gives 8 to 12, index 18 gives 15 to 19.
		/// </summary>
		List<News> getFiveNews(News newsSelected)
		{
			List<News> relatedNews = new List<News>();

			int position = 0;// index of selected news.
			if (newsList.Count > 5)
			{
				for (int i = 0; i < newsList.Count; i++)
				{
					if (newsSelected.id.Equals(newsList[i].id))
					{
						position = i;
						break;
					}
				}

				if (position <= 2)
				{
					int count = 0;
					try
					{
						foreach (News item in newsList)
						{
							if (count < 5)
							{
								relatedNews.Add(item);
							}
							count++;
						}
					}
					catch (Exception ex)
					{
						AppLog.writeLog(TAG, "Exception::position<=2::" + ex.Message);
					}
				}
				else if (newsList.Count - position > 2)
				{
					try
					{
						for (int i = position - 2; i <= position + 2; i++)
						{
							relatedNews.Add(newsList[i]);
						}
					}
					catch (Exception ex)
					{
						AppLog.writeLog(TAG, "Exception::if (newsList.Count - position >= 2)" + ex.Message);
					}

				}
				else
				{
					try
					{
						for (int i = newsList.Count - 1; i >= newsList.Count - 5; i--)
						{
							relatedNews.Add(newsList[i]);
						}
						relatedNews.Reverse();
					}
					catch (Exception ex)
					{
						AppLog.writeLog(TAG, "Exception::else (newsList.Count - position >= 4)" + ex.Message);
					}
				}
			}
			else {
				// Five or fewer items: the whole list is copied.
				relatedNews = newsList.ToList();
			}
			// The News objects are shared with newsList, so this also clears the flag on that item
			// in the main list.
			relatedNews[0].isFirstPosition = false;
			// Drops the selected item so it is not among its own related news.
			relatedNews.Remove(newsSelected);
			return relatedNews;
		}

		/// <summary>
		/// A refresh or first load restarts at offset 0; a page load moves on by 10. Example: the
		/// first load uses 0, and the next two scroll loads use 10 and then 20.
		/// </summary>
		void getPost(bool isRefreshed, bool firstLoad)
		{

			this.isRefreshed = isRefreshed;
			this.firstLoad = firstLoad;
			if (isRefreshed || firstLoad)
			{
				offset = 0;
			}
			else if (!firstLoad && !isRefreshed) //initial load false
			{
				offset += 10;
			}
			GetResponseController getResponseController = new GetResponseController(new HttpServerConnectorDto()
			{
				urlToConnect = string.Format(ApiConstants.URL_CATEGORY_NEWS, offset,category.id),  
			}, this);
			getResponseController.connectWithServer();
		}

		/// <summary>
		/// Triggers a page load when the second-last item (or the only item) appears, no footer
		/// spinner runs and no refresh is active. The next page is requested only if offset+10 &lt;
		/// totalNews; with 25 total, offset 10 loads 20, then 30 &lt; 25 fails and paging stops.
		/// </summary>
		void onItemAppearing(object sender, ItemVisibilityEventArgs e)
		{
			var item = e.Item as News;
			News secondLastItem = null;
			if (newsList.Count > 1)
			{
				secondLastItem = newsList[newsList.Count - 2];
			}
			else if (newsList.Count == 1)
			{
				secondLastItem = newsList[0];
			}
			if (object.ReferenceEquals(item, secondLastItem) && !footerLoading.IsRunning && !newsListView.IsRefreshing)
			{
				if (NetworkConnectionHelper.isNetworkAvailable())
				{
					if (offset + 10 < totalNews)
					{
						getPost(false, false);
					}
				}
				else
				{
					displayNoNet(/*isFooter*/true);
				}
			}

		}

		/// <summary>
		/// async void, so callers continue at once; the banner is removed after two seconds.
		/// </summary>
		async void displayNoNet(bool isFooter)
		{
			if (isFooter)
			{
				newsListView.Footer = noNetStack;
				await Task.Delay(2000);
				newsListView.Footer = null;
			}
			else
			{ //top no net list
				newsListView.Header = noNetStack;
				await Task.Delay(2000);
				newsListView.Header = null;
			}
		}

		/// <summary>
		/// Replaces the whole page content, list included; onFinished calls it whenever a
		/// successful response has no items, for page loads and refreshes too.
		/// </summary>
		void newNewsUi()
		{
			StackLayout newNewsStack = new StackLayout
			{
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Children =
				{
					new Label
					{
						
						VerticalTextAlignment= TextAlignment.Center,
						HorizontalTextAlignment = TextAlignment.Center,
						TextColor = Color.FromHex ("#212121"),
						Text = "No news in this category."
					}
				}
			};

			this.Content = newNewsStack;
		}


		void noNetworkErrorUi()
		{
			Image noNetworkImage = new Image
			{
				Source = Device.OnPlatform<string>("images/no_internet.png", "ic_no_internet.png", null),//android-closed would give an image of 76*76 pixels
				Aspect = Aspect.AspectFit,
				HeightRequest = 50,
				WidthRequest = 50,
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};
			initErrorUi(/*errMessage*/"No internet connection.", /*errImage*/noNetworkImage);

		}

		void serverErrorUi()
		{
			Image serverErrorImage = new Image
			{
				Source = Device.OnPlatform<string>("images/ic_server_error.png", "ic_server_error.png", null),//android-closed would give an image of 76*76 pixels
				Aspect = Aspect.AspectFit,
				HeightRequest = 50,
				WidthRequest = 50,
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};
			initErrorUi(/*errMessage*/"Error loading data from server.", /*errImage*/serverErrorImage);

		}

		/// <summary>
		/// Builds a new retry button each time and assigns it to reloadButton, so
		/// onReloadButtonClicked works on the latest one.
		/// </summary>
		void initErrorUi(string errMessage, Image errImage)
		{
			reloadButton = new Button
			{
				Text = "RETRY",
				BorderRadius = 0,
				TextColor = Color.White,
				BackgroundColor = Color.FromHex("0789C0"),
				HorizontalOptions = LayoutOptions.Center,
			};
			var stackLayout = new StackLayout()
			{
				Padding = new Thickness(0, 100, 0, 0),
				Children =
				{
					reloadButton
				}
			};
			reloadButton.Clicked += onReloadButtonClicked;
			var stack = new StackLayout
			{
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Children =
				{ 
					errImage,
					new Label
					{
						
						VerticalTextAlignment= TextAlignment.Center,
						HorizontalTextAlignment = TextAlignment.Center,
						TextColor = Color.FromHex("#212121"),
						Text = errMessage
					},
						stackLayout
				}
			};


			Content = stack;
		}

		/// <summary>
		/// The button stays disabled during the animation so repeated taps cannot start several
		/// reloads. RelScaleTo adds 0.2 to the current scale. initLoadingNews rebuilds the list
		/// view and footer spinner, and may replace reloadButton before it is re-enabled.
		/// </summary>
		async void onReloadButtonClicked(object sender, EventArgs e)
		{
			reloadButton.IsEnabled = false;

			await reloadButton.ScaleTo(1.2, 250, Easing.BounceOut);
			await reloadButton.RelScaleTo(0.2, 250, Easing.BounceIn);

			initLoadingNews();
			reloadButton.IsEnabled = true;
		}

		private void showFooterLoading()
		{
			footerLoading.IsRunning = true;
			footerLoading.IsVisible = true;
		}

		private void dismissFooterLoading()
		{
			footerLoading.IsRunning = false;
			footerLoading.IsVisible = false;
		}

		/// <summary>
		/// A first load shows a blocking dialog; a page load shows the footer spinner; a refresh
		/// adds nothing because RefreshCommand already set the list's own indicator.
		/// </summary>
		public void onStarted()
		{
			if (firstLoad)
			{
				progressDialog = ProgressDialogHelper.showProgressDialog("Loading news...");
			}
			else {
				if (!isRefreshed)
				{
					newsListView.Footer = footerLoading;
					showFooterLoading();
				}
			}
		}

		//Gets response from server.
		public void onFinished(string response)
		{
			// Any exception from parsing or from handling the data falls to the catch below, which
			// treats it like an empty response.
			try
			{
				var newsResponse = JsonConvert.DeserializeObject<NewsResponse>(response);

				if (newsResponse != null)
				{
					// Status is compared case-insensitively; data and total are read only on
					// success.
					if (newsResponse.status.Equals("success", StringComparison.OrdinalIgnoreCase))
					{
						List<News> newsListFromJson = newsResponse.data;
						totalNews = newsResponse.total;
						if (newsListFromJson.Count > 0)
						{
							// A refresh or first load starts a fresh collection; a page load
							// appends to the current one. ItemsSource is reassigned so the list
							// view shows the new collection instance.
							if (isRefreshed || firstLoad)
							{
								newsList = new ObservableCollection<News>();
							}
							addToNewsList(newsListFromJson);

							newsListView.ItemsSource = newsList;
						}
						else
						{
							newNewsUi();
						}
						if (isRefreshed)
						{
							ShowToastHelper.showToast("News refreshed successfully.");
						}
					}
					else {
						// A non-success status shows the server error screen on first load and
						// gives back the 10 added by getPost on a page load; a refresh shows
						// nothing.
						if (firstLoad)
						{
							serverErrorUi();
						}
						else if (!isRefreshed)
						{
							// A failed page load gives its offset back, so the next scroll asks again.
							offset -= 10;
						}
					}
				}
				else {
					// A null result is handled like an exception: error screen, a toast, and the
					// offset given back on a page load.
					if (firstLoad)
					{
						serverErrorUi();
					}
					else if (isRefreshed)
					{
						ShowToastHelper.showToast("Error refreshing news.");
					}
					else {
						ShowToastHelper.showToast("Error loading news.");
						offset -= 10;
					}
				}
			}
			catch (Exception)
			{
				if (firstLoad)
				{
					serverErrorUi();
				}
				else if (isRefreshed)
				{
					ShowToastHelper.showToast("Error refreshing news.");
				}
				else {
					ShowToastHelper.showToast("Error loading news.");
					offset -= 10;
				}
			}
			// Clears whichever indicator onStarted or RefreshCommand turned on for the current
			// mode, on every path.
			if (isRefreshed)
			{
				newsListView.IsRefreshing = false;
			}
			else
			{
				if (firstLoad)
				{
					ProgressDialogHelper.dismissProgressDialog(progressDialog);
				}
				else {
					newsListView.Footer = null;
					dismissFooterLoading();
				}

			}
		}

		/// <summary>
		/// Stores copies of the received items, adding a brief built from the body and the category
		/// name.
		/// </summary>
		void addToNewsList(List<News> latestNewsList)
		{
			foreach (News item in latestNewsList)
			{
				string createdDate = "";
				// Dates containing any letter are kept as received; purely numeric or symbolic
				// ones go through DateConverter.
				if (Regex.IsMatch(item.created, @"[A-Za-z]"))
				{
					createdDate = item.created;
				}
				else
				{
					createdDate = DateConverter.getConvertedDate(item.created);

				}
				var news = new News
				{
					id = item.id,
					url = item.url,
					title = item.title,
					body = item.body,
					created = createdDate,
					image = item.image,
					coverimage = item.coverimage,
					thumbimage = item.thumbimage,
					newsBrief = ReplaceHtmlTagsHelper.removeNewLine(item.body),
					isFirstPosition = false,
					categoryName = category.nepalias_en
				};
				newsList.Add(news);
			}
			// Index 0 of the whole collection, so after a page load this marks the existing first
			// item again, not the first new one.
			newsList[0].isFirstPosition = true;
		}


		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Sends "true" under "IsGestureEnabled_True" each time the page appears.
			MessagingCenter.Send("true", "IsGestureEnabled_True");
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
		}

		protected override bool OnBackButtonPressed()
		{
			MessagingCenter.Send<NewsByCategoryPage, string>(this, "Dashboard Tapped", "Dashboard");
			// Returning true consumes the back press, so the page is not popped here; the Home
			// message is sent instead.
			return true;
		}

	}
}
