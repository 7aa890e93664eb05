using System.Collections.Generic;
using SQLite;

namespace Quaveno
{
    [Table("Banner")]
    public class BannerImage
    {
        [PrimaryKey, AutoIncrement]
        public int _id { get; set; }
        public string name { get; set; }
        public string image { get; set; }
    }

    public class BannerImageResponse
    {
        public int code { get; set; }
        public string status { get; set; }
        public List<BannerImage> data { get; set; }
    }

    /// <summary>
    /// The breaking story and the three banner stories; a slot the server leaves empty is null.
    /// </summary>
    public class BreakingNewsResponse
    {
        public int code { get; set; }
        public string status { get; set; }
        public News breakingnews { get; set; }
        public News bannernewsone { get; set; }
        public News bannernewstwo { get; set; }
        public News bannernewsthree { get; set; }
    }
}
