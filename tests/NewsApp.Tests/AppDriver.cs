using System;
using System.IO;
using System.Linq;
using NewsDevice;
using Quaveno;
using SQLite;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NewsApp.Tests
{
    /// <summary>
    /// The app on the device stand-in, against the web service stand-in started once in this
    /// process on a free loopback port, with its database in a fresh temporary folder.
    /// </summary>
    public sealed class AppDriver : IDisposable
    {
        static readonly Lazy<string> server = new Lazy<string>(() =>
        {
            // The test thread waits on the main loop while the server, the HTTP answers and the
            // app's timers share the pool: enough threads at once keep a timer from running late.
            System.Threading.ThreadPool.SetMinThreads(16, 16);
            var app = NewsServer.Create(new[] { "--urls", "http://127.0.0.1:0" });
            app.StartAsync().GetAwaiter().GetResult();
            return app.Urls.First() + "/";
        });

        class Network : INetworkConnectionListener
        {
            public Func<bool> answer;
            public bool isNetworkAvailable() => answer();
        }

        readonly Network network = new Network();
        readonly string dataFolder = Directory.CreateTempSubdirectory("news").FullName;
        public readonly StringWriter Output = new StringWriter();
        public readonly Phone Phone;

        public static string ServerUrl => server.Value;

        /// <summary>Each network check asks this; online unless a test says otherwise.</summary>
        public Func<bool> Online { set { network.answer = value; } }

        public AppDriver(string baseUrl = null, Func<bool> online = null)
        {
            string url = baseUrl ?? ServerUrl;
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataFolder);
            Phone = Phone.Start(url, Output);
            network.answer = online ?? (() => true);
            DependencyService.RegisterSingleton<INetworkConnectionListener>(network);
            Phone.Loop.RunUntilIdle();
        }

        public string Screen => Phone.Screen();

        public MasterDetailController Controller => Phone.App.MainPage as MasterDetailController;

        public Page Top => ((NavigationPage)Controller.Detail).CurrentPage;

        public string Run(string command)
        {
            Phone.Run(command);
            return Screen;
        }

        /// <summary>Lets time pass until the screen holds the text.</summary>
        public string WaitFor(string text, double seconds = 10)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!Screen.Contains(text) && DateTime.UtcNow < end)
            {
                Phone.Loop.RunFor(TimeSpan.FromMilliseconds(50));
            }
            Assert.True(Screen.Contains(text), "screen lacks \"" + text + "\":\n" + Screen);
            return Screen;
        }

        public string Started() => WaitFor("== DashboardPage");

        /// <summary>The first view of type T on the page, depth first.</summary>
        public static T Find<T>(Element element, Func<T, bool> match = null) where T : Element
        {
            if (element is T found && (match == null || match(found)))
            {
                return found;
            }
            var children = element is ListView list ? new[] { list.HeaderElement } : ((IElementController)element).LogicalChildren.ToArray();
            return children.Where(c => c != null).Select(c => Find(c, match)).FirstOrDefault(f => f != null);
        }

        public SQLiteConnection Database() => new SQLiteConnection(Path.Combine(dataFolder, "news.db3"));

        public void Dispose()
        {
            Phone.Close();
        }
    }
}
