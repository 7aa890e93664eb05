// Stand-in for the Android host and its user: it does what MainActivity.OnCreate and Android do (Forms set-up, the
// device services, then the App), sends Appearing and Disappearing as pages are shown and hidden, runs the typed
// commands of a user and prints the screen as text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using FFImageLoading.Forms;
using Quaveno;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace NewsDevice
{
    public class Phone
    {
        /// <summary>The rows of a list that show before it is scrolled.</summary>
        const int FirstRows = 5;

        class Rows
        {
            public IEnumerable source;
            public List<Cell> shown = new List<Cell>();
        }

        /// <summary>A line of the screen, and what a tap on it does, if anything.</summary>
        class Line
        {
            public string text;
            public Action tap;
            public Element element;
        }

        readonly TextWriter output;
        readonly ConditionalWeakTable<ListView, Rows> rows = new ConditionalWeakTable<ListView, Rows>();
        List<Page> shownPages = new List<Page>();
        Application app;

        public MainLoop Loop { get; } = new MainLoop();
        public bool Closed { get; private set; }

        Phone(TextWriter output)
        {
            this.output = output;
        }

        /// <summary>
        /// Sets Forms up as the Android host does, registers the device services, points the app at
        /// the web service and queues its loading, which the loop runs next.
        /// </summary>
        public static Phone Start(string baseUrl, TextWriter output)
        {
            var phone = new Phone(output);
            Xamarin.Forms.Device.PlatformServices = new PlatformServices(phone.Loop);
            Xamarin.Forms.Device.SetIdiom(TargetIdiom.Phone);
            Xamarin.Forms.Device.Info = new PhoneInfo();
            Ticker.SetDefault(new LoopTicker());
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.RegisterSingleton<IShowToast>(new Toast(output));
            DependencyService.RegisterSingleton<IProgressDialog>(new ProgressDialog(output));
            DependencyService.RegisterSingleton<INetworkConnectionListener>(new NetworkState());
            DependencyService.RegisterSingleton<IGetHeightWidthOfPage>(new Screen());
            DependencyService.RegisterSingleton<IMediaShare>(new MediaShare(output));
            ApiConstants.BASE_URL = baseUrl;
            phone.Loop.AfterEach = phone.follow;
            phone.Loop.Post(() =>
            {
                phone.app = new App();
                Application.SetCurrentApplication(phone.app);
            });
            return phone;
        }

        public Application App => app;

        /// <summary>
        /// Runs one typed command on the main thread, then what it set going that is ready now.
        /// </summary>
        public void Run(string command)
        {
            string[] words = command.Trim().Split(new[] { ' ' }, 2);
            string argument = words.Length > 1 ? words[1].Trim() : "";
            switch (words[0])
            {
                case "tap":
                    Line line = lines().FirstOrDefault(l => l.tap != null && argument.Length > 0 && l.text.Contains(argument));
                    if (line == null)
                    {
                        output.WriteLine("nothing to tap holds: " + argument);
                        return;
                    }
                    line.tap();
                    break;
                case "back":
                    back();
                    break;
                case "menu":
                    var drawer = app.MainPage as FlyoutPage;
                    if (drawer == null)
                    {
                        output.WriteLine("no drawer on this screen");
                        return;
                    }
                    drawer.IsPresented = true;
                    break;
                case "refresh":
                    ListView refreshed = visibleList();
                    if (refreshed == null || !refreshed.IsPullToRefreshEnabled)
                    {
                        output.WriteLine("nothing to refresh on this screen");
                        return;
                    }
                    ((IListViewController)refreshed).SendRefreshing();
                    break;
                case "scroll":
                    ListView scrolled = visibleList();
                    if (scrolled == null)
                    {
                        output.WriteLine("nothing to scroll on this screen");
                        return;
                    }
                    // A real list draws the rows that fit its height and adds more as the user
                    // scrolls; here a list first shows FirstRows rows, five, and scroll shows
                    // every remaining row at once.
                    showRows(scrolled, int.MaxValue);
                    break;
                case "swipe":
                    var carousel = visiblePage() as CarouselPage;
                    int next = carousel == null ? -1 : carousel.Children.IndexOf(carousel.CurrentPage) + 1;
                    if (carousel == null || next >= carousel.Children.Count)
                    {
                        output.WriteLine("no next page to swipe to");
                        return;
                    }
                    carousel.CurrentPage = carousel.Children[next];
                    break;
                case "pinch":
                    double scale;
                    Line zoomable = lines().FirstOrDefault(l => l.element is View v && v.GestureRecognizers.OfType<PinchGestureRecognizer>().Any());
                    if (zoomable == null || !double.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out scale))
                    {
                        output.WriteLine("nothing to pinch on this screen, or no scale: " + argument);
                        return;
                    }
                    pinch((View)zoomable.element, scale);
                    break;
                case "wait":
                    double seconds;
                    if (!double.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
                    {
                        output.WriteLine("wait takes seconds: " + argument);
                        return;
                    }
                    Loop.RunFor(TimeSpan.FromSeconds(seconds));
                    break;
                case "quit":
                    Close();
                    return;
                default:
                    output.WriteLine("unknown command: " + command);
                    return;
            }
            follow();
            Loop.RunUntilIdle();
        }

        /// <summary>
        /// The hardware back button: it closes an open drawer, else the pages handle it, and if none
        /// does the app ends.
        /// </summary>
        void back()
        {
            var drawer = app.MainPage as FlyoutPage;
            if (drawer != null && drawer.IsPresented)
            {
                drawer.IsPresented = false;
            }
            else if (!app.MainPage.SendBackButtonPressed())
            {
                // On Android an unhandled back press finishes the activity; here it only sends
                // Disappearing to the shown pages and sets Closed.
                Close();
            }
        }

        public void Close()
        {
            if (Closed)
            {
                return;
            }
            foreach (Page page in Enumerable.Reverse(shownPages))
            {
                page.SendDisappearing();
            }
            shownPages.Clear();
            Closed = true;
            output.WriteLine("app closed");
        }

        void pinch(View view, double scale)
        {
            // Lays the page out at the screen's size, so the zoomed view knows its bounds.
            visiblePage().Layout(new Rectangle(Point.Zero, Xamarin.Forms.Device.Info.ScaledScreenSize));
            var recognizer = view.GestureRecognizers.OfType<PinchGestureRecognizer>().First();
            var middle = new Point(0.5, 0.5);
            // A real pinch sends many Running updates, each at the point between the fingers; here
            // a single update carries the whole scale, always at the view's centre, and then the
            // pinch ends.
            recognizer.SendPinchStarted(view, middle);
            recognizer.SendPinch(view, scale, middle);
            recognizer.SendPinchEnded(view);
        }

        /// <summary>
        /// Sends Disappearing to the pages no longer shown and Appearing to those newly shown, as
        /// Android does, and lets the rows of the visible lists appear.
        /// </summary>
        void follow()
        {
            // On Android the Forms renderers raise Appearing and Disappearing as pages come and
            // go; here they are raised only when follow runs, after a command or when the loop
            // calls it, by comparing the pages shown before with those shown now.
            if (Closed || app?.MainPage == null)
            {
                return;
            }
            List<Page> now = pagesShown(app.MainPage);
            List<Page> before = shownPages;
            shownPages = now;
            foreach (Page page in Enumerable.Reverse(before).Except(now))
            {
                page.SendDisappearing();
            }
            foreach (Page page in now.Except(before))
            {
                page.SendAppearing();
            }
            foreach (Line line in lines().Where(l => l.element is ListView))
            {
                showRows((ListView)line.element, FirstRows);
            }
        }

        /// <summary>
        /// Pages shown together: a drawer page with its drawer and detail, a navigation page with
        /// its top page, a carousel page with its current page.
        /// </summary>
        static List<Page> pagesShown(Page page)
        {
            var pages = new List<Page> { page };
            if (page is FlyoutPage flyoutPage)
            {
                pages.AddRange(pagesShown(flyoutPage.Flyout));
                pages.AddRange(pagesShown(flyoutPage.Detail));
            }
            else if (page is NavigationPage navigationPage && navigationPage.CurrentPage != null)
            {
                pages.AddRange(pagesShown(navigationPage.CurrentPage));
            }
            else if (page is CarouselPage carouselPage && carouselPage.CurrentPage != null)
            {
                pages.AddRange(pagesShown(carouselPage.CurrentPage));
            }
            return pages;
        }

        /// <summary>
        /// The page the user sees: the open drawer or the detail, the top of a navigation stack.
        /// </summary>
        Page visiblePage()
        {
            Page page = app.MainPage;
            while (true)
            {
                if (page is FlyoutPage flyoutPage)
                {
                    page = flyoutPage.IsPresented ? flyoutPage.Flyout : flyoutPage.Detail;
                }
                else if (page is NavigationPage navigationPage)
                {
                    page = navigationPage.CurrentPage;
                }
                else
                {
                    return page;
                }
            }
        }

        ListView visibleList()
        {
            return (ListView)lines().FirstOrDefault(l => l.element is ListView)?.element;
        }

        /// <summary>
        /// Shows the rows of a list up to count; each new row appears in order. A new ItemsSource
        /// starts again from the top.
        /// </summary>
        void showRows(ListView list, int count)
        {
            Rows state = rows.GetOrCreateValue(list);
            if (!ReferenceEquals(state.source, list.ItemsSource))
            {
                state.source = list.ItemsSource;
                state.shown.Clear();
            }
            int total = list.ItemsSource?.Cast<object>().Count() ?? 0;
            while (state.shown.Count < Math.Min(count, total))
            {
                // The row's cell is made once, as a renderer keeps the cells it shows.
                Cell cell = list.TemplatedItems[state.shown.Count];
                state.shown.Add(cell);
                ((IListViewController)list).SendCellAppearing(cell);
            }
        }

        public string Screen()
        {
            if (Closed)
            {
                return "(the app is closed)";
            }
            var text = new StringBuilder();
            Page page = visiblePage();
            text.AppendLine("== " + page.GetType().Name + (string.IsNullOrEmpty(page.Title) ? "" : ": " + page.Title));
            if (page.ToolbarItems.Count > 0)
            {
                text.AppendLine("toolbar: " + string.Join(" | ", page.ToolbarItems.Select(i => i.Text)));
            }
            foreach (Line line in lines().Where(l => l.text != null && !(l.element is ToolbarItem)))
            {
                text.AppendLine(line.text);
            }
            return text.ToString();
        }

        /// <summary>
        /// What the visible page shows, in order: toolbar items, then its visible views.
        /// </summary>
        List<Line> lines()
        {
            var found = new List<Line>();
            Page page = visiblePage();
            foreach (ToolbarItem item in page.ToolbarItems)
            {
                found.Add(new Line { text = item.Text, element = item, tap = ((IMenuItemController)item).Activate });
            }
            var content = (page as CarouselPage)?.CurrentPage ?? page;
            if (content is ContentPage contentPage)
            {
                walk(contentPage.Content, found);
            }
            return found;
        }

        void walk(Element element, List<Line> found)
        {
            var view = element as View;
            if (view == null || !view.IsVisible)
            {
                return;
            }
            switch (view)
            {
                case Label label:
                    string text = clean(label.Text);
                    if (text.Length > 0)
                    {
                        found.Add(new Line { text = text, element = label, tap = tapOf(label) });
                    }
                    break;
                case Button button:
                    found.Add(new Line { text = "[" + button.Text + "]", element = button, tap = ((IButtonController)button).SendClicked });
                    break;
                case CachedImage cachedImage:
                    addPicture(cachedImage, cachedImage.Source, found);
                    break;
                case Image image:
                    addPicture(image, image.Source, found);
                    break;
                case ListView list:
                    found.Add(new Line { element = list });
                    walk(list.HeaderElement, found);
                    Rows state;
                    List<Cell> shown = rows.TryGetValue(list, out state) && ReferenceEquals(state.source, list.ItemsSource) ? state.shown : new List<Cell>();
                    for (int i = 0; i < shown.Count; i++)
                    {
                        int index = i;
                        Cell cell = shown[i];
                        var texts = new List<Line>();
                        walk((cell as ViewCell)?.View, texts);
                        found.Add(new Line
                        {
                            text = "- " + string.Join(" | ", texts.Where(t => t.element is Label).Select(t => t.text)),
                            element = cell,
                            tap = () => ((IListViewController)list).NotifyRowTapped(index, cell)
                        });
                    }
                    walk(list.FooterElement, found);
                    return;
            }
            if (view.GestureRecognizers.OfType<PinchGestureRecognizer>().Any())
            {
                found.Add(new Line { element = view });
            }
            if (view.Scale != 1)
            {
                found.Add(new Line { text = string.Format(CultureInfo.InvariantCulture, "(zoomed x{0:0.##})", view.Scale), element = view });
            }
            foreach (Element child in ((IElementController)view).LogicalChildren)
            {
                walk(child, found);
            }
        }

        void addPicture(View view, ImageSource source, List<Line> found)
        {
            string name = (source as UriImageSource)?.Uri.Segments.Last() ?? (source as FileImageSource)?.File;
            if (!string.IsNullOrEmpty(name))
            {
                string height = view.HeightRequest > 0 ? string.Format(CultureInfo.InvariantCulture, ", height {0:0.#}", view.HeightRequest) : "";
                found.Add(new Line { text = "[picture " + name + height + "]", element = view, tap = tapOf(view) });
            }
        }

        /// <summary>
        /// A tap reaches the nearest view, itself or around it, that has a tap recogniser.
        /// </summary>
        static Action tapOf(View view)
        {
            for (Element element = view; element != null; element = element.Parent)
            {
                var target = element as View;
                var recognizer = target?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                if (recognizer != null)
                {
                    return () => recognizer.SendTapped(target);
                }
            }
            return null;
        }

        static string clean(string text)
        {
            return (text ?? "").Replace("\r", "").Replace("\n", " ").Trim();
        }
    }
}
