using System;
using System.Diagnostics;
using System.Globalization;
using Xamarin.Forms;

namespace Quaveno
{
    public static class AppLog
    {
        public static void writeLog(string tag, string message)
        {
            Debug.WriteLine(tag + "::" + message);
        }
    }

    public static class DateConverter
    {
        /// <summary>
        /// Turns unix seconds or "yyyy-MM-dd HH:mm:ss" into a date such as "December 1, 2016". A
        /// value in neither form comes back as given.
        /// </summary>
        public static string getConvertedDate(string created)
        {
            DateTime date;
            long seconds;
            if (long.TryParse(created, NumberStyles.Integer, CultureInfo.InvariantCulture, out seconds))
            {
                date = DateTimeOffset.FromUnixTimeSeconds(seconds).LocalDateTime;
            }
            else if (!DateTime.TryParseExact(created, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
            {
                return created;
            }
            return date.ToString("MMMM d, yyyy", CultureInfo.InvariantCulture);
        }
    }

    public static class ReplaceHtmlTagsHelper
    {
        public static string removeNewLine(string text)
        {
            return text?.Replace("\r", "").Replace("\n", "");
        }
    }

    /// <summary>
    /// Runs the action every interval on the main thread from Start until Stop. Stop then Start
    /// begins a fresh wait.
    /// </summary>
    public class CustomTimer
    {
        private TimeSpan interval;
        private Action action;
        private object currentRun;

        public CustomTimer(TimeSpan interval, Action action)
        {
            this.interval = interval;
            this.action = action;
        }

        public void Start()
        {
            var run = new object();
            currentRun = run;
            Device.StartTimer(interval, () =>
            {
                if (currentRun != run)
                {
                    return false;
                }
                action();
                return currentRun == run;
            });
        }

        public void Stop()
        {
            currentRun = null;
        }
    }
}
