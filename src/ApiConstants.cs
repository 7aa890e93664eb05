namespace Quaveno
{
    /// <summary>
    /// The web service's URLs, built on BASE_URL, which the platform may point elsewhere before the
    /// first request.
    /// </summary>
    public static class ApiConstants
    {
        public static string BASE_URL { get; set; } = "http://127.0.0.1:5080/";

        public static string URL_CATEGORY => BASE_URL + "category";
        public static string URL_BANNER => BASE_URL + "banner";
        public static string URL_FACEBOOK => BASE_URL + "facebook";
        public static string URL_TWITTER => BASE_URL + "twitter";
        public static string URL_LATEST_NEWS => BASE_URL + "latestnews";
        public static string URL_BREAKING_NEWS => BASE_URL + "breakingnews";
        /// <summary>
        /// {0} is the offset of the first story, {1} the category id.
        /// </summary>
        public static string URL_CATEGORY_NEWS => BASE_URL + "categorynews?offset={0}&category={1}";
    }
}
