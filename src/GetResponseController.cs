/*
 * Wraps one GET request behind a listener: connectWithServer calls onStarted at once on the
 * caller's thread, awaits the request and its body, and posts onFinished to the main thread with
 * the body, or with null after any failure. All instances share one HttpClient.
 */
using System;
using System.Net.Http;
using Xamarin.Forms;

namespace Quaveno
{
    public class HttpServerConnectorDto
    {
        public string urlToConnect { get; set; }
    }

    public interface IGetResponseListener
    {
        void onStarted();
        void onFinished(string response);
    }

    /// <summary>
    /// Sends one GET request without blocking the caller. The body, or null when the request
    /// fails in any way, reaches the listener on the main thread.
    /// </summary>
    public class GetResponseController
    {
        private static string TAG = "GetResponseController";
        private static readonly HttpClient client = new HttpClient();
        private HttpServerConnectorDto httpServerConnectorDto;
        private IGetResponseListener listener;

        public GetResponseController(HttpServerConnectorDto httpServerConnectorDto, IGetResponseListener listener)
        {
            this.httpServerConnectorDto = httpServerConnectorDto;
            this.listener = listener;
        }

        public async void connectWithServer()
        {
            listener.onStarted();
            string response = null;
            try
            {
                // ConfigureAwait(false) lets the rest run on a pool thread, which is why
                // onFinished is posted back to the main thread rather than called here.
                HttpResponseMessage message = await client.GetAsync(httpServerConnectorDto.urlToConnect).ConfigureAwait(false);
                // A status outside 200 to 299 throws here, so it ends up logged with a null
                // response.
                message.EnsureSuccessStatusCode();
                response = await message.Content.ReadAsStringAsync().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                AppLog.writeLog(TAG, httpServerConnectorDto.urlToConnect + "::" + e.Message);
            }
            Device.BeginInvokeOnMainThread(() => listener.onFinished(response));
        }
    }
}
