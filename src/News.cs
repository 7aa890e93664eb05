/*
 * Maps a news item to the SQLite table LatestNews and defines the response that carries a list of
 * them with code, status and total. _id is the local auto-increment key, separate from the string
 * id. Properties marked Ignore are not stored.
 */
using System.Collections.Generic;
using SQLite;

namespace Quaveno
{
    [Table("LatestNews")]
    public class News
    {
        [PrimaryKey, AutoIncrement]
        public int _id { get; set; }
        public string id { get; set; }
        public string title { get; set; }
        public string url { get; set; }
        public string body { get; set; }
        public string created { get; set; }
        public string image { get; set; }
        public string coverimage { get; set; }
        public string thumbimage { get; set; }

        public string categoryName { get; set; }
        [Ignore]
        public string newsBrief { get; set; }
        [Ignore]
        public bool isFirstPosition { get; set; }
    }

    public class NewsResponse
    {
        public int code { get; set; }
        public string status { get; set; }
        public List<News> data { get; set; }
        public int total { get; set; }
    }
}
